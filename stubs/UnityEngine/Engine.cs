// Stand-in for the game engine's scripting API (UnityEngine): time, input, screen, device, logging,
// application and the small value types that the game's scripts use.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape, Menu, C, UpArrow, DownArrow, RightArrow, LeftArrow
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        /// <summary>True in the frame after the key was released (EngineLoop.KeyUp).</summary>
        public static bool GetKeyUp(KeyCode key) { return EngineLoop.keysUp.Contains(key); }
    }

    /// <summary>The SCREEN setting (e.g. 480x800) gives the size; 1080x1920 without it.</summary>
    public static class Screen
    {
        static int[] Size { get { return (Environment.GetEnvironmentVariable("SCREEN") ?? "1080x1920").Split('x').Select(int.Parse).ToArray(); } }
        public static int width { get { return Size[0]; } }
        public static int height { get { return Size[1]; } }
    }

    public static class SystemInfo
    {
        /// <summary>The DEVICE_ID setting, else an ID derived from this machine and user, stable between runs.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("DEVICE_ID");
                return !string.IsNullOrEmpty(id) ? id : Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
            }
        }
    }

    public static class Handheld
    {
        /// <summary>
        /// Only logs the word, unlike Unity, which makes the handheld device vibrate.
        /// </summary>
        public static void Vibrate() { Debug.Log("Vibrate"); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Application
    {
        public static void LoadLevel(int index) { EngineLoop.LoadLevel(index); }

        public static AsyncOperation LoadLevelAsync(int index) { return EngineLoop.LoadLevelAsync(index); }

        /// <summary>
        /// Only logs the address, unlike Unity, which opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Open URL: " + url); }

        public static void Quit()
        {
            Debug.Log("Quit");
            // Nothing ends here: the flag is left for whatever runs EngineLoop.Frame to read,
            // unlike a Unity player build, which shuts the application down.
            EngineLoop.QuitRequested = true;
        }
    }

    public class AsyncOperation
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForFixedUpdate
    {
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so max is never returned, unlike Unity's float Range, which
        /// includes max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)generator.NextDouble() * (max - min); }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t); }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1, 1, 1); } }
    }
}
