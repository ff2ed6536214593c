// Footprint bars built from trades, and the text lines the client parses:
// the history answer (header, bar lines, the '*' line of the forming minute) and the stream's minute snapshots.
using System.Globalization;
using System.Text;

namespace TorraVia.FootprintServer;

// one bar (or one minute): OHLC, running delta extremes and ask/bid volume per price
public sealed class Bar(DateTime open)
{
    public DateTime Open { get; } = open;
    public decimal O, H, L, C;
    public long Delta, DeltaMin, DeltaMax;                      // extremes of the running delta, 0 included
    public SortedDictionary<decimal, (long Ask, long Bid)> Levels { get; } = new(Comparer<decimal>.Create((a, b) => b.CompareTo(a)));

    public void Add(Tick t)
    {
        if (Levels.Count == 0) { O = H = L = t.Price; }
        H = Math.Max(H, t.Price);
        L = Math.Min(L, t.Price);
        C = t.Price;
        Levels.TryGetValue(t.Price, out var v);
        Levels[t.Price] = t.AtAsk ? (v.Ask + t.Volume, v.Bid) : (v.Ask, v.Bid + t.Volume);
        Delta += t.AtAsk ? t.Volume : -t.Volume;
        DeltaMin = Math.Min(DeltaMin, Delta);
        DeltaMax = Math.Max(DeltaMax, Delta);
    }
}

public static class Footprint
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // Open time of the bar of tf minutes a trade falls in: counted from midnight up to a day,
    // longer bars from Monday 0001.01.01 (so a week bar opens on Monday 00:00).
    public static DateTime BarOpen(DateTime t, int tf)
    {
        if (tf <= 1440)
        {
            int minutes = (int)(t - t.Date).TotalMinutes;
            return t.Date.AddMinutes(minutes / tf * tf);
        }
        long span = TimeSpan.TicksPerMinute * tf;
        return new DateTime(t.Ticks / span * span);
    }

    public static DateTime MinuteOf(DateTime t) => new(t.Ticks / TimeSpan.TicksPerMinute * TimeSpan.TicksPerMinute);

    // The history answer. A load (lastLoaded = 0001.01.01) gets the bars opening in start..end;
    // a poll gets every bar opening at or after lastLoaded, past end too. Only trades up to now count.
    public static string History(Instrument ins, string symbol, int tf, DateTime now, DateTime lastLoaded, DateTime start, DateTime end, out int barCount)
    {
        bool poll = lastLoaded != DateTime.MinValue;
        bool Wanted(DateTime open) => poll ? open >= lastLoaded : open >= start && open < end;

        var bars = new List<Bar>();
        Tick? last = null;
        foreach (var t in ins.Ticks)
        {
            if (t.Time > now) break;
            last = t;
            var open = BarOpen(t.Time, tf);
            if (!Wanted(open)) continue;
            if (bars.Count == 0 || bars[^1].Open != open) bars.Add(new Bar(open));
            bars[^1].Add(t);
        }

        var sb = new StringBuilder();
        sb.Append(symbol).Append(' ').Append(ins.TickSize).Append(" TMS 0\n");
        foreach (var b in bars)
        {
            sb.Append(symbol).Append('#').Append(Candle(ins, b))
              .Append(";0;").Append(b.DeltaMin.ToString(Inv)).Append(';').Append(b.DeltaMax.ToString(Inv))
              .Append('#').Append(LevelList(ins, b, ':', ";")).Append('\n');
        }
        // the forming minute, when its bar is in the answer: the stream's minute snapshots are counted against it
        if (last != null && Wanted(BarOpen(last.Time, tf)))
        {
            var minute = Minute(ins, MinuteOf(last.Time), now)!;
            sb.Append('*').Append(symbol).Append('#').Append(Candle(ins, minute))
              .Append('#').Append(LevelList(ins, minute, ':', ";")).Append('\n');
        }
        barCount = bars.Count;
        return sb.ToString();
    }

    // The trades of one minute up to now, or null when it has none.
    public static Bar? Minute(Instrument ins, DateTime minute, DateTime now)
    {
        var bar = new Bar(minute);
        for (int i = ins.FirstAtOrAfter(minute); i < ins.Ticks.Count && ins.Ticks[i].Time < minute.AddMinutes(1) && ins.Ticks[i].Time <= now; i++)
            bar.Add(ins.Ticks[i]);
        return bar.Levels.Count > 0 ? bar : null;
    }

    // A stream line: CLIENT:SYMBOL:yyyyMMddHHmmss;OPEN;LAST|PRICE;ASK;BID|... with the minute's cumulative volumes.
    public static string StreamLine(Instrument ins, string client, string symbol, Bar minute) =>
        client + ":" + symbol + ":" + minute.Open.ToString("yyyyMMddHHmmss", Inv) + ";" + ins.Format(minute.O) + ";" + ins.Format(minute.C)
        + "|" + LevelList(ins, minute, ';', "|").TrimEnd('|') + "\n";

    // yyyy.MM.dd HH:mm:ss;OPEN;HIGH;LOW;CLOSE
    static string Candle(Instrument ins, Bar b) =>
        b.Open.ToString("yyyy.MM.dd HH:mm:ss", Inv) + ";" + ins.Format(b.O) + ";" + ins.Format(b.H) + ";" + ins.Format(b.L) + ";" + ins.Format(b.C);

    // PRICE sep ASK sep BID, each level ended by end, highest price first
    static string LevelList(Instrument ins, Bar b, char sep, string end)
    {
        var sb = new StringBuilder();
        foreach (var (price, (ask, bid)) in b.Levels)
            sb.Append(ins.Format(price)).Append(sep).Append(ask.ToString(Inv)).Append(sep).Append(bid.ToString(Inv)).Append(end);
        return sb.ToString();
    }
}
