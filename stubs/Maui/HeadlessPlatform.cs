// Stand-in for the platform a MAUI app runs on (Windows, Android, ...), without a screen: it owns the UI
// thread (Microsoft.Maui.Dispatching.Dispatcher), opens the app's window at a size, lays the window out after
// every UI work item that changed something the layout depends on, delivers user input by raising the events
// MAUI raises for it, and takes what the host services print (alerts, browser, file picker).
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Hosting;

public sealed class HeadlessPlatform : IDisposable
{
    [ThreadStatic] static HeadlessPlatform current;

    readonly ConcurrentQueue<Exception> errors = new();
    int laidOutVersion = -1;
    int gestureId;

    public HeadlessPlatform(double width = 1400, double height = 800)
    {
        Width = width;
        Height = height;
        Dispatcher = new Dispatcher { AfterEachItem = LayoutIfChanged, UnhandledException = errors.Enqueue };
        Dispatcher.Dispatch(() => current = this);
    }

    /// <summary>The UI thread.</summary>
    public Dispatcher Dispatcher { get; }

    public double Width { get; }
    public double Height { get; }

    /// <summary>The app's window, once <see cref="Open"/> has run.</summary>
    public Window Window { get; private set; }

    /// <summary>Where the host services print, one line each: "alert: ...", "browser: ...", "file saved: ...".</summary>
    public TextWriter Output { get; set; } = Console.Out;

    /// <summary>Prints a line of a host service to the output of the platform whose UI thread calls it.</summary>
    public static void Print(string line) => (current?.Output ?? Console.Out).WriteLine(line);

    /// <summary>Starts the app: makes its IApplication and window on the UI thread, at this platform's size.</summary>
    public Window Open(MauiApp app) => Invoke(() =>
    {
        var application = app.Services.GetRequiredService<IApplication>();
        var window = (Window)application.CreateWindow(new ActivationState());
        window.Width = Width;
        window.Height = Height;
        Window = window;
        return window;
    });

    public T Invoke<T>(Func<T> function) => Dispatcher.Invoke(function);

    public void Invoke(Action action) => Dispatcher.Invoke(() =>
    {
        action();
        return true;
    });

    /// <summary>
    /// Waits until the UI thread has nothing to do and stays so for a moment (so that continuations coming
    /// back from other threads are in); false when that did not happen within the time-out (default 10 s).
    /// </summary>
    public bool WaitIdle(TimeSpan? timeout = null)
    {
        var limit = timeout ?? TimeSpan.FromSeconds(10);
        var clock = Stopwatch.StartNew();
        while (Dispatcher.WaitIdle(limit - clock.Elapsed))
        {
            var processed = Dispatcher.Processed;
            Thread.Sleep(20);
            if (Dispatcher.Processed == processed && Dispatcher.WaitIdle(TimeSpan.Zero))
                return true;
        }
        return false;
    }

    /// <summary>Takes the exceptions that UI work items threw since the last call (as an app crash would show them).</summary>
    public IReadOnlyList<Exception> TakeErrors()
    {
        var taken = new List<Exception>();
        while (errors.TryDequeue(out var e))
            taken.Add(e);
        return taken;
    }

    /// <summary>
    /// The control with this x:Name, else the first with this AutomationId; "LAYOUT/N" is the N-th child (from 0)
    /// of a layout (e.g. the cluster images the code adds to BgWorkspace); null when none.
    /// </summary>
    public VisualElement Find(string name) => Invoke(() => FindOnUi(name));

    VisualElement FindOnUi(string name)
    {
        var slash = name.LastIndexOf('/');
        if (slash > 0 && int.TryParse(name[(slash + 1)..], out var index))
            return (FindOnUi(name[..slash]) as Layout)?.Children.ElementAtOrDefault(index) as VisualElement;
        return Window?.Page?.FindByName(name) as VisualElement
            ?? Descendants(Window).OfType<VisualElement>().FirstOrDefault(e => e.AutomationId == name);
    }

    static IEnumerable<Element> Descendants(Element element)
    {
        if (element == null)
            yield break;
        foreach (var child in element.ChildElements)
        {
            yield return child;
            foreach (var below in Descendants(child))
                yield return below;
        }
    }

    public void Dispose() => Dispatcher.Dispose();

    void LayoutIfChanged()
    {
        for (var pass = 0; pass < 10 && Window != null && LayoutPass.Version != laidOutVersion; pass++)
        {
            laidOutVersion = LayoutPass.Version;
            LayoutPass.Run(Window);
        }
    }

    // ---- User input: each step is one UI work item, as the platform delivers one input message at a time.

    /// <summary>
    /// A click or tap. A Button or ImageButton raises Clicked (once per tap); any other view raises the Tapped
    /// event of its TapGestureRecognizers that want this many taps (or, when it has none, of the nearest
    /// parent that has one), at <paramref name="at"/> in the view (default: its middle). A tap at a given
    /// point first moves the pointer there, as a mouse does.
    /// </summary>
    public void Tap(VisualElement target, int taps = 1, Point? at = null)
    {
        if (at is Point point && target is not (Button or ImageButton))
            MovePointer(target, point.X, point.Y, required: false);
        Invoke(() => TapNow(target, taps, at));
    }

