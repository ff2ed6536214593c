// Stand-in for Microsoft.Maui.Hosting: MauiApp and its builder, on Microsoft.Extensions.DependencyInjection
// as in MAUI (the real package is not served here).
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Maui.Hosting;

public sealed class MauiApp
{
    internal MauiApp(IServiceProvider services) => Services = services;

    /// <summary>Gives the IApplication that UseMauiApp registered.</summary>
    public IServiceProvider Services { get; }

    public static MauiAppBuilder CreateBuilder() => new();
}

public sealed class MauiAppBuilder
{
    internal MauiAppBuilder() { }

    public IServiceCollection Services { get; } = new ServiceCollection();

    public MauiApp Build() => new(Services.BuildServiceProvider());
}
