/*
 * Shared setup for every test class. The module initializer runs once when the assembly loads: it
 * fixes the culture to invariant so numbers and dates format the same everywhere, gives the device
 * the ID "test-device" and points PlayerPrefs at a new empty file. StartServer picks a free
 * loopback port, publishes it through WWW_BASE and starts GameServer there. Parallel runs are
 * disabled because tests share these environment variables and static state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Setup
{
    [ModuleInitializer]
    internal static void Init()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Environment.SetEnvironmentVariable("DEVICE_ID", "test-device");
        FreshPrefs();
    }

    /// <summary>An empty PlayerPrefs file of its own, as on a new device.</summary>
    public static void FreshPrefs()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
    }

    /// <summary>A server stand-in on a free port of 127.0.0.1 serving the game's data, reached through WWW_BASE.</summary>
    public static GameServer StartServer(string dataFolder = null)
    {
        // Binding port 0 gets a free port from the OS; the probe is stopped at once so the server
        // can bind that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the build output to the folder holding NativeDialogModes, whose data
        // folder is served unless another is given.
        while (!Directory.Exists(Path.Combine(dir.FullName, "NativeDialogModes")))
        {
            dir = dir.Parent;
        }
        Environment.SetEnvironmentVariable("WWW_BASE", "http://127.0.0.1:" + port);
        return new GameServer(port, dataFolder ?? Path.Combine(dir.FullName, "NativeDialogModes", "data"));
    }
}
