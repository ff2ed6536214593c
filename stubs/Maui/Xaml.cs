// Stand-in for Microsoft.Maui.Controls.Xaml, the runtime part of XAML (the real package is not served here):
// LoadFromXaml reads the page's .xaml (an embedded resource of the page's assembly) and builds its controls
// by reflection. Element names are classes of Microsoft.Maui.Controls or .Shapes; attributes set properties
// (converted from text) or wire events to methods of the page; x:Name registers the control for FindByName.
// Anything it does not know fails loudly, with its name and line.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml;

public static class Extensions
{
    /// <summary>Builds the controls of <paramref name="view"/> from the XAML of <paramref name="callingType"/>.</summary>
    public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
    {
        var assembly = callingType.Assembly;
        // Maui finds a page's XAML through the XamlResourceIdAttribute entries that the build adds
        // to the assembly. This stub picks the resource by name alone: the first one that is the
        // calling type's name plus .xaml, or that ends with it after a dot.
        var resource = assembly.GetManifestResourceNames()
            .FirstOrDefault(n => n == callingType.Name + ".xaml" || n.EndsWith("." + callingType.Name + ".xaml", StringComparison.Ordinal))
            ?? throw new XamlParseException($"{assembly.GetName().Name} has no embedded resource {callingType.Name}.xaml");
        using var stream = assembly.GetManifestResourceStream(resource);
        var document = XDocument.Load(stream, LoadOptions.SetLineInfo);
        new XamlLoader((Element)(object)view, resource).Load(document.Root);
        return view;
    }
}

public class XamlParseException(string message) : Exception(message);

sealed class XamlLoader(Element root, string file)
{
    const string MauiNamespace = "http://schemas.microsoft.com/dotnet/2021/maui";
    const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

    // Purely visual attributes that are accepted and ignored (they change nothing the app reads).
    static readonly HashSet<string> ignored =
    [
        "FontFamily", "LineBreakMode", "Keyboard", "MaxLength", "CornerRadius", "ZIndex", "StrokeShape",
        "CharacterSpacing", "MaxLines", "TextTransform", "TextDecorations", "PlaceholderColor", "TitleColor",
        "ThumbColor", "MinimumTrackColor", "MaximumTrackColor", "BorderColor", "BorderWidth",
        "HorizontalScrollBarVisibility", "VerticalScrollBarVisibility", "ClearButtonVisibility", "Shadow",
    ];

    // Set first, so that a Value is kept within them whatever the attribute order.
    static readonly string[] first = ["Maximum", "Minimum"];

    readonly Dictionary<string, object> names = [];

    public void Load(XElement element)
    {
        root.NameScope = names;
        Fill(root, element);
    }

    object Create(XElement element)
    {
        if (element.Name == XName.Get("String", XamlNamespace))
            return element.Value;
        var type = ResolveType(element.Name, element);
        if (type.IsAbstract)
            throw Error(element, $"<{element.Name.LocalName}> is abstract");
        var created = Activator.CreateInstance(type);
        Fill(created, element);
        return created;
    }

    Type ResolveType(XName name, XObject at)
    {
        // Maui also maps clr-namespace and other xmlns declarations to types of any assembly. Here
        // only elements in the Maui namespace resolve, to public classes of
        // Microsoft.Maui.Controls or its Shapes namespace.
        if (name.NamespaceName == MauiNamespace)
        {
            var assembly = typeof(Element).Assembly;
            var type = assembly.GetType("Microsoft.Maui.Controls." + name.LocalName)
                ?? assembly.GetType("Microsoft.Maui.Controls.Shapes." + name.LocalName);
            if (type is { IsPublic: true })
                return type;
        }
        throw Error(at, $"unknown element <{name.LocalName}>");
    }

