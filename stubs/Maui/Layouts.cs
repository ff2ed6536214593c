// Stand-in for Microsoft.Maui.Controls: the layouts and content holders (Layout, Grid, the stack layouts,
// AbsoluteLayout, ScrollView, Border, ContentView) and LayoutOptions. Where children go is worked out by
// Microsoft.Maui.Layouts.LayoutPass (the real package is not served here).
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Primitives;

namespace Microsoft.Maui.Controls;

public readonly record struct LayoutOptions(LayoutAlignment Alignment, bool Expands)
{
    public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
    public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
    public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
    public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
}

public abstract class Layout : View
{
    Thickness padding;

    protected Layout()
    {
        Children = new ElementList<IView>(this);
    }

    public IList<IView> Children { get; }
    public Thickness Padding { get => padding; set => SetLayout(ref padding, value); }

    public void Add(IView child) => Children.Add(child);
    public bool Remove(IView child) => Children.Remove(child);

    internal override IEnumerable<Element> ChildElements => Children.OfType<Element>();
}

public class AbsoluteLayout : Layout { }

public abstract class StackBase : Layout
{
    double spacing;

    public double Spacing { get => spacing; set => SetLayout(ref spacing, value); }
}

public enum StackOrientation { Vertical, Horizontal }

public class StackLayout : StackBase
{
    StackOrientation orientation;

    public StackOrientation Orientation { get => orientation; set => SetLayout(ref orientation, value); }
}

public class VerticalStackLayout : StackBase { }

public class HorizontalStackLayout : StackBase { }

public enum GridUnitType { Absolute, Star, Auto }

/// <summary>
/// A negative or NaN value is stored as given in this stub, while MAUI's GridLength constructor
/// throws an ArgumentException for such a value.
/// </summary>
public readonly record struct GridLength(double Value, GridUnitType GridUnitType)
{
    public GridLength(double value) : this(value, GridUnitType.Absolute) { }

    public static readonly GridLength Auto = new(1, GridUnitType.Auto);
    public static readonly GridLength Star = new(1, GridUnitType.Star);

    public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
    public bool IsAuto => GridUnitType == GridUnitType.Auto;
    public bool IsStar => GridUnitType == GridUnitType.Star;

    public static implicit operator GridLength(double value) => new(value);

    /// <summary>"Auto", "*", "2*" or a number of pixels.</summary>
    public static GridLength Parse(string text)
    {
        text = text.Trim();
        if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase))
            return Auto;
        if (text.EndsWith('*'))
            return new(text.Length == 1 ? 1 : double.Parse(text[..^1], System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);
        return new(double.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
    }
}

public class RowDefinition
{
    GridLength height = GridLength.Star;

    public RowDefinition() { }
    public RowDefinition(GridLength height) => this.height = height;

    public GridLength Height
    {
        get => height;
        set
        {
            height = value;
            LayoutPass.Invalidate();
        }
    }
}

public class ColumnDefinition
{
    GridLength width = GridLength.Star;

    public ColumnDefinition() { }
    public ColumnDefinition(GridLength width) => this.width = width;

    public GridLength Width
    {
        get => width;
        set
        {
            width = value;
            LayoutPass.Invalidate();
        }
    }
}

/// <summary>Rows or columns of a grid; a change asks for a new layout.</summary>
public class DefinitionCollection<T> : Collection<T>
{
    protected DefinitionCollection(T[] definitions) : base(definitions.ToList()) { }

    protected override void InsertItem(int index, T item) { base.InsertItem(index, item); LayoutPass.Invalidate(); }
    protected override void SetItem(int index, T item) { base.SetItem(index, item); LayoutPass.Invalidate(); }
    protected override void RemoveItem(int index) { base.RemoveItem(index); LayoutPass.Invalidate(); }
    protected override void ClearItems() { base.ClearItems(); LayoutPass.Invalidate(); }
}

public sealed class RowDefinitionCollection(params RowDefinition[] definitions)
    : DefinitionCollection<RowDefinition>(definitions);

