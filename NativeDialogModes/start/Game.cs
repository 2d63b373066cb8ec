// The game's start: it does the engine's part for the game's scripts and no more. It builds in code
// what level 0 (boot) and level 1 (the game) hold, with the inspector values the scripts need and
// blank placeholder art, loads level 0, runs frames in real time and takes typed commands, one a line:
// key NAME, swipe DX DY VELOCITY, click OBJECT METHOD [ARGOBJECT], type OBJECT TEXT, wait SECONDS, screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

public static partial class Game
{
    public static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Boot();
        ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        bool ended = false;
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Enqueue(line);
            }
            ended = true;
        }) { IsBackground = true }.Start();
        while (!EngineLoop.QuitRequested && !(ended && commands.IsEmpty))
        {
            if (commands.TryDequeue(out string command))
            {
                try
                {
                    Execute(command);
                }
                catch (Exception e)
                {
                    Debug.Log("Can't do \"" + command + "\": " + e.Message);
                }
            }
            Wait(0);
        }
    }

    public static void Boot()
    {
        EngineLoop.Levels.Clear();
        EngineLoop.Levels.Add(BuildLevel0);
        EngineLoop.Levels.Add(BuildLevel1);
        EngineLoop.LoadLevel(0);
    }

    /// <summary>Runs frames in real time for the given seconds, one frame at the least.</summary>
    public static void Wait(float seconds)
    {
        float end = Time.time + seconds;
        do
        {
            EngineLoop.Frame();
            Thread.Sleep(16);
        }
        while (Time.time < end && !EngineLoop.QuitRequested);
    }

    public static void Execute(string command)
    {
        string[] words = command.Trim().Split(' ', 3);
        switch (words[0])
        {
            case "key":
                EngineLoop.KeyUp(Enum.Parse<KeyCode>(words[1], true));
                break;
            case "swipe":
                float[] n = command.Trim().Split(' ').Skip(1).Select(float.Parse).ToArray();
                GameObject.FindGameObjectWithTag("operator").SendMessage("OnSwipe", new SwipeGesture { Move = new Vector2(n[0], n[1]), Velocity = n[2] });
                break;
            case "click":
                string[] rest = words[2].Split(' ', 2);
                Find(words[1])?.SendMessage(rest[0], rest.Length > 1 ? Find(rest[1]) : null);
                break;
            case "type":
                Find(words[1]).GetComponent<UIInput>().value = words.Length > 2 ? words[2] : string.Empty;
                break;
            case "wait":
                Wait(float.Parse(words[1]));
                break;
            case "screen":
                PrintScreen();
                break;
            default:
                Debug.Log("Unknown command: " + command);
                break;
        }
    }

    /// <summary>The object of that name, an active one first.</summary>
    public static GameObject Find(string name)
    {
        GameObject found = EngineLoop.Objects.Where(o => o.name == name).OrderBy(o => !o.activeInHierarchy).FirstOrDefault();
        if (found == null)
        {
            Debug.Log("No object named " + name);
        }
        return found;
    }

    /// <summary>Every active label's text and sprite's name by object name, then the board, top row first.</summary>
    static void PrintScreen()
    {
        Operator op = GameObject.FindGameObjectWithTag("operator")?.GetComponent<Operator>();
        foreach (GameObject o in EngineLoop.Objects.Where(o => o.activeInHierarchy && (op == null || !IsUnder(o, op.slotsParent.transform))))
        {
            UILabel label = o.GetComponent<UILabel>();
            UISprite sprite = o.GetComponent<UISprite>();
            if (label != null)
            {
                Console.WriteLine(o.name + " (" + label.fontSize + "): " + label.text.Replace("\n", "\n    "));
            }
            if (sprite != null)
            {
                Console.WriteLine(o.name + ": <" + sprite.spriteName + ">");
            }
        }
        if (op != null && op.allPosX.Count > 0)
        {
            foreach (string row in Board(op))
            {
                Console.WriteLine(row);
            }
        }
    }

    /// <summary>The tiles as the player sees them: value and colour per cell, top row first.</summary>
    public static List<string> Board(Operator op)
    {
        string[,] cells = new string[op.gameRows, op.gameRows];
        foreach (UnitObj unit in op.allUnits.Values.Where(u => u != null && u.gameObject.activeInHierarchy))
        {
            Color c = unit.bg.color;
            cells[Cell(op, unit.destination.x), Cell(op, unit.destination.y)] = unit.dValue.text + string.Format("#{0:x2}{1:x2}{2:x2}", (int)(c.r * 255), (int)(c.g * 255), (int)(c.b * 255));
        }
        List<string> rows = new List<string>();
        for (int y = op.gameRows - 1; y >= 0; y--)
        {
            rows.Add(string.Join(" ", Enumerable.Range(0, op.gameRows).Select(x => (cells[x, y] ?? ".").PadLeft(11))));
        }
        return rows;
    }

    static int Cell(Operator op, float position)
    {
        return Enumerable.Range(0, op.gameRows).OrderBy(i => Math.Abs(op.allPosX[i] - position)).First();
    }

    static bool IsUnder(GameObject o, Transform ancestor)
    {
        for (Transform t = o.transform; t != null; t = t.parent)
        {
            if (t == ancestor)
            {
                return true;
            }
        }
        return false;
    }
}
