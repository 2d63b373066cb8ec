using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The game driven through its start: levels 0 and 1, the frame loop and typed commands.</summary>
public abstract class GameRun : IDisposable
{
    readonly GameServer server;
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter output = new StringWriter();

    protected GameRun()
    {
        Setup.FreshPrefs();
        PlayerPrefs.SetString("JALMEZA.Gamming.Scores.LocalScores", "10\n\n");
        server = Setup.StartServer();
        Console.SetOut(TextWriter.Synchronized(output));
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        Facebook.FB.Logout();
        Environment.SetEnvironmentVariable("FB_ACCOUNT", null);
        server.Stop();
        Console.SetOut(console);
    }

    /// <summary>A (re)start of the game, run until the board is set up.</summary>
    protected static void Start()
    {
        EngineLoop.Reset();
        Game.Boot();
        Frames(40);
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Game.Wait(0);
        }
    }

    /// <summary>A saved 4x4 game with the given score and tiles (x, y, value).</summary>
    protected static void Save(int score, params (int x, int y, int v)[] tiles)
    {
        PlayerPrefs.SetString("saveGame", "4\n4\n" + score + "\n0\n" + tiles.Length + "\n\n" + string.Join("|", tiles.Select((t, i) => i + "," + t.x + "," + t.y + "," + t.v)));
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Game.Execute(command);
            Game.Wait(0);
        }
    }

    protected static Operator Op { get { return GameObject.FindGameObjectWithTag("operator").GetComponent<Operator>(); } }
    protected static GUIManager Gui { get { return Game.Find("GUIManager").GetComponent<GUIManager>(); } }
    protected static string Text(string name) { return Game.Find(name).GetComponent<UILabel>().text; }
    protected static bool Shown(string name) { return Game.Find(name).activeInHierarchy; }
}
