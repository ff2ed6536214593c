// Stand-in for Microsoft.Maui.Dispatching and the platform's UI thread: one thread that runs queued work
// items and the dispatcher timers, with a SynchronizationContext that posts back to it, so that `await`
// in an event handler resumes on the UI thread as in MAUI (the real package is not served here).
using System.Diagnostics;
using System.Runtime.ExceptionServices;

namespace Microsoft.Maui.Dispatching;

public interface IDispatcher
{
    bool IsDispatchRequired { get; }
    bool Dispatch(Action action);
    IDispatcherTimer CreateTimer();
}

public interface IDispatcherTimer
{
    TimeSpan Interval { get; set; }
    bool IsRepeating { get; set; }
    bool IsRunning { get; }
    event EventHandler Tick;
    void Start();
    void Stop();
}

/// <summary>The UI thread: runs work items in order and ticks the started timers at their interval.</summary>
public sealed class Dispatcher : IDispatcher, IDisposable
{
    [ThreadStatic] static Dispatcher current;

    readonly object gate = new();
    readonly Queue<Action> queue = new();
    readonly List<DispatcherTimer> timers = [];
    readonly Stopwatch clock = Stopwatch.StartNew();
    readonly Thread thread;
    bool busy = true, stopping;
    long processed;

    public Dispatcher()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
        thread.Start();
    }

    /// <summary>The dispatcher of the calling thread, or null when it is not a UI thread.</summary>
    public static IDispatcher GetForCurrentThread() => current;

    /// <summary>Runs after every work item and timer tick, on the UI thread (the platform lays out there).</summary>
    internal Action AfterEachItem { get; set; }

    /// <summary>Gets what a work item or timer tick threw (an exception thrown by an async void handler, say).</summary>
    internal Action<Exception> UnhandledException { get; set; }

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    internal TimeSpan Now => clock.Elapsed;

    public bool Dispatch(Action action)
    {
        lock (gate)
        {
            if (stopping)
                return false;
            queue.Enqueue(action);
            Monitor.PulseAll(gate);
        }
        return true;
    }

    public IDispatcherTimer CreateTimer() => new DispatcherTimer(this);

    /// <summary>Runs <paramref name="function"/> on the UI thread and returns its result (or throws what it threw).</summary>
    public T Invoke<T>(Func<T> function)
    {
        if (!IsDispatchRequired)
            return function();
        T result = default;
        ExceptionDispatchInfo error = null;
        using var done = new ManualResetEventSlim();
        var queued = Dispatch(() =>
        {
            try { result = function(); }
            catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            finally { done.Set(); }
        });
        while (!queued || !done.Wait(TimeSpan.FromMilliseconds(100)))
        {
            if (!queued || !thread.IsAlive)
                throw new ObjectDisposedException(nameof(Dispatcher), "the UI thread has stopped");
        }
        error?.Throw();
        return result;
    }

    /// <summary>Waits until no work item is queued or running and no timer is due; false on time-out.</summary>
    public bool WaitIdle(TimeSpan timeout)
    {
        var deadline = Now + timeout;
        lock (gate)
        {
            while (busy || queue.Count > 0 || TimerDue())
            {
                var left = deadline - Now;
                if (left <= TimeSpan.Zero)
                    return false;
                Monitor.Wait(gate, left);
            }
            return true;
        }
    }

    /// <summary>How many work items and timer ticks have run so far.</summary>
    public long Processed => Interlocked.Read(ref processed);

    public void Dispose()
    {
        lock (gate)
        {
            stopping = true;
            Monitor.PulseAll(gate);
        }
        if (!IsDispatchRequired)
            return;
        thread.Join(TimeSpan.FromSeconds(5));
    }

    /// <summary>Starts a timer (due at Now + its interval) or stops it.</summary>
    internal void Schedule(DispatcherTimer timer, bool running)
    {
        lock (gate)
        {
            timers.Remove(timer);
            if (running)
            {
                timer.Due = Now + timer.Interval;
                timers.Add(timer);
            }
            Monitor.PulseAll(gate);
        }
    }

    // Call these two under the lock.
    bool TimerDue() => timers.Any(t => t.Due <= Now);

    // Time until the next started timer is due, or Infinite when none is started.
    TimeSpan NextTick() =>
        timers.Count == 0 ? Timeout.InfiniteTimeSpan : TimeSpan.FromTicks(Math.Max(0, timers.Min(t => t.Due - Now).Ticks));

    void Loop()
    {
        current = this;
        SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
        while (true)
        {
            Action work = null;
            lock (gate)
            {
                while (!stopping && queue.Count == 0)
                {
                    if (TimerDue())
                        break;
                    busy = false;
                    Monitor.PulseAll(gate);
                    Monitor.Wait(gate, NextTick());
                }
                if (stopping)
                    return;
                busy = true;
                if (queue.Count > 0)
                    work = queue.Dequeue();
            }
            Run(work ?? TickDueTimers);
            Run(AfterEachItem);
            Interlocked.Increment(ref processed);
        }
    }

    void TickDueTimers()
    {
        List<DispatcherTimer> due;
        lock (gate)
            due = timers.Where(t => t.Due <= Now).ToList();
        foreach (var timer in due)
            timer.Fire();
    }

    void Run(Action action)
    {
        if (action == null)
            return;
        try
        {
            action();
        }
        catch (Exception e)
        {
            if (UnhandledException == null)
                throw;
            UnhandledException(e);
        }
    }
}

/// <summary>A timer whose Tick runs on its dispatcher's UI thread.</summary>
sealed class DispatcherTimer(Dispatcher dispatcher) : IDispatcherTimer
{
    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning { get; private set; }
    public event EventHandler Tick;

    /// <summary>When the next tick is due, on the dispatcher's clock.</summary>
    internal TimeSpan Due { get; set; }

    public void Start()
    {
        IsRunning = true;
        dispatcher.Schedule(this, true);
    }

    public void Stop()
    {
        IsRunning = false;
        dispatcher.Schedule(this, false);
    }

    internal void Fire()
    {
        if (!IsRunning)
            return;
        if (IsRepeating)
            Start();
        else
            Stop();
        Tick?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>Posts continuations back to the UI thread.</summary>
sealed class UiSynchronizationContext(Dispatcher dispatcher) : SynchronizationContext
{
    public override void Post(SendOrPostCallback callback, object state) => dispatcher.Dispatch(() => callback(state));

    public override void Send(SendOrPostCallback callback, object state) => dispatcher.Invoke(() =>
    {
        callback(state);
        return true;
    });

    public override SynchronizationContext CreateCopy() => this;
}
