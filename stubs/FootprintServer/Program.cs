// The command line of the footprint server replacement (Server.cs says what it answers and how its clock runs):
//   dotnet run --project stubs/FootprintServer -- TICKFILE [--hub-port N] [--http-port N] [--stream-port N] [--now "yyyy.MM.dd HH:mm:ss"]
// A port of 0 (the default) picks a free one. It prints where it listens, then one line a request,
// and runs until it is killed (Ctrl+C, SIGTERM).
// The tick file (TickFile.cs) has one trade a line, "yyyy.MM.dd HH:mm:ss;INSTRUMENT;PRICE;VOLUME;A|B"
// (A = bought at the ask, B = sold at the bid), optional "TICKSIZE;INSTRUMENT;SIZE" lines and '#' comments.
using System.Globalization;

namespace TorraVia.FootprintServer;

public static class Program
{
    public static int Main(string[] args)
    {
        string? file = null;
        int hub = 0, http = 0, stream = 0;
        DateTime? now = null;
        try
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--hub-port": hub = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--http-port": http = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--stream-port": stream = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--now": now = DateTime.ParseExact(args[++i], "yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture); break;
                    default:
                        if (file != null || args[i].StartsWith("--")) throw new FormatException("unknown argument " + args[i]);
                        file = args[i];
                        break;
                }
            }
            if (file == null) throw new FormatException("no tick file given");
        }
        catch (Exception e) when (e is FormatException or IndexOutOfRangeException or OverflowException)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine("usage: FootprintServer TICKFILE [--hub-port N] [--http-port N] [--stream-port N] [--now \"yyyy.MM.dd HH:mm:ss\"]");
            return 2;
        }

        Server server;
        try { server = Server.Start(file, hub, http, stream, now); }
        catch (Exception e) when (e is FormatException or IOException or System.Net.Sockets.SocketException)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
        Console.WriteLine($"hub-port {server.HubPort}");
        Console.WriteLine($"http-port {server.HttpPort}");
        Console.WriteLine($"stream-port {server.StreamPort}");
        Console.WriteLine($"FootprintUrl {server.FootprintUrl}");
        Console.WriteLine($"AuthUrl {server.AuthUrl}");
        Console.WriteLine($"now {server.Now:yyyy.MM.dd HH:mm:ss} (file dates moved back by {server.DayShift} days)");
        server.Log = Console.Out;
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
