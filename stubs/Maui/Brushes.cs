// Stand-in for Microsoft.Maui.Controls: brushes and image sources (the real package is not served here).
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Brushes and image sources as plain classes; a Color converts implicitly to a SolidColorBrush
/// that holds it.
/// </summary>
public abstract class Brush
{
    public static implicit operator Brush(Color color) => new SolidColorBrush(color);
}

public class SolidColorBrush : Brush
{
    public SolidColorBrush() { }

    public SolidColorBrush(Color color) => Color = color;

    public Color Color { get; set; }
}

public abstract class ImageSource
{
    public static ImageSource FromStream(Func<Stream> stream) =>
        new StreamImageSource { Stream = _ => Task.FromResult(stream()) };

    public static ImageSource FromFile(string file) => new FileImageSource { File = file };
}

public class StreamImageSource : ImageSource
{
    public Func<CancellationToken, Task<Stream>> Stream { get; set; }
}

public class FileImageSource : ImageSource
{
    public string File { get; set; }
}
