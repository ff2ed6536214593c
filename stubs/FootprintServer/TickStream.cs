// One connection of the tick stream. The client subscribes with "TICKER:<symbol>:1:<client id>\n"
// (again about once a minute; a new line replaces the subscription). The server answers with the
// cumulative snapshot of the latest traded minute at once, then, as the clock reaches each later trade,
// the snapshot of that trade's minute:
//   <client id>:<symbol>:yyyyMMddHHmm00;<first price of the minute>;<last price>|<price>;<ask>;<bid>|...
// It writes a bare "\n" on connect and after each quiet second: the client only sends (and re-subscribes)
// after its blocking receive returns, so a silent server would stall it.
using System.Net.Sockets;
using System.Text;

namespace TorraVia.FootprintServer;

sealed class TickStream(Server server, Socket socket, CancellationToken stop)
{
    sealed record Subscription(string Symbol, string Client);

    volatile Subscription? subscription;
    volatile bool closed;

    public async Task Run()
    {
        socket.NoDelay = true;
        _ = Task.Run(ReadSubscriptions);
        await Send("\n");

        Subscription? served = null;
        DateTime sentUpTo = DateTime.MinValue, lastSend = DateTime.UtcNow;
        while (!closed && !stop.IsCancellationRequested)
        {
            await Task.Delay(100, stop).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            var sub = subscription;
            var now = server.Now;
            if (sub != null)
            {
                var ins = server.Find(sub.Symbol);
                // a new subscription starts at the latest trade; then each trade come due since the last look
                int first = sub == served
                    ? ins.FirstAtOrAfter(sentUpTo.AddTicks(1))
                    : Math.Max(ins.FirstAtOrAfter(now.AddTicks(1)) - 1, 0);
                // one snapshot for each minute of those trades
                DateTime minuteSent = DateTime.MinValue;
                for (int i = first; i < ins.Ticks.Count && ins.Ticks[i].Time <= now; i++)
                {
                    var minute = Footprint.MinuteOf(ins.Ticks[i].Time);
                    if (minute == minuteSent) continue;
                    minuteSent = minute;
                    await Send(Footprint.StreamLine(ins, sub.Client, sub.Symbol, Footprint.Minute(ins, minute, now)!));
                    lastSend = DateTime.UtcNow;
                }
                served = sub;
                sentUpTo = now;
            }
            if (DateTime.UtcNow - lastSend >= TimeSpan.FromSeconds(1))
            {
                await Send("\n");
                lastSend = DateTime.UtcNow;
            }
        }
    }

    async Task Send(string line)
    {
        try { await socket.SendAsync(Encoding.ASCII.GetBytes(line), SocketFlags.None); }
        catch { closed = true; }
    }

    // reads the client's lines; TICKER lines set the subscription
    async Task ReadSubscriptions()
    {
        var buffer = new byte[4096];
        var pending = new StringBuilder();
        try
        {
            while (true)
            {
                int n = await socket.ReceiveAsync(buffer, SocketFlags.None, stop);
                if (n == 0) break;
                pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
                var text = pending.ToString();
                int end = text.LastIndexOf('\n');
                if (end < 0) continue;
                pending.Clear().Append(text[(end + 1)..]);
                foreach (var line in text[..end].Split('\n'))
                {
                    var f = line.Trim().Split(':');
                    if (f.Length == 4 && f[0] == "TICKER" && f[1].Length > 0 && f[3].Length > 0)
                    {
                        var sub = new Subscription(f[1], f[3]);
                        if (sub != subscription)
                        {
                            subscription = sub;
                            server.Write($"stream: {sub.Client} subscribed to {sub.Symbol}");
                        }
                    }
                }
            }
        }
        catch { }
        closed = true;
    }
}
