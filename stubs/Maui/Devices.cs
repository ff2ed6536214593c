// Stand-in for Microsoft.Maui.Devices (MAUI Essentials does not work on plain net10.0).
namespace Microsoft.Maui.Devices;

/// <summary>A platform the app can run on (the app meets it only in the file picker's signature).</summary>
public readonly record struct DevicePlatform(string Name);
