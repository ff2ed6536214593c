// Stand-in for Microsoft.Maui.Graphics.Skia (the real package is not served here): SkiaBitmapExportContext
// draws for real on an SKBitmap through SkiaSharp. Its canvas does what the app draws with (stroke and fill
// colours, stroke size and dash pattern, lines, rectangles, fonts, measured and aligned text); the other
// ICanvas members throw NotSupportedException. Font names are looked up by SkiaSharp (through fontconfig),
// which falls back to the system's default font for names it does not have.
using SkiaSharp;

namespace Microsoft.Maui.Graphics.Skia;

public class SkiaBitmapExportContext : BitmapExportContext
{
    readonly SKBitmap bitmap;
    readonly SKCanvas skiaCanvas;
    readonly bool disposeBitmap;

    public SkiaBitmapExportContext(int width, int height, float displayScale, int dpi = 72, bool disposeBitmap = true, bool transparent = true)
        : base(width, height, dpi)
    {
        var info = transparent
            ? new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul)
            : new SKImageInfo(width, height, SKColorType.Rgb888x, SKAlphaType.Opaque);
        bitmap = new SKBitmap(info);
        bitmap.Erase(transparent ? SKColors.Transparent : SKColors.Black);
        skiaCanvas = new SKCanvas(bitmap);
        skiaCanvas.Scale(displayScale);
        this.disposeBitmap = disposeBitmap;
        Canvas = new SkiaCanvas(skiaCanvas);
    }

    public override ICanvas Canvas { get; }

    /// <summary>The bitmap with what was drawn so far.</summary>
    public SKBitmap Bitmap
    {
        get
        {
            skiaCanvas.Flush();
            return bitmap;
        }
    }

    /// <summary>The picture drawn so far; its Save writes PNG (so ImageExtensions.AsStream works).</summary>
    public override IImage Image => new SkiaImage(Bitmap);

    public override void WriteToStream(Stream stream) => Image.Save(stream);

    public override void Dispose()
    {
        skiaCanvas.Dispose();
        if (disposeBitmap)
            bitmap.Dispose();
        base.Dispose();
    }
}

/// <summary>An image over an SKBitmap that it does not own.</summary>
sealed class SkiaImage(SKBitmap bitmap) : IImage
{
    public float Width => bitmap.Width;
    public float Height => bitmap.Height;

    public void Save(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1)
    {
        var encoding = format switch
        {
            ImageFormat.Png => SKEncodedImageFormat.Png,
            ImageFormat.Jpeg => SKEncodedImageFormat.Jpeg,
            _ => throw new NotSupportedException($"saving as {format}"),
        };
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(encoding, (int)Math.Clamp(quality * 100, 0, 100));
        data.SaveTo(stream);
    }

    public Task SaveAsync(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1)
    {
        Save(stream, format, quality);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Maui's SkiaImage gives back a scaled copy from Downsize and Resize. In this stub, both throw
    /// NotSupportedException.
    /// </summary>
    public IImage Downsize(float maxWidthOrHeight, bool disposeOriginal = false) => throw new NotSupportedException();
    public IImage Downsize(float maxWidth, float maxHeight, bool disposeOriginal = false) => throw new NotSupportedException();
    public IImage Resize(float width, float height, ResizeMode resizeMode = ResizeMode.Fit, bool disposeOriginal = false) => throw new NotSupportedException();
    public IImage ToPlatformImage() => throw new NotSupportedException();
    public void Draw(ICanvas canvas, RectF dirtyRect) => throw new NotSupportedException();
    public void Dispose() { }
}

/// <summary>An ICanvas that draws on an SKCanvas; its state is never saved or restored (the app does not).</summary>
sealed class SkiaCanvas(SKCanvas canvas) : ICanvas
{
    static readonly Dictionary<(string, int, FontStyleType), SKTypeface> typefaces = [];

    Color strokeColor = Colors.Black, fillColor = Colors.White, fontColor = Colors.Black;
    float strokeSize = 1, fontSize = 10;
    float[] dashPattern;
    IFont font = Microsoft.Maui.Graphics.Font.Default;

    public float DisplayScale { get; set; } = 1;
    public float StrokeSize { set => strokeSize = value; }
    public Color StrokeColor { set => strokeColor = value ?? Colors.Black; }
    public float[] StrokeDashPattern { set => dashPattern = value; }
    public Color FillColor { set => fillColor = value ?? Colors.White; }
    public Color FontColor { set => fontColor = value ?? Colors.Black; }
    public IFont Font { set => font = value ?? Microsoft.Maui.Graphics.Font.Default; }
    public float FontSize { set => fontSize = value; }

    public void DrawLine(float x1, float y1, float x2, float y2)
    {
        using var paint = StrokePaint();
        canvas.DrawLine(x1, y1, x2, y2, paint);
    }

    public void DrawRectangle(float x, float y, float width, float height)
    {
        using var paint = StrokePaint();
        canvas.DrawRect(x, y, width, height, paint);
    }

    public void FillRectangle(float x, float y, float width, float height)
    {
        using var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = ToSkia(fillColor), IsAntialias = true };
        canvas.DrawRect(x, y, width, height, paint);
    }

    public SizeF GetStringSize(string value, IFont font, float fontSize)
    {
        if (string.IsNullOrEmpty(value))
            return new SizeF();
        using var skiaFont = SkiaFont(font, fontSize);
        return new SizeF(skiaFont.MeasureText(value), skiaFont.Metrics.Descent - skiaFont.Metrics.Ascent);
    }

