// Stand-in for Microsoft.Maui.Storage.Preferences (MAUI Essentials does not work on plain net10.0): the values
// are kept for real as strings in one JSON file, at $TORRAVIA_PREFERENCES or else
// <local application data>/TorraVia/preferences.json. As on unpackaged Windows, Get converts the stored
// string to the default's type and gives the default when the key is missing or does not convert.
using System.Globalization;
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public static class Preferences
{
    static readonly object gate = new();

    /// <summary>The file, read again at every access (so a changed environment variable takes effect).</summary>
    static string FilePath
    {
        get
        {
            var path = Environment.GetEnvironmentVariable("TORRAVIA_PREFERENCES");
            if (!string.IsNullOrEmpty(path))
                return path;
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return System.IO.Path.Combine(folder, "TorraVia", "preferences.json");
        }
    }

    public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;
    public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);
    public static int Get(string key, int defaultValue) => Read(key, defaultValue);
    public static double Get(string key, double defaultValue) => Read(key, defaultValue);
    public static float Get(string key, float defaultValue) => Read(key, defaultValue);
    public static long Get(string key, long defaultValue) => Read(key, defaultValue);

    public static void Set(string key, string value) => Write(key, value);
    public static void Set(string key, bool value) => Write(key, Convert.ToString(value, CultureInfo.InvariantCulture));
    public static void Set(string key, int value) => Write(key, Convert.ToString(value, CultureInfo.InvariantCulture));
    public static void Set(string key, double value) => Write(key, Convert.ToString(value, CultureInfo.InvariantCulture));
    public static void Set(string key, float value) => Write(key, Convert.ToString(value, CultureInfo.InvariantCulture));
    public static void Set(string key, long value) => Write(key, Convert.ToString(value, CultureInfo.InvariantCulture));

    static T Read<T>(string key, T defaultValue)
    {
        var text = Read(key);
        if (text == null)
            return defaultValue;
        try
        {
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
        {
            return defaultValue;
        }
    }

    static string Read(string key)
    {
        lock (gate)
            return Load(FilePath).TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>Stores the value (a null value removes the key) and writes the file.</summary>
    static void Write(string key, string value)
    {
        lock (gate)
        {
            var path = FilePath;
            var values = Load(path);
            if (value == null)
                values.Remove(key);
            else
                values[key] = value;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            var temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temporary, path, overwrite: true);
        }
    }

    static Dictionary<string, string> Load(string path) =>
        File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? [] : [];
}
