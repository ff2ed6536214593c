// Stand-in for Microsoft.Maui.Controls.Hosting: UseMauiApp (the real package is not served here).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
    /// <summary>Registers the app class; the platform makes one instance when it starts.</summary>
    public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : class, IApplication
    {
        builder.Services.AddSingleton<IApplication, TApp>();
        return builder;
    }
}
