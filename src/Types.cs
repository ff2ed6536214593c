namespace TorraVia;

using Microsoft.Maui.Graphics;

// one bar of the chart; also the last forming minute and the market profiles
public struct ClusterData
{
    public DateTime opentime;
    public double open, high, low, close, dynamic_close;
    public long total_ask, total_bid, cumdelta, delta_min, delta_max;
    public double[] prices;
    public long[] ask, bid;
    public int width, height, need_regenerate_img, onfly, modified, previous_cluster;
    public bool visible;
    public string range_barid;
    public Microsoft.Maui.Controls.Image Img;
}

// a line drawn on the chart
public struct CustomObjects
{
    public int type;
    public double coord_price1;
    public DateTime coord_time1;
    public Microsoft.Maui.Controls.Image Img;
}

// colours are kept as ARGB uint
public static class ColorExtensions
{
    public static Color ToColor(this uint argb) => Color.FromUint(argb);
    public static uint FromColor(this Color color) => color.ToUint();
}
