// Stand-in for the game's servers, which can't be had here: a small HTTP server on 127.0.0.1 that
// serves the online config files from a folder (GET /data/NAME.txt), today's date
// (GET /data/serverTime.php) and the leaderboard of each appID (POST /services/scores.php).
// Usage: GameServer PORT DATA_FOLDER
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

public class GameServer
{
    class Entry
    {
        public string Nickname;
        public uint Score;
        public string Value;
        public byte Type;
        public DateTime Time;
    }

    readonly HttpListener listener = new HttpListener();
    readonly string dataFolder;
    readonly Dictionary<string, List<Entry>> boards = new Dictionary<string, List<Entry>>();

    public GameServer(int port, string dataFolder)
    {
        this.dataFolder = dataFolder;
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
        new GameServer(int.Parse(args[0]), args[1]);
        Console.WriteLine("Game server on http://127.0.0.1:" + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Stop()
    {
        listener.Close();
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            int status = 200;
            string answer;
            string path = context.Request.Url.AbsolutePath;
            string file = Path.Combine(dataFolder, Path.GetFileName(path));
            try
            {
                if (path == "/data/serverTime.php")
                {
                    answer = DateTime.Now.ToString("yyyy-MM-dd");
                }
                else if (path.StartsWith("/data/") && path.EndsWith(".txt") && File.Exists(file))
                {
                    answer = File.ReadAllText(file);
                }
                else if (path == "/services/scores.php" && context.Request.HttpMethod == "POST")
                {
                    answer = Leaderboard(HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd()));
                }
                else
                {
                    status = 404;
                    answer = "not found";
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentNullException)
            {
                status = 400;
                answer = "bad request";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    /// <summary>
    /// send: keeps each ID's best score, answering "type|1|value" per ID. request: up to NOR records
    /// of the given IDs ("type|value,...") or type mask, best first, as
    /// "nickname&amp;score&amp;idValue&amp;idType&amp;time&amp;rank". rank: 1 + the records with a better score.
    /// Sort 0 counts the highest score best, 1 the lowest.
    /// </summary>
    string Leaderboard(NameValueCollection form)
    {
        bool lowest = form["sort"] == "1";
        Func<uint, uint, bool> better = (a, b) => lowest ? a < b : a > b;
        lock (boards)
        {
            if (!boards.TryGetValue(form["appID"] ?? string.Empty, out List<Entry> board))
            {
                board = boards[form["appID"] ?? string.Empty] = new List<Entry>();
            }
            switch (form["cmd"])
            {
                case "send":
                    uint score = uint.Parse(form["score"]);
                    StringBuilder sent = new StringBuilder();
                    foreach (string[] id in Ids(form["IDs"]))
                    {
                        Entry e = board.Find(x => x.Type.ToString() == id[0] && x.Value == id[1]);
                        if (e == null)
                        {
                            board.Add(e = new Entry { Type = byte.Parse(id[0]), Value = id[1], Score = score, Time = DateTime.Now, Nickname = form["nickname"] });
                        }
                        else if (better(score, e.Score))
                        {
                            e.Score = score;
                            e.Time = DateTime.Now;
                            e.Nickname = form["nickname"];
                        }
                        sent.Append(e.Type + "|1|" + e.Value + "\n");
                    }
                    return sent.ToString();
                case "request":
                    List<Entry> chosen = form["types"] != null
                        ? board.Where(e => (e.Type & byte.Parse(form["types"])) != 0).ToList()
                        : board.Where(e => Ids(form["IDs"]).Any(id => e.Type.ToString() == id[0] && e.Value == id[1])).ToList();
                    IEnumerable<Entry> sorted = (lowest ? chosen.OrderBy(e => e.Score) : chosen.OrderByDescending(e => e.Score)).ThenBy(e => e.Time);
                    return string.Concat(sorted.Take(int.Parse(form["NOR"])).Select(e => HttpUtility.UrlEncode(e.Nickname) + "&" + e.Score + "&" + HttpUtility.UrlEncode(e.Value) + "&" + e.Type + "&"
                        + HttpUtility.UrlEncode(e.Time.ToString("yyyy-MM-dd HH:mm:ss")) + "&" + (1 + chosen.Count(o => better(o.Score, e.Score))) + "\n"));
                case "rank":
                    uint ranked = uint.Parse(form["score"]);
                    return (1 + board.Count(o => better(o.Score, ranked))).ToString();
                default:
                    throw new FormatException();
            }
        }
    }

    static IEnumerable<string[]> Ids(string ids)
    {
        return (ids ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(id => id.Split('|', 2)).Where(id => id.Length == 2);
    }
}
