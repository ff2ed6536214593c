// Starts the program as a user does (the host, on its own preferences file and file folder) for one test,
// with the footprint server replacement on free loopback ports when a tick file is given.
using System.Globalization;
using System.Text.Json;
using TorraVia.FootprintServer;
using TorraVia.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorraVia.Tests;

public sealed class Harness : IDisposable
{
    /// <summary>
    /// Each harness gets its own temporary folder for the preferences file and files, and Dispose
    /// deletes it.
    /// </summary>
    public readonly string Folder = Directory.CreateTempSubdirectory("torravia-").FullName;
    public AppHost Host { get; private set; }
    public Server Server { get; }

    /// <summary>The tick file shipped with the server replacement, and its "now".</summary>
    public static readonly string Ticks = Path.Combine(AppContext.BaseDirectory, "ticks.txt");
    public const string TicksNow = "2026.12.10 14:30:00";

    public Harness(Dictionary<string, string> preferences = null, string tickFile = null, string now = TicksNow)
    {
        preferences ??= [];
        // Only with a tick file does a server start and the preferences point the host at its
        // loopback ports and URLs. Otherwise the preferences are written as given.
        if (tickFile != null)
        {
            Server = Server.Start(tickFile, now: DateTime.ParseExact(now, "yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture));
            preferences["HubHost"] = "127.0.0.1";
            preferences["HubPort"] = Server.HubPort.ToString(CultureInfo.InvariantCulture);
            preferences["FootprintUrl"] = Server.FootprintUrl;
            preferences["AuthUrl"] = Server.AuthUrl;
        }
        // The host reads these process-wide variables, so they must be set, and the preferences
        // file written, before AppHost is constructed. Because the variables are process-wide, the
        // assembly turns off test parallelization.
        Environment.SetEnvironmentVariable("TORRAVIA_PREFERENCES", Path.Combine(Folder, "preferences.json"));
        Environment.SetEnvironmentVariable("TORRAVIA_FILES", Folder);
        File.WriteAllText(Path.Combine(Folder, "preferences.json"), JsonSerializer.Serialize(preferences));
        Host = new AppHost();
    }

    public MainPage Page => (MainPage)Host.Page;

    public string Run(params string[] commands) => string.Concat(commands.Select(Host.Run));

    public T OnUi<T>(Func<MainPage, T> read) => Host.OnUi(() => read(Page));

    /// <summary>Lets the program run until <paramref name="done"/> holds, at most <paramref name="ms"/>; whether it held.</summary>
    public bool WaitFor(Func<bool> done, int ms = 8000)
    {
        // Polls every 50 ms until the deadline. The check after the loop gives the condition one
        // last try, so a condition that holds exactly at the deadline still counts.
        for (var end = DateTime.UtcNow.AddMilliseconds(ms); DateTime.UtcNow < end; Thread.Sleep(50))
            if (done()) return true;
        return done();
    }

    public bool WaitFor(Func<MainPage, bool> condition, int ms = 8000) => WaitFor(() => OnUi(condition), ms);

    /// <summary>What "show NAME" prints as the control's text, and whether it is visible.</summary>
    public string Text(string name) => Run("show " + name).Split(" text=\"")[1].Split('"')[0];

    public bool Visible(string name) => Run("show " + name).Contains(" visible=true");

    /// <summary>Saves an image the way a user does ("save NAME FILE") and gives the file's bytes.</summary>
    public byte[] Picture(string name)
    {
        // Every call saves to the same file, so each call overwrites the picture from the previous
        // one.
        var file = Path.Combine(Folder, "picture.png");
        Assert.Contains("saved", Run($"save {name} {file}"));
        return File.ReadAllBytes(file);
    }

    /// <summary>Closes the program and starts it again on the same preferences file.</summary>
    public void Restart()
    {
        // The new host reads the same environment variables, so it starts on the same preferences
        // file and folder.
        Host.Dispose();
        Host = new AppHost();
    }

    public void Dispose()
    {
        // The host is disposed before the server it talks to, and the folder is deleted last,
        // after nothing writes to it.
        Host.Dispose();
        Server?.Dispose();
        Directory.Delete(Folder, true);
    }
}
