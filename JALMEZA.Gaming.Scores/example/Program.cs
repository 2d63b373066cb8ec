// Example of JALMEZA.Gaming.Scores: the local top list, then the online leaderboard, blocking and on
// threads. Start the server stand-in first and point WWW_BASE at it (see the README).
using System;
using System.Threading;
using JALMEZA.Gaming;

Scores.Initialise("com.example.scores", 5);
// 480 is submitted twice, so the printed top list shows how a repeated score is ranked beside the
// first one.
foreach (uint score in new uint[] { 120, 480, 260, 480 })
{
    Scores.SubmitLocalScore("player", score);
}
foreach (Scores.Record r in Scores.LocalScores)
{
    Console.WriteLine("local #" + r.Rank + ": " + r.Nickname + " " + r.Score);
}
Console.WriteLine("last submitted: " + Scores.LastSubmittedRecord.Score + ", rank " + Scores.LastSubmittedRecord.Rank);

Scores.RecordID friend = new Scores.RecordID("fb-ann", Scores.RecordIDTypes.FacebookID);
Console.WriteLine("submit as Bob: " + Scores.Submit("Bob", 390).Successed);
Print("submit as Ann", Scores.Submit("Ann", 520, new[] { friend }));
Print("request by ID", Scores.RequestByID(new[] { friend }));
Print("request by type", Scores.RequestByType(Scores.RecordIDTypes.DeviceID));
Console.WriteLine("rank of 500: " + Scores.RequestRank(500));

// The count starts at one because only the SubmitAsync result is waited for first; each handler
// below signals once per event it receives.
CountdownEvent pending = new CountdownEvent(1);
// The handlers are added before any async call is made, so no result can arrive with nobody
// listening.
Scores.OnSubmitted += results => { Print("OnSubmitted", results); pending.Signal(); };
Scores.OnRequested += records => { Print("OnRequested", records); pending.Signal(); };
Scores.OnRanked += (score, rank) => { Console.WriteLine("OnRanked: " + score + " is #" + rank); pending.Signal(); };
Scores.SubmitAsync("Cid", 610);
pending.Wait();
// Three calls follow and each answers through its own event, so the count is set to three before
// any of them starts.
pending.Reset(3);
Scores.RequestByIDAsync(new[] { friend });
Scores.RequestByTypeASync(Scores.RecordIDTypes.All, 3);
Scores.RequestRankASync(300);
pending.Wait();

static void Print(string title, System.Collections.IEnumerable items)
{
    Console.WriteLine(title + ":");
    foreach (object item in items)
    {
        // Submit calls yield SubmitResult items and requests yield Record items; anything else
        // falls back to its own ToString.
        Console.WriteLine("  " + (item is Scores.Record r ? r.Nickname + " " + r.Score + " (" + r.ID.Type + " " + r.ID.Value + ") #" + r.Rank
            : item is Scores.SubmitResult s ? s.ID.Type + " " + s.ID.Value + ": " + (s.Successed ? "ok" : "failed") : item));
    }
}
