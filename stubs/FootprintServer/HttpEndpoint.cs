// The HTTP side, one request a connection (HTTP/1.1, "Connection: close"):
//   GET /mt4/premiumfootprint.php?symbol=..&timeframe=..&lastloaded=..&customstart=..&customend=..  the history
//   GET /auth/mt.php?...   the licence stand-in: it answers "5", as the real licence server answers an
//                          unknown login (no subscription), whatever the query says.
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace TorraVia.FootprintServer;

sealed class HttpEndpoint(Server server, Socket socket)
{
    public async Task Run()
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var head = await ReadHead(timeout.Token);
        if (head == null) return;
        var words = head.Split("\r\n")[0].Split(' ');
        var (status, body) = words.Length == 3 && words[0] == "GET" ? Answer(words[1]) : (405, "GET only\n");
        var bytes = Encoding.UTF8.GetBytes(body);
        var reason = status switch { 200 => "OK", 400 => "Bad Request", 404 => "Not Found", _ => "Method Not Allowed" };
        var header = $"HTTP/1.1 {status} {reason}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n";
        await socket.SendAsync(Encoding.ASCII.GetBytes(header).Concat(bytes).ToArray(), SocketFlags.None);
        socket.Shutdown(SocketShutdown.Both);
    }

    // the request line and headers, up to the empty line
    async Task<string?> ReadHead(CancellationToken token)
    {
        var buffer = new byte[16384];
        int count = 0;
        while (count < buffer.Length)
        {
            int n = await socket.ReceiveAsync(buffer.AsMemory(count), SocketFlags.None, token);
            if (n == 0) return null;
            count += n;
            var text = Encoding.ASCII.GetString(buffer, 0, count);
            if (text.Contains("\r\n\r\n")) return text;
        }
        return null;
    }

    (int, string) Answer(string target)
    {
        int q = target.IndexOf('?');
        var path = q < 0 ? target : target[..q];
        var query = Query(q < 0 ? "" : target[(q + 1)..]);
        if (path.Equals("/auth/mt.php", StringComparison.OrdinalIgnoreCase))
        {
            server.Write("auth: 5 (no subscription)");
            return (200, "5");
        }
        if (path.Equals("/mt4/premiumfootprint.php", StringComparison.OrdinalIgnoreCase))
            return History(query);
        return (404, "not found\n");
    }

    (int, string) History(Dictionary<string, string> query)
    {
        var symbol = query.GetValueOrDefault("symbol") ?? query.GetValueOrDefault("instrument") ?? "";
        if (symbol.Length == 0
            || !int.TryParse(query.GetValueOrDefault("timeframe"), NumberStyles.None, CultureInfo.InvariantCulture, out int tf) || tf < 1 || tf > 10080
            || !TryTime(query.GetValueOrDefault("lastloaded"), out var lastLoaded)
            || !TryTime(query.GetValueOrDefault("customstart"), out var start)
            || !TryTime(query.GetValueOrDefault("customend"), out var end))
            return (400, "need symbol, timeframe (1..10080), lastloaded, customstart, customend (yyyy.MM.dd HH:mm)\n");

        var now = server.Now;
        var body = Footprint.History(server.Find(symbol), symbol, tf, now, lastLoaded, start, end, out int bars);
        server.Write(lastLoaded == DateTime.MinValue
            ? $"history {symbol} tf={tf} {start:yyyy.MM.dd}..{end:yyyy.MM.dd}: {bars} bars"
            : $"poll {symbol} tf={tf} from {lastLoaded:yyyy.MM.dd HH:mm}: {bars} bars");
        return (200, body);
    }

    // the client writes times as yyyy.MM.dd HH:mm in its own culture, so the time separator may be '.'
    static bool TryTime(string? s, out DateTime time) =>
        DateTime.TryParseExact(s, ["yyyy.MM.dd HH:mm", "yyyy.MM.dd HH.mm"], CultureInfo.InvariantCulture, DateTimeStyles.None, out time);

    static Dictionary<string, string> Query(string query)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            if (eq > 0) result.TryAdd(pair[..eq], Uri.UnescapeDataString(pair[(eq + 1)..]));
        }
        return result;
    }
}
