// Stand-in for Microsoft.Maui.Controls: gesture recognizers (tap, pan, pointer) and their event arguments.
// The host raises them through HeadlessPlatform's input methods (the real package is not served here).
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public enum GestureStatus { Started, Running, Completed, Canceled }

public interface IGestureRecognizer { }

public class GestureRecognizer : Element, IGestureRecognizer { }

public class TappedEventArgs : EventArgs
{
    readonly Point? position;

    public TappedEventArgs(object parameter) => Parameter = parameter;

    internal TappedEventArgs(Point position) => this.position = position;

    public object Parameter { get; }

    /// <summary>The tap's position relative to <paramref name="relativeTo"/>, or to the window when it is null.</summary>
    public Point? GetPosition(Element relativeTo) => Positions.Relative(position, relativeTo);
}

public class PointerEventArgs : EventArgs
{
    readonly Point? position;

    public PointerEventArgs() { }

    internal PointerEventArgs(Point position) => this.position = position;

    /// <summary>The pointer's position relative to <paramref name="relativeTo"/>, or to the window when it is null.</summary>
    public Point? GetPosition(Element relativeTo) => Positions.Relative(position, relativeTo);
}

/// <summary>Event positions are kept in window coordinates, as the layout gives X and Y.</summary>
static class Positions
{
    public static Point? Relative(Point? position, Element relativeTo)
    {
        if (position is not Point p)
            return null;
        return relativeTo is VisualElement v ? new Point(p.X - v.X, p.Y - v.Y) : p;
    }
}

public class PanUpdatedEventArgs(GestureStatus type, int gestureId, double totalx, double totaly) : EventArgs
{
    public PanUpdatedEventArgs(GestureStatus type, int gestureId) : this(type, gestureId, 0, 0) { }

    public GestureStatus StatusType { get; } = type;
    public int GestureId { get; } = gestureId;
    public double TotalX { get; } = totalx;
    public double TotalY { get; } = totaly;
}

public class TapGestureRecognizer : GestureRecognizer
{
    public int NumberOfTapsRequired { get; set; } = 1;

    public event EventHandler<TappedEventArgs> Tapped;

    internal void SendTapped(View sender, Point position) => Tapped?.Invoke(sender, new TappedEventArgs(position));
}

public class PanGestureRecognizer : GestureRecognizer
{
    public event EventHandler<PanUpdatedEventArgs> PanUpdated;

    internal void SendPan(View sender, PanUpdatedEventArgs args) => PanUpdated?.Invoke(sender, args);
}

public class PointerGestureRecognizer : GestureRecognizer
{
    public event EventHandler<PointerEventArgs> PointerMoved;

#pragma warning disable CS0067 // MAUI has these; no host command raises them.
    public event EventHandler<PointerEventArgs> PointerEntered;
    public event EventHandler<PointerEventArgs> PointerExited;
    public event EventHandler<PointerEventArgs> PointerPressed;
    public event EventHandler<PointerEventArgs> PointerReleased;
#pragma warning restore CS0067

    internal void SendMoved(View sender, Point position) => PointerMoved?.Invoke(sender, new PointerEventArgs(position));
}
