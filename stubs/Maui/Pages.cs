// Stand-in for Microsoft.Maui.Controls: Page, ContentPage, Window and Application. Alerts are a host
// service: DisplayAlert prints "alert: TITLE: MESSAGE" and the user is taken to answer at once
// (the real package is not served here).
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Controls;

public class Page : VisualElement
{
    Thickness padding;

    public string Title { get; set; }
    public Thickness Padding { get => padding; set => SetLayout(ref padding, value); }

    public Task DisplayAlert(string title, string message, string cancel)
    {
        HeadlessPlatform.Print($"alert: {title}: {message}");
        return Task.CompletedTask;
    }
}

public class ContentPage : Page
{
    View content;

    public View Content { get => content; set => Adopt(ref content, value); }

    internal override IEnumerable<Element> ChildElements => content == null ? [] : [content];
}

public class Window : Element, IWindow
{
    Page page;
    double width = -1, height = -1;

    public Window() { }

    public Window(Page page) => Page = page;

    public Page Page { get => page; set => Adopt(ref page, value); }

    /// <summary>The size the platform gives the window.</summary>
    public double Width { get => width; set { width = value; LayoutPass.Invalidate(); } }
    public double Height { get => height; set { height = value; LayoutPass.Invalidate(); } }

    internal override IEnumerable<Element> ChildElements => page == null ? [] : [page];
}

public class Application : Element, IApplication
{
    protected virtual Window CreateWindow(IActivationState activationState) =>
        throw new NotImplementedException("The application has to override CreateWindow.");

    IWindow IApplication.CreateWindow(IActivationState activationState) => CreateWindow(activationState);
}
