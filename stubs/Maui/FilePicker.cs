// Stand-in for the LukeMauiFilePicker package (not served here): a host service. Saving writes the file into
// the folder $TORRAVIA_FILES (else the current directory) and prints "file saved: PATH"; picking answers with
// the file the host named last (FilePickerService.NextPick, used once), or with null (cancelled) when none.
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;

namespace LukeMauiFilePicker;

public interface IPickFile
{
    string FileName { get; }
    Task<Stream> OpenReadAsync();
}

public record SaveFileOptions(string SuggestedFileName, Stream Content);

public interface IFilePickerService
{
    Task<IPickFile> PickFileAsync(string title, Dictionary<DevicePlatform, IEnumerable<string>> types);
    Task<bool> SaveFileAsync(SaveFileOptions options);
}

public class FilePickerService : IFilePickerService
{
    /// <summary>The file the next PickFileAsync answers with (a relative path is in the files folder); cleared by it.</summary>
    public static string NextPick { get; set; }

    /// <summary>Where files are saved and relative picks are looked for.</summary>
    public static string Folder => Environment.GetEnvironmentVariable("TORRAVIA_FILES") is { Length: > 0 } folder ? folder : Directory.GetCurrentDirectory();

    public Task<IPickFile> PickFileAsync(string title, Dictionary<DevicePlatform, IEnumerable<string>> types)
    {
        var pick = NextPick;
        NextPick = null;
        if (pick == null)
        {
            HeadlessPlatform.Print($"file picker: {title}: cancelled");
            return Task.FromResult<IPickFile>(null);
        }
        var path = Path.GetFullPath(pick, Folder);
        HeadlessPlatform.Print($"file picker: {title}: {path}");
        return Task.FromResult<IPickFile>(new PickedFile(path));
    }

    public Task<bool> SaveFileAsync(SaveFileOptions options)
    {
        Directory.CreateDirectory(Folder);
        var path = Path.Combine(Folder, Path.GetFileName(options.SuggestedFileName));
        using (var file = File.Create(path))
            options.Content.CopyTo(file);
        HeadlessPlatform.Print($"file saved: {path}");
        return Task.FromResult(true);
    }

    sealed class PickedFile(string path) : IPickFile
    {
        public string FileName => Path.GetFileName(path);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(path));
    }
}