    void Fill(object target, XElement element)
    {
        var type = target.GetType();
        var events = new List<XAttribute>();
        var attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration)
            .OrderBy(a => Array.IndexOf(first, a.Name.LocalName) is var i and >= 0 ? i : first.Length);
        // Maui sets every attribute it can resolve, including any attached bindable property. Here
        // the names in the ignored set are skipped with no effect, and only the four Grid attached
        // properties are accepted. Apart from x:Name and the root's x:Class, an attribute in
        // another namespace is refused.
        foreach (var attribute in attributes)
        {
            var name = attribute.Name.LocalName;
            if (attribute.Name.NamespaceName == XamlNamespace && name == "Name")
                Register(attribute, target);
            else if (attribute.Name.NamespaceName == XamlNamespace && name == "Class" && target == root)
                continue;
            else if (attribute.Name.NamespaceName != "")
                throw Error(attribute, $"unknown attribute {attribute.Name.LocalName} on <{element.Name.LocalName}>");
            else if (name.Contains('.'))
                SetAttached(target, attribute);
            else if (ignored.Contains(name))
                continue;
            else if (type.GetEvent(name) != null)
                events.Add(attribute);
            else if (type.GetProperty(name) is { CanWrite: true, SetMethod.IsPublic: true } property)
                property.SetValue(target, Convert(attribute.Value, property.PropertyType, attribute));
            else
                throw Error(attribute, $"unknown attribute {name} on <{element.Name.LocalName}>");
        }

        // Events are wired once the element's properties are set, so that setting them raises no handler.
        foreach (var attribute in events)
            WireEvent(target, attribute);

        foreach (var child in element.Elements())
        {
            if (child.Name.LocalName.Contains('.'))
                SetPropertyElement(target, child);
            else
                AddContent(target, Create(child), child);
        }

        var text = string.Concat(element.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
        if (text.Length > 0)
        {
            // In Maui, text inside an element goes to the property named by the type's
            // ContentProperty attribute. In this stub only a Label takes text, as its Text.
            if (target is not Label label)
                throw Error(element, $"<{element.Name.LocalName}> cannot hold text");
            label.Text = text;
        }
    }

    void Register(XAttribute attribute, object target)
    {
        if (!names.TryAdd(attribute.Value, target))
            throw Error(attribute, $"x:Name {attribute.Value} is used twice");
    }

    // Grid.Row, Grid.Column, Grid.RowSpan, Grid.ColumnSpan.
    void SetAttached(object target, XAttribute attribute)
    {
        var parts = attribute.Name.LocalName.Split('.');
        var setter = parts[0] == "Grid" && parts[1] is "Row" or "Column" or "RowSpan" or "ColumnSpan"
            ? typeof(Grid).GetMethod("Set" + parts[1], [typeof(BindableObject), typeof(int)])
            : null;
        if (setter == null || target is not BindableObject bindable)
            throw Error(attribute, $"unknown attached property {attribute.Name.LocalName}");
        setter.Invoke(null, [bindable, Convert(attribute.Value, typeof(int), attribute)]);
    }

