// The replacement for the client's servers, on 127.0.0.1: the hub (which names the stream's address),
// the history and licence endpoints over HTTP (HttpEndpoint.cs) and the tick stream (TickStream.cs),
// all answering from one tick file (TickFile.cs).
//
// Clock: the server's "now" is a time of the tick file. Trades up to it are history; later ones are
// streamed when the clock reaches them. By default "now" is the machine's current time; given a time,
// the server starts at that file time and runs on from there. The client builds its request windows and
// its calendar from its own clock, so the file's dates are moved back by DayShift whole days, which puts
// the file's "now" on the day the client takes as today: the machine's today, or on a Saturday or a Sunday
// the Friday before, as a market's data stands on a weekend. Every time on the wire (bars, stream, request
// windows) is a file time minus DayShift days, with the file's time of day. Without a given time DayShift is 0.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TorraVia.FootprintServer;

public sealed class Server : IDisposable
{
    public int HubPort { get; private set; }
    public int HttpPort { get; private set; }
    public int StreamPort { get; private set; }

    // days the file's dates are moved back by on the wire
    public int DayShift { get; private set; }

    // the server's clock, in wire time
    public DateTime Now => startTime + running.Elapsed;

    // where a line is written for each request, or nowhere
    public TextWriter? Log { get; set; }

    // the history URL and the licence URL the client's settings should hold
    public string FootprintUrl => $"http://127.0.0.1:{HttpPort}/mt4/premiumfootprint.php?";
    public string AuthUrl => $"http://127.0.0.1:{HttpPort}/auth/mt.php?";

    Dictionary<string, Instrument> instruments = [];
    readonly Stopwatch running = new();
    DateTime startTime;
    readonly List<TcpListener> listeners = [];
    readonly ConcurrentDictionary<Socket, byte> open = new();
    readonly CancellationTokenSource stop = new();

    Server() { }

    // Starts the three services. A port of 0 picks a free one; now is a time of the tick file.
    public static Server Start(string tickFile, int hubPort = 0, int httpPort = 0, int streamPort = 0, DateTime? now = null)
    {
        var server = new Server();
        try
        {
            server.Init(tickFile, hubPort, httpPort, streamPort, now);
            return server;
        }
        catch
        {
            server.Dispose();
            throw;
        }
    }

    void Init(string tickFile, int hubPort, int httpPort, int streamPort, DateTime? now)
    {
        var machineNow = DateTime.Now;
        running.Start();
        var today = machineNow.Date.AddDays(machineNow.DayOfWeek == DayOfWeek.Sunday ? -2 : machineNow.DayOfWeek == DayOfWeek.Saturday ? -1 : 0);
        DayShift = now.HasValue ? (now.Value.Date - today).Days : 0;
        startTime = now.HasValue ? now.Value.AddDays(-DayShift) : machineNow;
        instruments = TickFile.Load(tickFile, DayShift);

        var stream = Listen(IPAddress.Loopback, streamPort);
        StreamPort = ((IPEndPoint)stream.LocalEndpoint).Port;
        Serve(stream, s => new TickStream(this, s, stop.Token).Run());

        var http = Listen(IPAddress.Loopback, httpPort);
        HttpPort = ((IPEndPoint)http.LocalEndpoint).Port;
        Serve(http, s => new HttpEndpoint(this, s).Run());

        var hub = Listen(IPAddress.Loopback, hubPort);
        HubPort = ((IPEndPoint)hub.LocalEndpoint).Port;
        Serve(hub, AnswerHub);
        // where the name the client resolves gives the IPv6 loopback first, the hub answers there too
        try { Serve(Listen(IPAddress.IPv6Loopback, HubPort), AnswerHub); } catch (SocketException) { }
    }

    // the instrument and its trades (wire times); one the file and the tick size table lack has none
    public Instrument Find(string symbol) =>
        instruments.TryGetValue(symbol, out var ins) ? ins : new Instrument(symbol, TickFile.DefaultTickSize);

    internal void Write(string line)
    {
        var log = Log;
        if (log == null) return;
        lock (log) log.WriteLine(Now.ToString("HH:mm:ss") + " " + line);
    }

    TcpListener Listen(IPAddress address, int port)
    {
        var listener = new TcpListener(address, port);
        if (address.AddressFamily == AddressFamily.InterNetworkV6) listener.Server.DualMode = false;
        listener.Start();
        lock (listeners) listeners.Add(listener);
        return listener;
    }

    // accepts connections and runs handle on each, until the server stops
    void Serve(TcpListener listener, Func<Socket, Task> handle)
    {
        _ = Task.Run(async () =>
        {
            while (!stop.IsCancellationRequested)
            {
                Socket socket;
                try { socket = await listener.AcceptSocketAsync(stop.Token); }
                catch { return; }
                open[socket] = 0;
                _ = Task.Run(async () =>
                {
                    try { await handle(socket); }
                    catch { }
                    finally
                    {
                        open.TryRemove(socket, out _);
                        socket.Dispose();
                    }
                });
            }
        });
    }

    // The hub: "ORDERFLOW_WIN##:##\n" in, "127.0.0.1:<stream port>\n" out, in one send, then close.
    async Task AnswerHub(Socket socket)
    {
        var buffer = new byte[1024];
        int count = 0;
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(stop.Token);
        timeout.CancelAfter(TimeSpan.FromSeconds(10));
        while (count < buffer.Length && Array.IndexOf(buffer, (byte)'\n', 0, count) < 0)
        {
            int n = await socket.ReceiveAsync(buffer.AsMemory(count), SocketFlags.None, timeout.Token);
            if (n == 0) break;
            count += n;
        }
        var request = Encoding.ASCII.GetString(buffer, 0, count).Trim();
        if (request != "ORDERFLOW_WIN##:##")
        {
            Write("hub: unknown request " + request);
            return;
        }
        await socket.SendAsync(Encoding.ASCII.GetBytes($"127.0.0.1:{StreamPort}\n"), SocketFlags.None);
        Write($"hub: stream at 127.0.0.1:{StreamPort}");
        socket.Shutdown(SocketShutdown.Both);
    }

    public void Dispose()
    {
        stop.Cancel();
        lock (listeners)
            foreach (var l in listeners) l.Stop();
        foreach (var s in open.Keys)
            try { s.Close(); } catch { }
    }
}