    void TapNow(VisualElement target, int taps, Point? at)
    {
        CheckUsable(target);
        if (target is Button or ImageButton)
        {
            for (var i = 0; i < taps; i++)
            {
                (target as Button)?.SendClicked();
                (target as ImageButton)?.SendClicked();
            }
            return;
        }
        var point = InWindow(target, at);
        var (view, recognizers) = Recognizers<TapGestureRecognizer>(target, r => r.NumberOfTapsRequired == taps);
        foreach (var recognizer in recognizers)
            recognizer.SendTapped(view, point);
    }

    /// <summary>A drag by dx, dy on a view with a PanGestureRecognizer (or inside one): Started, Running, Completed.</summary>
    public void Pan(VisualElement target, double dx, double dy)
    {
        var (view, recognizers) = Invoke(() =>
        {
            CheckUsable(target);
            return Recognizers<PanGestureRecognizer>(target, _ => true);
        });
        var id = Interlocked.Increment(ref gestureId);
        foreach (var args in new[] { new PanUpdatedEventArgs(GestureStatus.Started, id, 0, 0), new PanUpdatedEventArgs(GestureStatus.Running, id, dx, dy), new PanUpdatedEventArgs(GestureStatus.Completed, id) })
            Invoke(() => recognizers.ForEach(r => r.SendPan(view, args)));
    }

    /// <summary>The pointer moved to x, y in a view with a PointerGestureRecognizer (or inside one; else, unless
    /// <paramref name="required"/>, nothing sees it).</summary>
    public void MovePointer(VisualElement target, double x, double y, bool required = true) => Invoke(() =>
    {
        CheckUsable(target);
        var point = InWindow(target, new Point(x, y));
        var (view, recognizers) = Recognizers<PointerGestureRecognizer>(target, _ => true, required);
        recognizers.ForEach(r => r.SendMoved(view, point));
    });

    /// <summary>The user clicks into the entry (Focused), types the text (Text, TextChanged) and leaves it (Unfocused).</summary>
    public void EnterText(InputView entry, string text)
    {
        Invoke(() =>
        {
            CheckUsable(entry);
            entry.Focus();
        });
        Invoke(() => entry.Text = text);
        Invoke(entry.Unfocus);
    }

    /// <summary>Keystrokes into the entry: its Text grows by one character at a time.</summary>
    public void Type(InputView entry, string characters)
    {
        Invoke(() => CheckUsable(entry));
        foreach (var c in characters)
        {
            Invoke(() => entry.Text = (entry.Text ?? "") + c);
            WaitIdle();
        }
    }

    /// <summary>The user picks item <paramref name="index"/> of the picker.</summary>
    public void Select(Picker picker, int index) => Invoke(() =>
    {
        CheckUsable(picker);
        if (index < 0 || index >= picker.Items.Count)
            throw new ArgumentOutOfRangeException(nameof(index), $"{NameOf(picker)} has {picker.Items.Count} items, no item {index}");
        picker.SelectedIndex = index;
    });

    /// <summary>The user drags the slider's thumb to <paramref name="value"/>: DragStarted, Value, DragCompleted.</summary>
    public void Slide(Slider slider, double value)
    {
        Invoke(() =>
        {
            CheckUsable(slider);
            slider.SendDragStarted();
        });
        Invoke(() => slider.Value = value);
        Invoke(slider.SendDragCompleted);
    }

    /// <summary>A user can only reach a control that is on the window, shown and enabled (with all its parents).</summary>
    static void CheckUsable(VisualElement target)
    {
        if (target.Root is not Microsoft.Maui.Controls.Window)
            throw new InvalidOperationException($"{NameOf(target)} is not on the window");
        for (Element e = target; e != null; e = e.Parent)
        {
            if (e is VisualElement { IsVisible: false })
                throw new InvalidOperationException($"{NameOf(target)} is hidden" + (e == target ? "" : $" ({NameOf(e)} is)"));
            if (e is VisualElement { IsEnabled: false })
                throw new InvalidOperationException($"{NameOf(target)} is disabled" + (e == target ? "" : $" ({NameOf(e)} is)"));
        }
    }

    /// <summary>The recognizers of the given kind on the target, or on its nearest parent that has some.</summary>
    static (View View, List<T> Recognizers) Recognizers<T>(VisualElement target, Func<T, bool> wanted, bool required = true) where T : GestureRecognizer
    {
        for (var e = target as Element; e != null; e = e.Parent)
        {
            var found = (e as View)?.GestureRecognizers.OfType<T>().Where(wanted).ToList();
            if (found?.Count > 0)
                return ((View)e, found);
        }
        return required ? throw new InvalidOperationException($"{NameOf(target)} has no {typeof(T).Name} for that") : (null, []);
    }

    static Point InWindow(VisualElement target, Point? at)
    {
        var p = at ?? new Point(Math.Max(0, target.Width) / 2, Math.Max(0, target.Height) / 2);
        return new Point(target.X + p.X, target.Y + p.Y);
    }

    /// <summary>An element's x:Name, else its AutomationId, else its type.</summary>
    static string NameOf(Element element)
    {
        for (var e = element; e != null; e = e.Parent)
        {
            var name = e.NameScope?.FirstOrDefault(pair => pair.Value == element).Key;
            if (name != null)
                return name;
        }
        return element.AutomationId ?? element.GetType().Name;
    }

    sealed class ActivationState : IActivationState { }
}
