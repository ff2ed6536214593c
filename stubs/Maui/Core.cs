// Stand-in for Microsoft.Maui.Core: the basic types of the Microsoft.Maui namespace that the app and the
// controls use (the real package is not served here).
namespace Microsoft.Maui;

/// <summary>Space around or inside a view, in device-independent pixels.</summary>
public record struct Thickness
{
    public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }

    public Thickness(double horizontalSize, double verticalSize)
        : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }

    public Thickness(double left, double top, double right, double bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public double Left { get; set; }
    public double Top { get; set; }
    public double Right { get; set; }
    public double Bottom { get; set; }
    public double HorizontalThickness => Left + Right;
    public double VerticalThickness => Top + Bottom;

    public static implicit operator Thickness(double uniformSize) => new(uniformSize);
}

/// <summary>A view: what layouts hold.</summary>
public interface IView { }

/// <summary>A window the application opens.</summary>
public interface IWindow { }

/// <summary>The application as the platform sees it.</summary>
public interface IApplication
{
    IWindow CreateWindow(IActivationState activationState);
}

/// <summary>What the platform hands the application when it opens a window.</summary>
public interface IActivationState { }

public enum TextAlignment { Start, Center, End, Justify }

public enum Aspect { AspectFit, AspectFill, Fill, Center }