public sealed class ColumnDefinitionCollection(params ColumnDefinition[] definitions)
    : DefinitionCollection<ColumnDefinition>(definitions);

public class Grid : Layout
{
    sealed class Cell
    {
        public int Row, Column, RowSpan = 1, ColumnSpan = 1;
    }

    static readonly ConditionalWeakTable<BindableObject, Cell> cells = new();

    RowDefinitionCollection rowDefinitions = new();
    ColumnDefinitionCollection columnDefinitions = new();
    double rowSpacing, columnSpacing;

    public RowDefinitionCollection RowDefinitions { get => rowDefinitions; set => SetLayout(ref rowDefinitions, value); }
    public ColumnDefinitionCollection ColumnDefinitions { get => columnDefinitions; set => SetLayout(ref columnDefinitions, value); }
    public double RowSpacing { get => rowSpacing; set => SetLayout(ref rowSpacing, value); }
    public double ColumnSpacing { get => columnSpacing; set => SetLayout(ref columnSpacing, value); }

    // Attached properties Grid.Row, Grid.Column, Grid.RowSpan and Grid.ColumnSpan.
    public static int GetRow(BindableObject bindable) => CellOf(bindable).Row;
    public static int GetColumn(BindableObject bindable) => CellOf(bindable).Column;
    public static int GetRowSpan(BindableObject bindable) => CellOf(bindable).RowSpan;
    public static int GetColumnSpan(BindableObject bindable) => CellOf(bindable).ColumnSpan;
    /// <summary>
    /// These setters store any integer, so a negative row or column, or a span below one, is kept.
    /// Maui's attached Grid properties reject such values and throw. LayoutPass clamps the cell
    /// indices it reads into the grid's range.
    /// </summary>
    public static void SetRow(BindableObject bindable, int value) => Change(bindable, c => c.Row = value);
    public static void SetColumn(BindableObject bindable, int value) => Change(bindable, c => c.Column = value);
    public static void SetRowSpan(BindableObject bindable, int value) => Change(bindable, c => c.RowSpan = value);
    public static void SetColumnSpan(BindableObject bindable, int value) => Change(bindable, c => c.ColumnSpan = value);

    // The same, called on a grid instance with one of its children.
    public int GetRow(IView view) => Grid.GetRow((BindableObject)view);
    public int GetColumn(IView view) => Grid.GetColumn((BindableObject)view);
    public void SetRow(IView view, int row) => Grid.SetRow((BindableObject)view, row);
    public void SetColumn(IView view, int column) => Grid.SetColumn((BindableObject)view, column);

    static Cell CellOf(BindableObject bindable) => cells.GetValue(bindable, _ => new Cell());

    static void Change(BindableObject bindable, Action<Cell> change)
    {
        change(CellOf(bindable));
        LayoutPass.Invalidate();
    }
}

public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }

public class ScrollView : View
{
    View content;
    ScrollOrientation orientation;

    public View Content { get => content; set => Adopt(ref content, value); }
    public ScrollOrientation Orientation { get => orientation; set => SetLayout(ref orientation, value); }

    internal override IEnumerable<Element> ChildElements => content == null ? [] : [content];
}

public class ContentView : View
{
    View content;
    Thickness padding;

    public View Content { get => content; set => Adopt(ref content, value); }
    public Thickness Padding { get => padding; set => SetLayout(ref padding, value); }

    internal override IEnumerable<Element> ChildElements => content == null ? [] : [content];
}

public class Border : View
{
    View content;
    Thickness padding;
    double strokeThickness = 1;

    public View Content { get => content; set => Adopt(ref content, value); }
    public Thickness Padding { get => padding; set => SetLayout(ref padding, value); }
    public Brush Stroke { get; set; }
    public double StrokeThickness { get => strokeThickness; set => SetLayout(ref strokeThickness, value); }

    internal override IEnumerable<Element> ChildElements => content == null ? [] : [content];
}
