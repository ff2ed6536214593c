// Writes ticks.txt, the tick file of the README's run: trades of ES, 6E, GC and CL, 09:00-16:00 on
// Friday 2026.12.04 and Monday 2026.12.07 to Thursday 2026.12.10, a trade every minute or few on the whole,
// one every few seconds (at least one each minute) on Thursday from 14:00, so that a run with
// --now "2026.12.10 14:30:00" has half an hour of dense history and an hour and a half of live trades.
// Deterministic: every run writes the same file.
//   dotnet run --file stubs/FootprintServer/MakeTicks.cs -- stubs/FootprintServer/ticks.txt
using System.Globalization;

var output = args.Length > 0 ? args[0] : "ticks.txt";
var inv = CultureInfo.InvariantCulture;

ulong state = 20261210;
double Next() // uniform in [0,1), a 64-bit LCG
{
    state = state * 6364136223846793005UL + 1442695040888963407UL;
    return (state >> 11) / (double)(1UL << 53);
}

(string Symbol, decimal Tick, decimal Price, double Gap, int MaxVolume)[] instruments =
[
    ("ES", 0.25m, 6050.00m, 90, 30),
    ("6E", 0.00005m, 1.16500m, 240, 12),
    ("GC", 0.1m, 4210.0m, 240, 8),
    ("CL", 0.01m, 58.40m, 240, 15),
];
DateTime[] days = [new(2026, 12, 4), new(2026, 12, 7), new(2026, 12, 8), new(2026, 12, 9), new(2026, 12, 10)];
var liveFrom = new DateTime(2026, 12, 10, 14, 0, 0);
var liveTo = new DateTime(2026, 12, 10, 15, 30, 0);

var lines = new List<(DateTime Time, string Text)>();
foreach (var (symbol, tick, startPrice, gap, maxVolume) in instruments)
{
    var price = startPrice;
    int decimals = tick.Scale;
    foreach (var day in days)
    {
        var end = day == liveTo.Date ? liveTo : day.AddHours(16);
        price += (int)(Next() * 9 - 4) * tick; // overnight gap
        for (var t = day.AddHours(9); t < end;)
        {
            int move = Next() < 0.3 ? -1 : Next() < 0.45 ? 1 : 0;
            price += move * tick;
            bool atAsk = move > 0 || (move == 0 && Next() < 0.5);
            long volume = 1 + (long)(Math.Pow(Next(), 3) * maxVolume);
            lines.Add((t, $"{t:yyyy.MM.dd HH:mm:ss};{symbol};{price.ToString("F" + decimals, inv)};{volume};{(atAsk ? "A" : "B")}"));
            bool live = t >= liveFrom;
            double mean = live ? gap / 20 : gap;
            double seconds = Math.Clamp(-mean * Math.Log(1 - Next()), 1, live ? 40 : 4 * mean);
            var next = t.AddSeconds(Math.Round(seconds));
            t = t < liveFrom && next > liveFrom ? liveFrom : next;
        }
    }
}

using var w = new StreamWriter(output) { NewLine = "\n" };
w.WriteLine("# Trades for the footprint server replacement (made by MakeTicks.cs).");
w.WriteLine("# time;instrument;price;volume;side (A = bought at the ask, B = sold at the bid)");
foreach (var (symbol, tick, _, _, _) in instruments)
    w.WriteLine($"TICKSIZE;{symbol};{tick.ToString(inv)}");
foreach (var (_, text) in lines.OrderBy(l => l.Time))
    w.WriteLine(text);
Console.WriteLine($"{lines.Count} trades written to {output}");
