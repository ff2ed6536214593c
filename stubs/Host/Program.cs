// Stand-in for the MAUI platform head, the program the user runs:
//     dotnet run --project stubs/Host [-- --size 1400x800]
// It starts the app in a window of that size and reads commands from standard input, one a line
// (AppHost.cs lists them), answering each on standard output.
using System.Globalization;
using TorraVia.Host;

var width = 1400;
var height = 800;
var size = Array.IndexOf(args, "--size");
if (size >= 0 && size + 1 < args.Length)
{
    var parts = args[size + 1].Split('x');
    width = int.Parse(parts[0], CultureInfo.InvariantCulture);
    height = int.Parse(parts[1], CultureInfo.InvariantCulture);
}

AppHost host;
try
{
    host = new AppHost(width, height, Console.Out);
}
catch (Exception e)
{
    while (e.InnerException != null)
        e = e.InnerException;
    Console.WriteLine($"error: {e.GetType().Name}: {e.Message}");
    return 1;
}

using (host)
{
    Console.WriteLine($"ready {width}x{height}");
    string line;
    while (!host.Ended && (line = Console.ReadLine()) != null)
        host.Run(line);
}
return 0;
