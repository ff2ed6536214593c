// Stand-in for Microsoft.Maui.Controls.Shapes: the shape views (the real package is not served here).
namespace Microsoft.Maui.Controls.Shapes;

public abstract class Shape : View
{
    public Brush Fill { get; set; }
    public Brush Stroke { get; set; }
    public double StrokeThickness { get; set; } = 1;
}

public class Rectangle : Shape { }

public class Ellipse : Shape { }

public class Path : Shape { }
