// Stand-in for Microsoft.Maui.Controls: the base classes of every control (BindableObject, Element,
// VisualElement, View). Controls are plain objects that hold their properties and raise their events
// as MAUI does (the real package is not served here).
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Controls;

public abstract class BindableObject
{
    IDispatcher dispatcher = Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread();

    /// <summary>The dispatcher of the UI thread the object was made on.</summary>
    public IDispatcher Dispatcher => dispatcher ??= Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread();
}

public abstract class Element : BindableObject
{
    /// <summary>Unique per element.</summary>
    public Guid Id { get; } = Guid.NewGuid();

    public Element Parent { get; internal set; }

    public string AutomationId { get; set; }

    /// <summary>The x:Name table of a XAML root, filled by the XAML loader.</summary>
    internal Dictionary<string, object> NameScope { get; set; }

    /// <summary>On the topmost element: the element that has the keyboard focus.</summary>
    internal VisualElement FocusedElement { get; set; }

    /// <summary>Looks a name up in the nearest XAML name scope above (or on) this element.</summary>
    public object FindByName(string name)
    {
        for (var e = this; e != null; e = e.Parent)
        {
            if (e.NameScope != null)
                return e.NameScope.TryGetValue(name, out var found) ? found : null;
        }
        return null;
    }

    /// <summary>The elements directly below this one in the visual tree.</summary>
    internal virtual IEnumerable<Element> ChildElements => [];

    internal Element Root
    {
        get
        {
            var e = this;
            while (e.Parent != null)
                e = e.Parent;
            return e;
        }
    }

    /// <summary>Makes <paramref name="child"/> a child of this element, and releases the old one.</summary>
    internal void Adopt<T>(ref T slot, T child) where T : Element
    {
        if (ReferenceEquals(slot, child))
            return;
        if (slot != null)
            slot.Parent = null;
        slot = child;
        if (child != null)
            child.Parent = this;
        LayoutPass.Invalidate();
    }
}

public class FocusEventArgs(VisualElement visualElement, bool isFocused) : EventArgs
{
    public VisualElement VisualElement { get; } = visualElement;
    public bool IsFocused { get; } = isFocused;
}

public abstract class VisualElement : Element
{
    double widthRequest = -1, heightRequest = -1;
    double minimumWidthRequest = -1, minimumHeightRequest = -1;
    double maximumWidthRequest = double.PositiveInfinity;

    public bool IsVisible { get; set; } = true;
    public bool IsEnabled { get; set; } = true;
    public bool IsFocused { get; private set; }
    public bool InputTransparent { get; set; }
    public bool IsClippedToBounds { get; set; }
    public double Opacity { get; set; } = 1;
    public Brush Background { get; set; }
    public Color BackgroundColor { get; set; }

    /// <summary>Position in the window and size, as the last layout gave them (-1 before any layout).</summary>
    public double X { get; private set; }
    public double Y { get; private set; }
    public double Width { get; private set; } = -1;
    public double Height { get; private set; } = -1;

    public double WidthRequest { get => widthRequest; set => SetLayout(ref widthRequest, value); }
    public double HeightRequest { get => heightRequest; set => SetLayout(ref heightRequest, value); }
    public double MinimumWidthRequest { get => minimumWidthRequest; set => SetLayout(ref minimumWidthRequest, value); }
    public double MinimumHeightRequest { get => minimumHeightRequest; set => SetLayout(ref minimumHeightRequest, value); }
    public double MaximumWidthRequest { get => maximumWidthRequest; set => SetLayout(ref maximumWidthRequest, value); }

    public event EventHandler SizeChanged;
    public event EventHandler<FocusEventArgs> Focused;
    public event EventHandler<FocusEventArgs> Unfocused;

    public bool Focus()
    {
        if (IsFocused)
            return true;
        var root = Root;
        root.FocusedElement?.Unfocus();
        IsFocused = true;
        root.FocusedElement = this;
        Focused?.Invoke(this, new FocusEventArgs(this, true));
        return true;
    }

    public void Unfocus()
    {
        if (!IsFocused)
            return;
        IsFocused = false;
        var root = Root;
        if (root.FocusedElement == this)
            root.FocusedElement = null;
        Unfocused?.Invoke(this, new FocusEventArgs(this, false));
    }

    /// <summary>Sets the bounds the layout computed; true when the size changed.</summary>
    internal bool SetFrame(double x, double y, double width, double height)
    {
        X = x;
        Y = y;
        if (Width == width && Height == height)
            return false;
        Width = width;
        Height = height;
        return true;
    }

    internal void RaiseSizeChanged() => SizeChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>Sets a field that the layout depends on, and asks for a new layout when it changed.</summary>
    private protected void SetLayout<T>(ref T field, T value)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        LayoutPass.Invalidate();
    }
}

public abstract class View : VisualElement, IView
{
    Thickness margin;
    LayoutOptions horizontalOptions = LayoutOptions.Fill, verticalOptions = LayoutOptions.Fill;

    protected View()
    {
        GestureRecognizers = new ElementList<IGestureRecognizer>(this);
    }

    public Thickness Margin { get => margin; set => SetLayout(ref margin, value); }
    public LayoutOptions HorizontalOptions { get => horizontalOptions; set => SetLayout(ref horizontalOptions, value); }
    public LayoutOptions VerticalOptions { get => verticalOptions; set => SetLayout(ref verticalOptions, value); }
    public IList<IGestureRecognizer> GestureRecognizers { get; }
}

/// <summary>A list whose items become children of its owner (and ask for a new layout when it changes).</summary>
internal sealed class ElementList<T>(Element owner) : System.Collections.ObjectModel.Collection<T>
{
    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        SetParent(item, owner);
    }

    protected override void SetItem(int index, T item)
    {
        SetParent(this[index], null);
        base.SetItem(index, item);
        SetParent(item, owner);
    }

    protected override void RemoveItem(int index)
    {
        SetParent(this[index], null);
        base.RemoveItem(index);
    }

    protected override void ClearItems()
    {
        foreach (var item in this)
            SetParent(item, null);
        base.ClearItems();
    }

    static void SetParent(T item, Element parent)
    {
        if (item is Element element)
            element.Parent = parent;
        LayoutPass.Invalidate();
    }
}
