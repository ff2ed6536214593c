// Stand-in for Microsoft.Maui.ApplicationModel's Browser (MAUI Essentials does not work on plain net10.0):
// a host service that prints "browser: URL" instead of opening a browser.
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.ApplicationModel;

public enum BrowserLaunchMode { SystemPreferred, External }

public interface IBrowser
{
    Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode);
}

public static class Browser
{
    public static IBrowser Default { get; } = new HostBrowser();

    sealed class HostBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            // This always returns true and ignores launchMode, whereas MAUI's Browser reports
            // whether a browser opened.
            HeadlessPlatform.Print($"browser: {uri.OriginalString}");
            return Task.FromResult(true);
        }
    }
}

public static class BrowserExtensions
{
    public static Task<bool> OpenAsync(this IBrowser browser, string uri, BrowserLaunchMode launchMode) =>
        browser.OpenAsync(new Uri(uri), launchMode);
}

/// <summary>Platform helpers of MAUI; the app only names the type (in a using alias).</summary>
public static class Platform { }