    /// <summary>One line of text, aligned in the box (and clipped to it unless the flow says overflow).</summary>
    public void DrawString(string value, float x, float y, float width, float height,
        HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment,
        TextFlow textFlow = TextFlow.ClipBounds, float lineSpacingAdjustment = 0)
    {
        // Maui's SkiaCanvas wraps this text over as many lines as the box holds and applies
        // lineSpacingAdjustment. In this stub that argument is ignored and the text is measured
        // and drawn as one run, so a newline or text wider than the box is not broken into lines
        // and, under ClipBounds, is cut off at the box edge.
        if (string.IsNullOrEmpty(value))
            return;
        using var skiaFont = SkiaFont(font, fontSize);
        using var paint = new SKPaint { Color = ToSkia(fontColor), IsAntialias = true };
        var textWidth = skiaFont.MeasureText(value);
        var metrics = skiaFont.Metrics;
        var textHeight = metrics.Descent - metrics.Ascent;
        var left = horizontalAlignment switch
        {
            HorizontalAlignment.Center => x + (width - textWidth) / 2,
            HorizontalAlignment.Right => x + width - textWidth,
            _ => x,
        };
        var top = verticalAlignment switch
        {
            VerticalAlignment.Center => y + (height - textHeight) / 2,
            VerticalAlignment.Bottom => y + height - textHeight,
            _ => y,
        };
        canvas.Save();
        if (textFlow == TextFlow.ClipBounds)
            canvas.ClipRect(SKRect.Create(x, y, width, height));
        canvas.DrawText(value, left, top - metrics.Ascent, SKTextAlign.Left, skiaFont, paint);
        canvas.Restore();
    }

    SKPaint StrokePaint()
    {
        var paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = ToSkia(strokeColor), StrokeWidth = strokeSize, IsAntialias = true };
        if (dashPattern is { Length: >= 2 } && dashPattern.Length % 2 == 0)
            paint.PathEffect = SKPathEffect.CreateDash(dashPattern.Select(d => d * strokeSize).ToArray(), 0);
        return paint;
    }

    static SKColor ToSkia(Color color)
    {
        color.ToRgba(out var r, out var g, out var b, out var a);
        return new SKColor(r, g, b, a);
    }

    static SKFont SkiaFont(IFont font, float size) => new(Typeface(font ?? Microsoft.Maui.Graphics.Font.Default), size);

    static SKTypeface Typeface(IFont font)
    {
        var key = (font.Name, font.Weight, font.StyleType);
        lock (typefaces)
        {
            if (!typefaces.TryGetValue(key, out var typeface))
            {
                var slant = font.StyleType == FontStyleType.Normal ? SKFontStyleSlant.Upright : SKFontStyleSlant.Italic;
                var style = new SKFontStyle(font.Weight, (int)SKFontStyleWidth.Normal, slant);
                typeface = SKTypeface.FromFamilyName(font.Name, style) ?? SKTypeface.Default;
                typefaces[key] = typeface;
            }
            return typeface;
        }
    }

    // Not used by the app.
    public float MiterLimit { set => throw new NotSupportedException(); }
    public LineCap StrokeLineCap { set => throw new NotSupportedException(); }
    public LineJoin StrokeLineJoin { set => throw new NotSupportedException(); }
    public float StrokeDashOffset { set => throw new NotSupportedException(); }
    public float Alpha { set => throw new NotSupportedException(); }
    public bool Antialias { set => throw new NotSupportedException(); }
    public BlendMode BlendMode { set => throw new NotSupportedException(); }
    public void DrawPath(PathF path) => throw new NotSupportedException();
    public void FillPath(PathF path, WindingMode windingMode) => throw new NotSupportedException();
    public void SubtractFromClip(float x, float y, float width, float height) => throw new NotSupportedException();
    public void ClipPath(PathF path, WindingMode windingMode = WindingMode.NonZero) => throw new NotSupportedException();
    public void ClipRectangle(float x, float y, float width, float height) => throw new NotSupportedException();
    public void DrawArc(float x, float y, float width, float height, float startAngle, float endAngle, bool clockwise, bool closed) => throw new NotSupportedException();
    public void FillArc(float x, float y, float width, float height, float startAngle, float endAngle, bool clockwise) => throw new NotSupportedException();
    public void DrawRoundedRectangle(float x, float y, float width, float height, float cornerRadius) => throw new NotSupportedException();
    public void FillRoundedRectangle(float x, float y, float width, float height, float cornerRadius) => throw new NotSupportedException();
    public void DrawEllipse(float x, float y, float width, float height) => throw new NotSupportedException();
    public void FillEllipse(float x, float y, float width, float height) => throw new NotSupportedException();
    public void DrawString(string value, float x, float y, HorizontalAlignment horizontalAlignment) => throw new NotSupportedException();
    public void DrawText(Microsoft.Maui.Graphics.Text.IAttributedText value, float x, float y, float width, float height) => throw new NotSupportedException();
    public void Rotate(float degrees, float x, float y) => throw new NotSupportedException();
    public void Rotate(float degrees) => throw new NotSupportedException();
    public void Scale(float sx, float sy) => throw new NotSupportedException();
    public void Translate(float tx, float ty) => throw new NotSupportedException();
    public void ConcatenateTransform(System.Numerics.Matrix3x2 transform) => throw new NotSupportedException();
    public void SaveState() => throw new NotSupportedException();
    public bool RestoreState() => throw new NotSupportedException();
    public void ResetState() => throw new NotSupportedException();
    public void SetShadow(SizeF offset, float blur, Color color) => throw new NotSupportedException();
    public void SetFillPaint(Paint paint, RectF rectangle) => throw new NotSupportedException();
    public void DrawImage(IImage image, float x, float y, float width, float height) => throw new NotSupportedException();
    public SizeF GetStringSize(string value, IFont font, float fontSize, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment) => throw new NotSupportedException();
}
