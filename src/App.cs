/*
 * Gives each window the platform opens a new MainPage as its content.
 */
namespace TorraVia;

public partial class App : Application
{
    protected override Window CreateWindow(IActivationState activationState) => new Window(new MainPage());
}
