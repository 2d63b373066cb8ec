/*
 * Tests the online side of Scores against the game server from Setup. The field initializer starts
 * a server and the constructor initialises Scores with a random app ID, so records left by other
 * tests never appear; Dispose stops the server. xUnit creates a new instance per test, so each
 * test has its own server and app. The last test swaps the server for an HttpListener to control
 * the raw replies.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using JALMEZA.Gaming;
using Xunit;

public class ScoresOnlineTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the server and WWW_BASE exist before
    /// Initialise is called.
    /// </summary>
    readonly GameServer server = Setup.StartServer();
    readonly Scores.RecordID ann = new Scores.RecordID("fb-ann", Scores.RecordIDTypes.FacebookID);

    public ScoresOnlineTests()
    {
        Scores.Initialise("app-" + Guid.NewGuid(), 10);
    }

    public void Dispose()
    {
        server.Stop();
    }

    [Fact]
    public void SubmitPostsForEveryIDAndKeepsTheBest()
    {
        // Submit without IDs posts under the device ID alone.
        Assert.True(Scores.Submit("Bob", 300).Successed);
        // Results come device ID first, then each given ID in order.
        Scores.SubmitResult[] results = Scores.Submit("Ann", 200, new[] { ann });
        Assert.Equal(new[] { "DeviceID test-device", "FacebookID fb-ann" }, results.Select(r => r.ID.Type + " " + r.ID.Value));
        Assert.All(results, r => Assert.True(r.Successed));
        // The device ID still holds only Bob 300: Ann's later 200 under the same device did not
        // replace the higher score.
        Assert.Equal("Bob 300", Scores.RequestByType(Scores.RecordIDTypes.DeviceID).Select(r => r.Nickname + " " + r.Score).Single());
    }

    [Fact]
    public void RequestsGiveRecordsInOrderAndRank()
    {
        // The device ID keeps Ann Lee's 500 over Cid's later 100, so the stored records are 500
        // (device), 500 (fb-ann) and 100 (fb-cid).
        Scores.Submit("Ann Lee", 500, new[] { ann });
        Scores.Submit("Cid", 100, new[] { new Scores.RecordID("fb-cid", Scores.RecordIDTypes.FacebookID) });

        // Records come highest first with ranks 1 and 2, carry their ID, and are stamped with
        // today's date.
        Scores.Record[] friends = Scores.RequestByID(new[] { ann, new Scores.RecordID("fb-cid", Scores.RecordIDTypes.FacebookID) });
        Assert.Equal(new[] { "Ann Lee 500 1", "Cid 100 2" }, friends.Select(r => r.Nickname + " " + r.Score + " " + r.Rank));
        Assert.Equal("fb-ann", friends[0].ID.Value);
        Assert.Equal(DateTime.Now.Date, friends[0].Time.Date);

        Assert.Equal(new uint[] { 100, 500 }, Scores.RequestByType(Scores.RecordIDTypes.FacebookID, 10, Scores.OrderTypes.Lowest).Select(r => r.Score));
        Assert.Single(Scores.RequestByType(Scores.RecordIDTypes.All, 1));
        // Highest first, both 500s are above 400, giving rank 3. Lowest first, only the 100 is
        // below it, giving rank 2.
        Assert.Equal(3u, Scores.RequestRank(400));
        Assert.Equal(2u, Scores.RequestRank(400, Scores.OrderTypes.Lowest));
    }

    [Fact]
    public void AsyncCallsDeliverThroughTheirEvents()
    {
        TaskCompletionSource<Scores.SubmitResult[]> submitted = new TaskCompletionSource<Scores.SubmitResult[]>();
        TaskCompletionSource<Scores.Record[]> requested = new TaskCompletionSource<Scores.Record[]>();
        TaskCompletionSource<uint> ranked = new TaskCompletionSource<uint>();
        // Each handler completes a TaskCompletionSource, and .Result blocks until its event fires.
        Scores.ScoreSubmitedHandler onSubmitted = r => submitted.TrySetResult(r);
        Scores.ScoreRequestedHandler onRequested = r => requested.TrySetResult(r);
        Scores.ScoreRankedHanlder onRanked = (score, rank) => ranked.TrySetResult(rank);
        Scores.OnSubmitted += onSubmitted;
        Scores.OnRequested += onRequested;
        Scores.OnRanked += onRanked;
        try
        {
            Scores.SubmitAsync("Ann", 700, new[] { ann });
            // Two results, one for the device and one for fb-ann.
            Assert.Equal(2, submitted.Task.Result.Length);
            Scores.RequestByIDAsync(new[] { ann });
            Assert.Equal("Ann", requested.Task.Result.Single().Nickname);
            // The first source is already completed, and TrySetResult would ignore a second
            // result, so a new one is needed.
            requested = new TaskCompletionSource<Scores.Record[]>();
            Scores.RequestByTypeASync(Scores.RecordIDTypes.All);
            // All types give two records: one under the device and one under fb-ann.
            Assert.Equal(2, requested.Task.Result.Length);
            Scores.RequestRankASync(800);
            // 800 beats the stored 700, so it ranks first.
            Assert.Equal(1u, ranked.Task.Result);
        }
        finally
        {
            // The events are static, so handlers are removed even on failure to keep them out of
            // later tests.
            Scores.OnSubmitted -= onSubmitted;
            Scores.OnRequested -= onRequested;
            Scores.OnRanked -= onRanked;
        }
    }

    [Fact]
    public void UnreachableServerGivesAFailedDeviceResultNoRankAndNoRecords()
    {
        // With the server gone, Submit still returns a device result, marked failed, and requests
        // give rank 0 and no records.
        server.Stop();
        Scores.SubmitResult result = Scores.Submit("Ann", 100);
        Assert.False(result.Successed);
        Assert.Equal("test-device", result.ID.Value);
        Assert.Equal(0u, Scores.RequestRank(100));
        Assert.Empty(Scores.RequestByType(Scores.RecordIDTypes.All));
    }

    [Fact]
    public void SendsIDsDeviceFirstAndSkipsRepliesOfTheWrongShape()
    {
        string posted = null;
        using (HttpListener fake = new HttpListener())
        {
            // The listener takes the exact address the server used; the server is stopped first to
            // free the port.
            string address = Environment.GetEnvironmentVariable("WWW_BASE") + "/";
            server.Stop();
            fake.Prefixes.Add(address);
            fake.Start();
            new Thread(() =>
            {
                // Answers exactly two requests: the submit reply, then the request reply.
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext c = fake.GetContext();
                    // Assigned before replying, so once Submit returns, posted holds the submit
                    // body; the second request is only sent later.
                    posted = new System.IO.StreamReader(c.Request.InputStream).ReadToEnd();
                    // The submit reply has a line without fields and one with x where a number
                    // goes, both expected to be skipped; 2|0|fb-ann gives fb-ann its false result.
                    // In the request reply, Bob's score "ten" and Cid's short line are skipped,
                    // leaving Ann.
                    byte[] reply = Encoding.UTF8.GetBytes(i == 0
                        ? "1|1|test-device\nbad line\nx|1|fb-ann\n2|0|fb-ann\n"
                        : "Ann&10&fb-ann&2&2026-01-01&1\nBob&ten&d&1&2026-01-01&2\nCid&5&d&1\n");
                    c.Response.OutputStream.Write(reply, 0, reply.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();

            Scores.SubmitResult[] results = Scores.Submit("Ann", 10, new[] { ann });
            // IDs are posted as type|value pairs joined by commas, with the device ID first.
            Assert.Equal("1|test-device,2|fb-ann", HttpUtility.ParseQueryString(posted)["IDs"]);
            Assert.Equal(new[] { true, false }, results.Select(r => r.Successed));
            Assert.Equal("Ann", Scores.RequestByType(Scores.RecordIDTypes.All).Single().Nickname);
        }
    }
}
