// Stand-in for the MAUI platform head: starts the app as MAUI does (MauiProgram.CreateMauiApp, then the
// application's window), on a HeadlessPlatform of a given size, and runs the user's input commands, one a
// line; "..." keeps spaces in one argument. NAME is an x:Name, else the first AutomationId that matches;
// LAYOUT/N is the N-th child (from 0) of a layout, e.g. BgWorkspace/0, a cluster image the code added.
//   tap NAME [TAPS] [X Y]  click a Button/ImageButton, or tap a view (TAPS 2 = double tap) at X Y in it,
//                          moving the pointer there first as a mouse does
//   text NAME VALUE        type VALUE into an Entry (focus, Text, unfocus)
//   select NAME INDEX      choose a Picker item
//   slide NAME VALUE       drag a Slider to VALUE
//   pan NAME DX DY         drag on a view by DX, DY
//   move NAME X Y          move the pointer over a view, to X Y in it
//   key CHARS              type each character into the Entry KeyboardCommand, one at a time
//   pick FILE              the next file-picker request answers with FILE
//   wait MS                let the UI run MS milliseconds (timers tick)
//   show NAME              print the control's state on one line
//   save NAME FILE         write an Image's current picture as PNG
//   quit
// Tests use it in-process; Program runs it over standard input.
using System.Globalization;
using System.Reflection;
using System.Text;
using LukeMauiFilePicker;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using SkiaSharp;

namespace TorraVia.Host;

public sealed class AppHost : IDisposable
{
    readonly Transcript output;

    /// <summary>Starts the app in a window of the given size; <paramref name="echo"/> also gets every printed line at once.</summary>
    public AppHost(int width = 1400, int height = 800, TextWriter echo = null)
    {
        output = new Transcript(echo);
        Platform = new HeadlessPlatform(width, height) { Output = output };
        try
        {
            Window = Platform.Open(MauiProgram.CreateMauiApp());
        }
        catch
        {
            Platform.Dispose();
            throw;
        }
        Platform.WaitIdle();
        ReportErrors();
    }

    public HeadlessPlatform Platform { get; }
    public Window Window { get; }
    public Page Page => Window.Page;

    /// <summary>True once a quit command ran.</summary>
    public bool Ended { get; private set; }

    /// <summary>Runs a function on the UI thread and gives its result.</summary>
    public T OnUi<T>(Func<T> function) => Platform.Invoke(function);

    public void OnUi(Action action) => Platform.Invoke(action);

    /// <summary>
    /// Runs one command and returns what was printed since the last command: the app's prints (alerts,
    /// browser, files), the command's answer, and "error: ..." lines for a failed command or for what the
    /// UI thread threw. Before the command the UI thread is let run until it is idle, and after it too.
    /// </summary>
    public string Run(string commandLine)
    {
        Platform.WaitIdle();
        var args = Split(commandLine);
        if (args.Count > 0 && !args[0].StartsWith('#'))
        {
            try
            {
                Execute(args);
            }
            catch (Exception e)
            {
                output.WriteLine("error: " + Describe(e));
            }
            Platform.WaitIdle();
        }
        ReportErrors();
        return output.Take();
    }

    public void Dispose() => Platform.Dispose();

    void Execute(List<string> args)
    {
        switch (args[0])
        {
            case "tap" when args.Count is >= 2 and <= 5:
                var taps = args.Count is 3 or 5 ? Integer(args[2]) : 1;
                Point? at = args.Count >= 4 ? new Point(Number(args[^2]), Number(args[^1])) : null;
                Platform.Tap(Find(args[1]), taps, at);
                break;
            case "text" when args.Count == 3:
                Platform.EnterText(Find<InputView>(args[1]), args[2]);
                break;
            case "select" when args.Count == 3:
                Platform.Select(Find<Picker>(args[1]), Integer(args[2]));
                break;
            case "slide" when args.Count == 3:
                Platform.Slide(Find<Slider>(args[1]), Number(args[2]));
                break;
            case "pan" when args.Count == 4:
                Platform.Pan(Find(args[1]), Number(args[2]), Number(args[3]));
                break;
            case "move" when args.Count == 4:
                Platform.MovePointer(Find(args[1]), Number(args[2]), Number(args[3]));
                break;
            case "key" when args.Count == 2:
                Platform.Type(Find<InputView>("KeyboardCommand"), args[1]);
                break;
            case "pick" when args.Count == 2:
                FilePickerService.NextPick = args[1];
                break;
            case "wait" when args.Count == 2:
                Thread.Sleep(Integer(args[1]));
                break;
            case "show" when args.Count == 2:
                output.WriteLine(OnUi(() => Show(args[1], Find(args[1]))));
                return;
            case "save" when args.Count == 3:
                Save(args[1], args[2]);
                output.WriteLine("saved " + args[2]);
                return;
            case "quit" when args.Count == 1:
                Ended = true;
                return;
            default:
                throw new ArgumentException($"unknown command or wrong arguments: {string.Join(' ', args)}");
        }
        output.WriteLine("ok");
    }

    VisualElement Find(string name) => Platform.Find(name) ?? throw new ArgumentException($"no control {name}");

    T Find<T>(string name) where T : VisualElement
    {
        var found = Find(name);
        return found as T ?? throw new ArgumentException($"{name} is a {found.GetType().Name}, not a {typeof(T).Name}");
    }

