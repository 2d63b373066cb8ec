/*
 * Tests the local leaderboard in Scores against the text it keeps in PlayerPrefs. That text is a
 * header line with the list's maximum length and a blank line, then one block per record:
 * nickname, score, time and rank, each block ended by a blank line. Each test seeds fresh prefs
 * with such text and calls Initialise, which loads it. Ranked flattens the loaded list into
 * nickname:score:rank strings for comparison.
 */
using System.Collections.Generic;
using System.Linq;
using JALMEZA.Gaming;
using UnityEngine;
using Xunit;

public class ScoresLocalTests
{
    /// <summary>
    /// PlayerPrefs key where Scores keeps the local list; the tests write and read it directly.
    /// </summary>
    const string Key = "JALMEZA.Gamming.Scores.LocalScores";

    /// <summary>Initialises on a new device whose saved list is the given text.</summary>
    static void Start(string saved)
    {
        Setup.FreshPrefs();
        PlayerPrefs.SetString(Key, saved);
        Scores.Initialise("local-app", 10);
    }

    static string[] Ranked()
    {
        return Scores.LocalScores.Select(r => r.Nickname + ":" + r.Score + ":" + r.Rank).ToArray();
    }

    [Fact]
    public void InitialiseLoadsTheSavedList()
    {
        Start("5\n\nann\n700\n2026-01-02 10:00:00\n1\n\nbob\n300\n2026-01-03 10:00:00\n2\n\n");
        Assert.Equal(new[] { "ann:700:1", "bob:300:2" }, Ranked());
        // Loaded records carry the device ID that Setup puts in DEVICE_ID.
        Assert.Equal("test-device", Scores.LocalScores[0].ID.Value);
    }

    [Fact]
    public void SubmittedScoresAreRankedAndSaved()
    {
        Start("10\n\n");
        Scores.SubmitLocalScore("a", 300);
        Scores.SubmitLocalScore("b", 500);
        Scores.SubmitLocalScore("c", 300);
        Scores.SubmitLocalScore("d", 500);
        // Equal scores share a rank and the next lower score takes the next rank, so 500, 500,
        // 300, 300 rank 1, 1, 2, 2. Among equal scores, earlier submissions stay first.
        Assert.Equal(new[] { "b:500:1", "d:500:1", "a:300:2", "c:300:2" }, Ranked());
        Assert.Equal("d", Scores.LastSubmittedRecord.Nickname);

        // The text saved before e's submission is restored and reloaded, showing that the list
        // comes from prefs rather than memory.
        string saved = PlayerPrefs.GetString(Key);
        Scores.SubmitLocalScore("e", 1);
        PlayerPrefs.SetString(Key, saved);
        Scores.Initialise("local-app", 10);
        Assert.Equal(new[] { "b:500:1", "d:500:1", "a:300:2", "c:300:2" }, Ranked());

        // An empty nickname is accepted; its 400 ranks 2 and pushes both 300s to rank 3, which the
        // reload below confirms was saved.
        Scores.SubmitLocalScore("", 400);
        Scores.Initialise("local-app", 10);
        Assert.Equal(new[] { "b:500:1", "d:500:1", ":400:2", "a:300:3", "c:300:3" }, Ranked());
    }

    [Fact]
    public void ListIsTrimmedToItsMaximumAndTheDroppedRecordKeepsRankAfterIt()
    {
        Start("3\n\n");
        Scores.SubmitLocalScore("a", 30);
        Scores.SubmitLocalScore("b", 20);
        Scores.SubmitLocalScore("c", 10);
        Scores.SubmitLocalScore("d", 5);
        Assert.Equal(new[] { "a:30:1", "b:20:2", "c:10:3" }, Ranked());
        // With a maximum of 3, d's 5 is dropped from the list, yet LastSubmittedRecord still
        // reports the rank it would have had, 4.
        Assert.Equal(4u, Scores.LastSubmittedRecord.Rank);

        // A score of 25 enters at rank 2 and pushes c, the lowest, off the list.
        Scores.SubmitLocalScore("e", 25);
        Assert.Equal(new[] { "a:30:1", "e:25:2", "b:20:3" }, Ranked());
    }

    [Fact]
    public void SavedListStopsAtABadBlockAndABadHeaderKeepsTheList()
    {
        // bob's score "lots" is not a number, so loading stops there and cid's valid block after
        // it is lost too.
        Start("10\n\nann\n700\n2026-01-02 10:00:00\n1\n\nbob\nlots\n2026-01-03 10:00:00\n2\n\ncid\n100\n2026-01-04 10:00:00\n3\n\n");
        Assert.Equal(new[] { "ann:700:1" }, Ranked());

        // A non-numeric header leaves the list loaded earlier in place.
        PlayerPrefs.SetString(Key, "many\n\nbob\n300\n2026-01-03 10:00:00\n1\n\n");
        Scores.Initialise("local-app", 10);
        Assert.Equal(new[] { "ann:700:1" }, Ranked());
    }

    [Fact]
    public void EmptyAppIDSetsNothingUp()
    {
        Start("10\n\nann\n700\n2026-01-02 10:00:00\n1\n\n");
        PlayerPrefs.SetString(Key, "10\n\nbob\n300\n2026-01-03 10:00:00\n1\n\n");
        // With an empty app ID, Initialise leaves the earlier list (ann) although prefs now hold
        // bob. Submit returns no results and RequestRank returns 0.
        Scores.Initialise(string.Empty, 10);
        Assert.Equal(new[] { "ann:700:1" }, Ranked());
        Assert.Empty(Scores.Submit("ann", 700, new Scores.RecordID[0]));
        Assert.Equal(0u, Scores.RequestRank(700));
    }

    [Fact]
    public void FacebookFriendsBecomeFacebookIDs()
    {
        List<object> friends = new List<object>
        {
            new Dictionary<string, object> { ["id"] = "f1", ["name"] = "Ann" },
            new Dictionary<string, object> { ["id"] = "f2", ["name"] = "Bob" },
            new Dictionary<string, object> { ["name"] = "Cid" },
            "not a friend",
        };
        // Only dictionaries with an "id" become IDs, so Cid's entry and the plain string are
        // skipped; an argument that is not a list gives an empty array.
        Scores.RecordID[] ids = Scores.RecordID.FromFacebookData(friends);
        Assert.Equal(new[] { "f1", "f2" }, ids.Select(i => i.Value));
        Assert.All(ids, i => Assert.Equal(Scores.RecordIDTypes.FacebookID, i.Type));
        Assert.Empty(Scores.RecordID.FromFacebookData("no list"));
    }
}