    void WireEvent(object target, XAttribute attribute)
    {
        var @event = target.GetType().GetEvent(attribute.Name.LocalName);
        for (var type = root.GetType(); type != null; type = type.BaseType)
        {
            var methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == attribute.Value);
            foreach (var method in methods)
            {
                var handler = Delegate.CreateDelegate(@event.EventHandlerType, root, method, throwOnBindFailure: false);
                if (handler != null)
                {
                    @event.AddEventHandler(target, handler);
                    return;
                }
            }
        }
        throw Error(attribute, $"{root.GetType().Name} has no method {attribute.Value} that fits the event {@event.Name}");
    }

    // <Type.Property> holding the items of a list property (GestureRecognizers, Items, RowDefinitions, ...)
    // or the one value of a property.
    void SetPropertyElement(object target, XElement element)
    {
        var parts = element.Name.LocalName.Split('.');
        var property = target.GetType().GetProperty(parts[1]);
        var owner = ResolveType(XName.Get(parts[0], element.Name.NamespaceName), element);
        if (property == null || !owner.IsInstanceOfType(target))
            throw Error(element, $"unknown property element <{element.Name.LocalName}>");

        var children = element.Elements().ToList();
        if (property.GetValue(target) is IList list && property.PropertyType != typeof(string))
        {
            foreach (var child in children)
                list.Add(Create(child));
        }
        else if (children.Count == 1 && property.CanWrite)
        {
            property.SetValue(target, Create(children[0]));
        }
        else if (children.Count == 0 && property.CanWrite)
        {
            property.SetValue(target, Convert(element.Value.Trim(), property.PropertyType, element));
        }
        else
        {
            throw Error(element, $"<{element.Name.LocalName}> cannot hold that");
        }
    }

    // A child element: a layout's child, or the one Content of a page, ScrollView, Border or ContentView.
    void AddContent(object target, object child, XElement element)
    {
        if (target is Layout layout && child is IView view)
        {
            layout.Children.Add(view);
            return;
        }
        var content = target.GetType().GetProperty("Content");
        if (content != null && content.GetValue(target) == null && content.PropertyType.IsInstanceOfType(child))
        {
            content.SetValue(target, child);
            return;
        }
        throw Error(element, $"<{element.Name.LocalName}> cannot go in <{((XElement)element.Parent).Name.LocalName}> here");
    }

    object Convert(string text, Type type, XObject at)
    {
        try
        {
            // Maui evaluates markup extensions such as {Binding} and {StaticResource}. Here any
            // value that begins with a brace is refused.
            if (text.StartsWith('{'))
                throw new FormatException("markup extensions are not supported");
            // Maui converts text through each property type's TypeConverter. Here only the types
            // tested below convert, and any other type ends in the error after the try block.
            if (type == typeof(string))
                return text;
            if (type == typeof(double))
                return double.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(int))
                return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(bool))
                return bool.Parse(text);
            if (type.IsEnum)
                return Enum.Parse(type, text, ignoreCase: true);
            if (type == typeof(Thickness))
                return ParseThickness(text);
            if (type == typeof(Color))
                return ParseColor(text);
            if (type == typeof(Brush))
                return new SolidColorBrush(ParseColor(text));
            if (type == typeof(LayoutOptions))
                return ParseLayoutOptions(text);
            if (type == typeof(ImageSource))
                return ImageSource.FromFile(text);
            if (type == typeof(GridLength))
                return GridLength.Parse(text);
            if (type == typeof(RowDefinitionCollection))
                return new RowDefinitionCollection(text.Split(',').Select(t => new RowDefinition(GridLength.Parse(t))).ToArray());
            if (type == typeof(ColumnDefinitionCollection))
                return new ColumnDefinitionCollection(text.Split(',').Select(t => new ColumnDefinition(GridLength.Parse(t))).ToArray());
        }
        catch (Exception e) when (e is FormatException or ArgumentException or OverflowException)
        {
            throw Error(at, $"\"{text}\" is no {type.Name}: {e.Message}");
        }
        throw Error(at, $"cannot set a {type.Name} from text");
    }

    /// <summary>"u", "h,v" or "l,t,r,b".</summary>
    static Thickness ParseThickness(string text)
    {
        var v = text.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
        return v.Length switch
        {
            1 => new Thickness(v[0]),
            2 => new Thickness(v[0], v[1]),
            4 => new Thickness(v[0], v[1], v[2], v[3]),
            _ => throw new FormatException("a thickness has 1, 2 or 4 numbers"),
        };
    }

    /// <summary>"#RGB", "#RRGGBB", "#AARRGGBB" or a colour name.</summary>
    static Color ParseColor(string text) =>
        Color.TryParse(text, out var color) ? color : throw new FormatException("unknown colour");

    /// <summary>Start, Center, End or Fill (the *AndExpand names mean the same).</summary>
    static LayoutOptions ParseLayoutOptions(string text) => text.Replace("AndExpand", "") switch
    {
        "Start" => LayoutOptions.Start,
        "Center" => LayoutOptions.Center,
        "End" => LayoutOptions.End,
        "Fill" => LayoutOptions.Fill,
        _ => throw new FormatException("not Start, Center, End or Fill"),
    };

    XamlParseException Error(XObject at, string message)
    {
        var line = at is IXmlLineInfo info && info.HasLineInfo() ? $"({info.LineNumber},{info.LinePosition})" : "";
        return new XamlParseException($"{file}{line}: {message}");
    }
}
