// Stand-in for Microsoft.Maui.Controls: the controls (Label, Button, ImageButton, Entry, Picker, Slider,
// Image, BoxView), their event arguments and enums. Setting a value raises the event MAUI raises, only
// when the value changes (the real package is not served here).
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

[Flags]
public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

public class TextChangedEventArgs(string oldTextValue, string newTextValue) : EventArgs
{
    public string OldTextValue { get; } = oldTextValue;
    public string NewTextValue { get; } = newTextValue;
}

public class ValueChangedEventArgs(double oldValue, double newValue) : EventArgs
{
    public double OldValue { get; } = oldValue;
    public double NewValue { get; } = newValue;
}

public class Label : View
{
    /// <summary>
    /// Setting Text here raises no PropertyChanged and asks for no new layout, unlike MAUI, where
    /// Text is a bindable property whose change notifies and re-measures the label.
    /// </summary>
    public string Text { get; set; }
    public Color TextColor { get; set; }
    public double FontSize { get; set; } = 14;
    public FontAttributes FontAttributes { get; set; }
    public TextAlignment HorizontalTextAlignment { get; set; }
    public TextAlignment VerticalTextAlignment { get; set; }
    public Thickness Padding { get; set; }
}

public class Button : View
{
    public string Text { get; set; }
    public Color TextColor { get; set; }
    public double FontSize { get; set; } = 14;
    public FontAttributes FontAttributes { get; set; }
    public Thickness Padding { get; set; }

    public event EventHandler Clicked;

    internal void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
}

public class ImageButton : View
{
    public ImageSource Source { get; set; }
    public Aspect Aspect { get; set; }
    public Thickness Padding { get; set; }

    public event EventHandler Clicked;

    internal void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
}

public abstract class InputView : View
{
    string text;

    public string Text
    {
        get => text;
        set
        {
            if (text == value)
                return;
            var old = text;
            text = value;
            TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
        }
    }

    public string Placeholder { get; set; }
    public Color TextColor { get; set; }
    public double FontSize { get; set; } = 14;
    public FontAttributes FontAttributes { get; set; }
    public TextAlignment HorizontalTextAlignment { get; set; }
    public TextAlignment VerticalTextAlignment { get; set; }

    public event EventHandler<TextChangedEventArgs> TextChanged;
}

public class Entry : InputView
{
    public bool IsPassword { get; set; }
}

public class Picker : View
{
    int selectedIndex = -1;

    public Picker()
    {
        var items = new ObservableCollection<string>();
        items.CollectionChanged += OnItemsChanged;
        Items = items;
    }

    public IList<string> Items { get; }
    public string Title { get; set; }
    public Color TextColor { get; set; }
    public double FontSize { get; set; } = 14;
    public FontAttributes FontAttributes { get; set; }
    public TextAlignment HorizontalTextAlignment { get; set; }

    /// <summary>Kept within -1 .. Items.Count-1, as MAUI does.</summary>
    public int SelectedIndex
    {
        get => selectedIndex;
        set
        {
            value = Math.Max(-1, Math.Min(value, Items.Count - 1));
            if (selectedIndex == value)
                return;
            selectedIndex = value;
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// SelectedItem can only be read in this stub, unlike MAUI, where setting it selects the index
    /// of the matching item.
    /// </summary>
    public object SelectedItem => selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null;

    public event EventHandler SelectedIndexChanged;

    // As MAUI: a change of the items keeps SelectedIndex within the new range.
    void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => SelectedIndex = selectedIndex;
}

public class Slider : View
{
    double minimum, maximum = 1, current;

    public double Minimum
    {
        get => minimum;
        set
        {
            minimum = value;
            Value = current;
        }
    }

    public double Maximum
    {
        get => maximum;
        set
        {
            maximum = value;
            Value = current;
        }
    }

    /// <summary>Kept within Minimum .. Maximum (Maximum wins when Minimum is larger, as in MAUI).</summary>
    public double Value
    {
        get => current;
        set
        {
            var clamped = maximum < minimum ? maximum : Math.Max(minimum, Math.Min(maximum, value));
            if (current == clamped)
                return;
            var old = current;
            current = clamped;
            ValueChanged?.Invoke(this, new ValueChangedEventArgs(old, clamped));
        }
    }

    public event EventHandler<ValueChangedEventArgs> ValueChanged;
    public event EventHandler DragStarted;
    public event EventHandler DragCompleted;

    internal void SendDragStarted() => DragStarted?.Invoke(this, EventArgs.Empty);
    internal void SendDragCompleted() => DragCompleted?.Invoke(this, EventArgs.Empty);
}

public class Image : View
{
    public ImageSource Source { get; set; }
    public Aspect Aspect { get; set; }
}

public class BoxView : View
{
    public Color Color { get; set; }
}
