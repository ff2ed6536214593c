// Stand-in for MAUI's layout managers (Microsoft.Maui.Layouts): gives every element of a window its X, Y
// (in window coordinates), Width and Height, the plainest way (the real package is not served here):
// - a Grid splits its size into rows and columns (pixels, Auto = the largest wanted size of the single-span
//   children in that row/column, * = share of the rest) and places each child in its cells;
// - a stack layout stacks its children by their wanted size, and they fill it across;
// - any other holder (page, AbsoluteLayout, ScrollView, Border, ContentView) lets each child fill it;
// - WidthRequest/HeightRequest replace a filled size, then Horizontal/VerticalOptions place the child in
//   its space (Fill with a requested size centres, as in MAUI; AbsoluteLayout places at its top left);
//   Margin moves the child in and shrinks a filled size; a holder's Padding shrinks its children's space.
// Hidden views are laid out like shown ones. A view's wanted size is its request, else what its children
// want (for a layout or holder), else 0.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Primitives;

namespace Microsoft.Maui.Layouts;

internal static class LayoutPass
{
    static int version;

    /// <summary>Changes whenever something that the layout depends on changes.</summary>
    internal static int Version => Volatile.Read(ref version);

    internal static void Invalidate() => Interlocked.Increment(ref version);

    /// <summary>Lays the window out; then raises SizeChanged on each element whose size changed.</summary>
    internal static void Run(Window window)
    {
        if (window?.Page == null)
            return;
        var resized = new List<VisualElement>();
        Place(window.Page, new Rect(0, 0, window.Width, window.Height), false, resized);
        foreach (var element in resized)
            element.RaiseSizeChanged();
    }

    static void Place(VisualElement e, Rect space, bool topLeft, List<VisualElement> resized)
    {
        var margin = e is View v ? v.Margin : default;
        var horizontal = e is View hv ? hv.HorizontalOptions.Alignment : LayoutAlignment.Fill;
        var vertical = e is View vv ? vv.VerticalOptions.Alignment : LayoutAlignment.Fill;
        if (topLeft)
            horizontal = vertical = LayoutAlignment.Start;

        var availableWidth = Math.Max(0, space.Width - margin.HorizontalThickness);
        var availableHeight = Math.Max(0, space.Height - margin.VerticalThickness);
        var width = Limit(e.WidthRequest >= 0 ? e.WidthRequest : availableWidth, e.MinimumWidthRequest, e.MaximumWidthRequest);
        var height = Limit(e.HeightRequest >= 0 ? e.HeightRequest : availableHeight, e.MinimumHeightRequest, double.PositiveInfinity);
        var x = space.X + margin.Left + Offset(horizontal, availableWidth, width);
        var y = space.Y + margin.Top + Offset(vertical, availableHeight, height);

        if (e.SetFrame(x, y, width, height))
            resized.Add(e);
        PlaceChildren(e, Deflate(new Rect(x, y, width, height), Inset(e)), resized);
    }

    static double Limit(double size, double minimum, double maximum) =>
        Math.Max(minimum >= 0 ? minimum : 0, Math.Min(size, maximum));

    static double Offset(LayoutAlignment alignment, double available, double size)
    {
        if (size >= available)
            return 0;
        return alignment switch
        {
            LayoutAlignment.Start => 0,
            LayoutAlignment.End => available - size,
            _ => (available - size) / 2,
        };
    }

    static Thickness Inset(VisualElement e) => e switch
    {
        Layout l => l.Padding,
        Page p => p.Padding,
        ContentView c => c.Padding,
        Border b => new Thickness(b.Padding.Left + b.StrokeThickness, b.Padding.Top + b.StrokeThickness,
                                  b.Padding.Right + b.StrokeThickness, b.Padding.Bottom + b.StrokeThickness),
        _ => default,
    };

    static Rect Deflate(Rect r, Thickness t) =>
        new(r.X + t.Left, r.Y + t.Top, Math.Max(0, r.Width - t.HorizontalThickness), Math.Max(0, r.Height - t.VerticalThickness));

    static void PlaceChildren(VisualElement e, Rect inner, List<VisualElement> resized)
    {
        switch (e)
        {
            case Grid grid:
                PlaceGrid(grid, inner, resized);
                break;
            case StackBase stack:
                PlaceStack(stack, inner, resized);
                break;
            case ScrollView scroll when scroll.Content != null:
                var content = scroll.Content;
                var scrolled = inner;
                if (scroll.Orientation != ScrollOrientation.Horizontal)
                    scrolled.Height = Math.Max(inner.Height, Wanted(content, false));
                if (scroll.Orientation is ScrollOrientation.Horizontal or ScrollOrientation.Both)
                    scrolled.Width = Math.Max(inner.Width, Wanted(content, true));
                Place(content, scrolled, false, resized);
                break;
            default:
                foreach (var child in Children(e))
                    Place(child, inner, e is AbsoluteLayout, resized);
                break;
        }
    }

    static IEnumerable<VisualElement> Children(VisualElement e) => e.ChildElements.OfType<VisualElement>();