    /// <summary>One line: type, visible, enabled, bounds, margin, then what applies to the control.</summary>
    static string Show(string name, VisualElement e)
    {
        var line = new StringBuilder($"{name}: {e.GetType().Name} visible={Flag(e.IsVisible)} enabled={Flag(e.IsEnabled)}");
        line.Append($" x={F(e.X)} y={F(e.Y)} width={F(e.Width)} height={F(e.Height)}");
        var m = (e as View)?.Margin ?? default;
        line.Append($" margin={F(m.Left)},{F(m.Top)},{F(m.Right)},{F(m.Bottom)}");
        switch (e)
        {
            case Label or Button or InputView:
                line.Append(" text=" + Quote(e switch { Label l => l.Text, Button b => b.Text, _ => ((InputView)e).Text }));
                break;
            case Picker picker:
                line.Append($" selected={picker.SelectedIndex} item={Quote(picker.SelectedItem as string)} items={picker.Items.Count}");
                break;
            case Slider slider:
                line.Append($" value={F(slider.Value)} min={F(slider.Minimum)} max={F(slider.Maximum)}");
                break;
            case Image or ImageButton:
                line.Append(" source=" + SourceKind(e is Image image ? image.Source : ((ImageButton)e).Source));
                break;
            case Layout layout:
                line.Append($" children={layout.Children.Count}");
                break;
            case ContentPage or ScrollView or Border or ContentView:
                var content = e switch { ContentPage p => p.Content, ScrollView s => s.Content, Border b => b.Content, _ => ((ContentView)e).Content };
                line.Append($" children={(content == null ? 0 : 1)}");
                break;
        }
        var background = (e.Background as SolidColorBrush)?.Color ?? e.BackgroundColor;
        if (background != null)
            line.Append(" background=" + background.ToArgbHex(includeAlpha: true));
        return line.ToString();
    }


    static string SourceKind(ImageSource source) => source switch
    {
        null => "none",
        StreamImageSource => "stream",
        FileImageSource file => "file:" + file.File,
        _ => source.GetType().Name,
    };

    /// <summary>Writes the picture an Image (or ImageButton) shows now into a PNG file.</summary>
    void Save(string name, string file)
    {
        var source = OnUi(() => Find(name) switch
        {
            Image image => image.Source,
            ImageButton button => button.Source,
            var other => throw new ArgumentException($"{name} is a {other.GetType().Name}, not an Image"),
        });
        var bytes = source switch
        {
            StreamImageSource stream => ReadAll(OnUi(() => stream.Stream(CancellationToken.None)).GetAwaiter().GetResult()),
            FileImageSource picture when File.Exists(picture.File) => File.ReadAllBytes(picture.File),
            FileImageSource picture => throw new ArgumentException($"{name} shows the file {picture.File}, which is not here"),
            _ => throw new ArgumentException($"{name} shows no picture"),
        };
        if (!bytes.AsSpan().StartsWith(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }))
        {
            using var bitmap = SKBitmap.Decode(bytes) ?? throw new ArgumentException($"{name} shows no readable picture");
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            bytes = data.ToArray();
        }
        File.WriteAllBytes(file, bytes);
    }

    // Reads a picture stream from its start, and leaves it where it was (the app may hand out the same stream again).
    static byte[] ReadAll(Stream stream)
    {
        var position = stream.CanSeek ? stream.Position : 0;
        if (stream.CanSeek)
            stream.Position = 0;
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        if (stream.CanSeek)
            stream.Position = position;
        return copy.ToArray();
    }

    void ReportErrors()
    {
        foreach (var e in Platform.TakeErrors())
            output.WriteLine("error: " + Describe(e));
    }

    /// <summary>The message; for an unexpected exception also its type and the app's line it came through.</summary>
    static string Describe(Exception e)
    {
        while (e is TargetInvocationException or AggregateException && e.InnerException != null)
            e = e.InnerException;
        if (e is ArgumentException or InvalidOperationException or FormatException)
            return e.Message;
        var frames = new System.Diagnostics.StackTrace(e, true).GetFrames();
        var frame = frames.FirstOrDefault(f => f.GetMethod()?.DeclaringType?.Namespace is { } ns && !ns.StartsWith("System") && !ns.StartsWith("Microsoft"))
            ?? frames.FirstOrDefault();
        var where = frame?.GetMethod() is { } method ? $" (at {method.DeclaringType?.Name}.{method.Name}"
            + (frame.GetFileName() is { } path ? $" in {Path.GetFileName(path)}:{frame.GetFileLineNumber()})" : ")") : "";
        return $"{e.GetType().Name}: {e.Message}{where}";
    }

    /// <summary>Splits a command line at spaces; "..." keeps spaces in one argument.</summary>
    static List<string> Split(string line)
    {
        var args = new List<string>();
        var current = new StringBuilder();
        bool quoted = false, any = false;
        foreach (var c in line ?? "")
        {
            if (c == '"')
            {
                quoted = !quoted;
                any = true;
            }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                if (any)
                    args.Add(current.ToString());
                current.Clear();
                any = false;
            }
            else
            {
                current.Append(c);
                any = true;
            }
        }
        if (any)
            args.Add(current.ToString());
        return args;
    }

    static int Integer(string text) => int.Parse(text, CultureInfo.InvariantCulture);
    static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);
    static string F(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    static string Flag(bool value) => value ? "true" : "false";

    static string Quote(string text) =>
        text == null ? "null" : "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";

    /// <summary>Collects printed lines until taken; also hands each on at once to an echo writer.</summary>
    sealed class Transcript(TextWriter echo) : TextWriter
    {
        readonly StringBuilder text = new();

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value) => Write(value.ToString());

        public override void Write(char[] buffer, int index, int count) => Write(new string(buffer, index, count));

        public override void Write(string value)
        {
            lock (text)
            {
                text.Append(value);
                echo?.Write(value);
                echo?.Flush();
            }
        }

        public string Take()
        {
            lock (text)
            {
                var taken = text.ToString();
                text.Clear();
                return taken;
            }
        }
    }
}
