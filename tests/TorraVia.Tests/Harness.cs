// Starts the program as a user does (the host, on its own preferences file and file folder) for one test.
using System.Text.Json;
using TorraVia.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorraVia.Tests;

public sealed class Harness : IDisposable
{
    public readonly string Folder = Directory.CreateTempSubdirectory("torravia-").FullName;
    public AppHost Host { get; private set; }

    public Harness(Dictionary<string, string> preferences = null)
    {
        Environment.SetEnvironmentVariable("TORRAVIA_PREFERENCES", Path.Combine(Folder, "preferences.json"));
        Environment.SetEnvironmentVariable("TORRAVIA_FILES", Folder);
        if (preferences != null)
            File.WriteAllText(Path.Combine(Folder, "preferences.json"), JsonSerializer.Serialize(preferences));
        Host = new AppHost();
    }

    public MainPage Page => (MainPage)Host.Page;

    public string Run(params string[] commands) => string.Concat(commands.Select(Host.Run));

    public T OnUi<T>(Func<MainPage, T> read) => Host.OnUi(() => read(Page));

    /// <summary>Closes the program and starts it again on the same preferences file.</summary>
    public void Restart()
    {
        Host.Dispose();
        Host = new AppHost();
    }

    public void Dispose()
    {
        Host.Dispose();
        Directory.Delete(Folder, true);
    }
}
