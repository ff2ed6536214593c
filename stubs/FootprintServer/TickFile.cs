// The tick file: the trades every answer is computed from, and each instrument's tick size.
//
// Format, one item a line (fields split by ';', blank lines and lines starting with '#' are skipped):
//   2026.12.07 09:30:15;ES;6050.25;3;A    a trade: time (yyyy.MM.dd HH:mm:ss), instrument, price,
//                                         volume (whole contracts), aggressor side:
//                                         A = the buyer hit the ask (ask volume), B = the seller hit the bid (bid volume)
//   TICKSIZE;ES;0.25                      the tick size of an instrument, written as the client should read it;
//                                         needed only for an instrument missing from KnownTickSizes below
// Lines may come in any order; prices must lie on the instrument's tick grid.
using System.Globalization;

namespace TorraVia.FootprintServer;

public sealed record Tick(DateTime Time, decimal Price, long Volume, bool AtAsk);

public sealed class Instrument(string symbol, string tickSize)
{
    public string Symbol { get; } = symbol;

    // the tick size as sent in the header line; it must be a plain decimal ("0.25", "0.0000005", "1")
    public string TickSize { get; } = tickSize;

    // the trades, sorted by time
    public List<Tick> Ticks { get; } = [];

    public int Decimals => TickSize.Contains('.') ? TickSize.Length - TickSize.IndexOf('.') - 1 : 0;

    public string Format(decimal price) => price.ToString("F" + Decimals, CultureInfo.InvariantCulture);

    // index of the first trade at or after the given time
    public int FirstAtOrAfter(DateTime time)
    {
        int lo = 0, hi = Ticks.Count;
        while (lo < hi)
        {
            int mid = (lo + hi) / 2;
            if (Ticks[mid].Time < time) lo = mid + 1; else hi = mid;
        }
        return lo;
    }
}

public static class TickFile
{
    // CME/Eurex/NSE tick sizes of the instrument codes the client offers
    public static readonly IReadOnlyDictionary<string, string> KnownTickSizes = new Dictionary<string, string>
    {
        ["6A"] = "0.00005", ["6B"] = "0.0001", ["6C"] = "0.00005", ["6E"] = "0.00005", ["6J"] = "0.0000005",
        ["6S"] = "0.00005", ["6N"] = "0.00005", ["6M"] = "0.00001", ["ES"] = "0.25", ["NQ"] = "0.25",
        ["YM"] = "1", ["FDAX"] = "0.5", ["FESX"] = "1", ["ZB"] = "0.03125", ["DX"] = "0.005", ["GC"] = "0.1",
        ["SI"] = "0.005", ["CL"] = "0.01", ["BRN"] = "0.01", ["NG"] = "0.001", ["HG"] = "0.0005", ["ZW"] = "0.25",
        ["BTC"] = "5", ["MBT"] = "5", ["ETH"] = "0.5", ["NIFTY"] = "0.05", ["BANKNIFTY"] = "0.05",
    };

    public const string DefaultTickSize = "0.01";

    // Reads the file; every trade time is moved back by shiftDays days.
    public static Dictionary<string, Instrument> Load(string path, int shiftDays)
    {
        var tickSizes = new Dictionary<string, string>(KnownTickSizes, StringComparer.OrdinalIgnoreCase);
        var trades = new List<(string Symbol, Tick Tick, int Line)>();
        int number = 0;
        foreach (var raw in File.ReadLines(path))
        {
            number++;
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            var f = line.Split(';');
            if (f.Length == 3 && f[0] == "TICKSIZE" && IsPlainDecimal(f[2]))
                tickSizes[f[1]] = f[2];
            else if (f.Length == 5
                && DateTime.TryParseExact(f[0], "yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)
                && f[1].Length > 0
                && decimal.TryParse(f[2], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var price) && price > 0
                && long.TryParse(f[3], NumberStyles.None, CultureInfo.InvariantCulture, out var volume) && volume > 0
                && (f[4] == "A" || f[4] == "B"))
                trades.Add((f[1], new Tick(time.AddDays(-shiftDays), price, volume, f[4] == "A"), number));
            else
                throw new FormatException($"{path}:{number}: not a tick line: {raw}");
        }

        var instruments = new Dictionary<string, Instrument>(StringComparer.OrdinalIgnoreCase);
        foreach (var (symbol, tick, line) in trades)
        {
            if (!instruments.TryGetValue(symbol, out var ins))
            {
                if (!tickSizes.TryGetValue(symbol, out var size))
                    throw new FormatException($"{path}:{line}: no tick size for {symbol}: add a line TICKSIZE;{symbol};<size>");
                instruments[symbol] = ins = new Instrument(symbol, size);
            }
            decimal step = decimal.Parse(ins.TickSize, CultureInfo.InvariantCulture);
            if (tick.Price % step != 0)
                throw new FormatException($"{path}:{line}: price {tick.Price} is not a multiple of the tick size {ins.TickSize}");
            ins.Ticks.Add(tick);
        }
        foreach (var ins in instruments.Values)
        {
            var sorted = ins.Ticks.OrderBy(t => t.Time).ToList(); // stable: trades of one second keep the file's order
            ins.Ticks.Clear();
            ins.Ticks.AddRange(sorted);
        }
        // instruments of the table the file has no trades for: header only
        foreach (var (symbol, size) in tickSizes)
            instruments.TryAdd(symbol, new Instrument(symbol, size));
        return instruments;
    }

    static bool IsPlainDecimal(string s) =>
        s.Length > 0 && s.All(c => char.IsAsciiDigit(c) || c == '.') && s.Count(c => c == '.') <= 1 && s[0] != '.';
}