    static bool IsHorizontal(StackBase stack) =>
        stack is HorizontalStackLayout || stack is StackLayout { Orientation: StackOrientation.Horizontal };

    static void PlaceStack(StackBase stack, Rect inner, List<VisualElement> resized)
    {
        var horizontal = IsHorizontal(stack);
        var at = horizontal ? inner.X : inner.Y;
        foreach (var child in Children(stack))
        {
            var size = Wanted(child, horizontal);
            var space = horizontal ? new Rect(at, inner.Y, size, inner.Height) : new Rect(inner.X, at, inner.Width, size);
            Place(child, space, false, resized);
            at += size + stack.Spacing;
        }
    }

    static void PlaceGrid(Grid grid, Rect inner, List<VisualElement> resized)
    {
        var columns = Tracks(grid, true, inner.Width);
        var rows = Tracks(grid, false, inner.Height);
        foreach (var child in Children(grid))
        {
            var (x, width) = Span(columns, grid.ColumnSpacing, Grid.GetColumn(child), Grid.GetColumnSpan(child));
            var (y, height) = Span(rows, grid.RowSpacing, Grid.GetRow(child), Grid.GetRowSpan(child));
            Place(child, new Rect(inner.X + x, inner.Y + y, width, height), false, resized);
        }
    }

    static List<GridLength> Definitions(Grid grid, bool columns)
    {
        var list = columns ? grid.ColumnDefinitions.Select(c => c.Width).ToList() : grid.RowDefinitions.Select(r => r.Height).ToList();
        return list.Count > 0 ? list : [GridLength.Star];
    }

    /// <summary>The sizes of a grid's columns (or rows) when it has <paramref name="total"/> pixels for them.</summary>
    static double[] Tracks(Grid grid, bool columns, double total)
    {
        var definitions = Definitions(grid, columns);
        var sizes = new double[definitions.Count];
        for (var i = 0; i < sizes.Length; i++)
        {
            if (definitions[i].IsAbsolute)
                sizes[i] = definitions[i].Value;
            else if (definitions[i].IsAuto)
                sizes[i] = LargestInTrack(grid, columns, i, sizes.Length);
        }
        var spacing = (columns ? grid.ColumnSpacing : grid.RowSpacing) * (sizes.Length - 1);
        var rest = Math.Max(0, total - sizes.Sum() - spacing);
        var stars = definitions.Where(d => d.IsStar).Sum(d => d.Value);
        for (var i = 0; i < sizes.Length; i++)
        {
            if (definitions[i].IsStar && stars > 0)
                sizes[i] = rest * definitions[i].Value / stars;
        }
        return sizes;
    }

    static double LargestInTrack(Grid grid, bool columns, int track, int count)
    {
        var largest = 0.0;
        foreach (var child in Children(grid))
        {
            var index = Math.Min(columns ? Grid.GetColumn(child) : Grid.GetRow(child), count - 1);
            var span = columns ? Grid.GetColumnSpan(child) : Grid.GetRowSpan(child);
            if (index == track && span == 1)
                largest = Math.Max(largest, Wanted(child, columns));
        }
        return largest;
    }

    /// <summary>Where a span of tracks starts and how long it is.</summary>
    static (double Start, double Length) Span(double[] sizes, double spacing, int first, int span)
    {
        first = Math.Clamp(first, 0, sizes.Length - 1);
        var last = Math.Clamp(first + Math.Max(1, span) - 1, first, sizes.Length - 1);
        var start = sizes.Take(first).Sum() + spacing * first;
        var length = sizes.Skip(first).Take(last - first + 1).Sum() + spacing * (last - first);
        return (start, length);
    }

    /// <summary>The size a view wants along one axis, margin included.</summary>
    static double Wanted(VisualElement e, bool horizontal)
    {
        var request = horizontal ? e.WidthRequest : e.HeightRequest;
        var inset = Inset(e);
        var size = request >= 0 ? request : Natural(e, horizontal) + (horizontal ? inset.HorizontalThickness : inset.VerticalThickness);
        size = horizontal ? Limit(size, e.MinimumWidthRequest, e.MaximumWidthRequest) : Limit(size, e.MinimumHeightRequest, double.PositiveInfinity);
        var margin = e is View v ? v.Margin : default;
        return size + (horizontal ? margin.HorizontalThickness : margin.VerticalThickness);
    }

    static double Natural(VisualElement e, bool horizontal)
    {
        var children = Children(e).ToList();
        if (children.Count == 0)
            return 0;
        if (e is StackBase stack && IsHorizontal(stack) == horizontal)
            return children.Sum(c => Wanted(c, horizontal)) + stack.Spacing * (children.Count - 1);
        if (e is Grid grid)
        {
            var definitions = Definitions(grid, horizontal);
            var sizes = definitions.Select((d, i) => d.IsAbsolute ? d.Value : LargestInTrack(grid, horizontal, i, definitions.Count));
            return sizes.Sum() + (horizontal ? grid.ColumnSpacing : grid.RowSpacing) * (definitions.Count - 1);
        }
        return children.Max(c => Wanted(c, horizontal));
    }
}
