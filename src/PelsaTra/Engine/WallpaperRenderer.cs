/*
 * Draws wallpapers into frozen bitmaps, either at thumbnail size or at a fixed large size that is
 * then written to a PNG in the temp folder. Render chooses a drawing routine by the wallpaper's
 * kind: gradient, geometry pattern or image. Each routine fills a DrawingVisual of the given pixel
 * size, and an unrecognised kind falls back to the Graphite gradient. The visual is then
 * rasterised at 96 DPI. Geometry patterns use a fixed random seed, so the same style at the same
 * size draws the same picture on each call.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PelsaTra.Models;
using PelsaTra.Store;

namespace PelsaTra.Engine;

public static class WallpaperRenderer
{
    public static readonly Size ThumbnailSize = new(400, 250); // matches 16:10

    /// <summary>
    /// This is the size used by RenderToTempFile; unlike the thumbnail, it is 16:9.
    /// </summary>
    public const int StandardWidth = 3840;
    public const int StandardHeight = 2160;

    public static BitmapSource Render(Wallpaper wallpaper, Size size)
    {
        // The size is rounded to whole pixels because the bitmap takes integer sizes; for example,
        // 399.6 becomes 400.
        int width = (int)Math.Round(size.Width);
        int height = (int)Math.Round(size.Height);

        DrawingVisual visual;
        switch (wallpaper.Kind)
        {
            case StillGradientKind gradient:
                visual = RenderGradient(gradient.Theme, width, height);
                break;
            case StillGeometryKind geometry:
                visual = RenderGeometry(geometry.Style, width, height);
                break;
            case StillImageKind image:
                visual = RenderImage(image.Path, width, height);
                break;
            // Any other kind, including a null Kind, lands here, because the type patterns above
            // never match null.
            default:
                visual = RenderGradient(GradientTheme.Graphite, width, height);
                break;
        }

        return RenderVisualToBitmap(visual, width, height);
    }

    public static BitmapSource RenderThumbnail(Wallpaper wallpaper)
    {
        return Render(wallpaper, ThumbnailSize);
    }

    public static string RenderToTempFile(Wallpaper wallpaper)
    {
        var bitmap = Render(wallpaper, new Size(StandardWidth, StandardHeight));
        // A fresh GUID in N format keeps each call from overwriting an earlier file; nothing here
        // deletes the file afterwards.
        string path = Path.Combine(Path.GetTempPath(), $"elneria-{Guid.NewGuid():N}.png");
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        // The using declaration disposes the stream at the end of the method, after Save has
        // written to it.
        using var stream = File.Create(path);
        encoder.Save(stream);
        return path;
    }

    // ---- Gradient ----

    private static DrawingVisual RenderGradient(GradientTheme theme, int width, int height)
    {
        var colors = theme.Colors();
        var stops = new GradientStopCollection();
        for (int i = 0; i < colors.Length; i++)
        {
            double offset;
            // Stops are spread evenly from 0 to 1, so three colours get 0, 0.5 and 1. A lone
            // colour sits at 0 to avoid dividing by zero.
            if (colors.Length == 1)
            {
                offset = 0;
            }
            else
            {
                offset = (double)i / (colors.Length - 1);
            }
            stops.Add(new GradientStop(colors[i], offset));
        }

        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            // An angle of 0 runs the gradient from left to right across the rectangle.
            var brush = new LinearGradientBrush(stops, 0);
            dc.DrawRectangle(brush, null, new Rect(0, 0, width, height));
        }
        return visual;
    }

    // ---- Geometry Styles ----

    private static DrawingVisual RenderGeometry(GeometryStyle style, int width, int height)
    {
        var visual = new DrawingVisual();
        // The fixed seed makes each pattern repeat exactly from call to call.
        var random = new Random(42);

        using var dc = visual.RenderOpen();

        // Background
        dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(20, 24, 34)), null, new Rect(0, 0, width, height));

        // Waves paints its own full backdrop over the dark fill; a style that isn't listed leaves
        // only the dark fill.
        switch (style)
        {
            case GeometryStyle.Peaks:
                RenderPeaks(dc, width, height, random);
                break;
            case GeometryStyle.Dots:
                RenderDots(dc, width, height, random);
                break;
            case GeometryStyle.Waves:
                RenderWaves(dc, width, height);
                break;
        }

        return visual;
    }

    private static void RenderPeaks(DrawingContext dc, int width, int height, Random random)
    {
        var colors = new[]
        {
            Color.FromRgb(46, 49, 146),
            Color.FromRgb(27, 255, 255),
            Color.FromRgb(15, 32, 39)
        };
        // Six layers cycle through the three colours, each more opaque than the last (alpha 90 up
        // to 190) and lower on the canvas. Their base line runs from 40% of the height down to
        // 100% at layer 5, and later layers are drawn on top.
        for (int layer = 0; layer < 6; layer++)
        {
            var color = colors[layer % colors.Length];
            color = Color.FromArgb((byte)(90 + layer * 20), color.R, color.G, color.B);
            double baseY = height * (0.4 + layer * 0.12);
            var brush = new SolidColorBrush(color);

            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                // The figure starts at the bottom-left corner and is closed and filled, so each
                // layer is a solid band from its ridge down to the bottom edge.
                ctx.BeginFigure(new Point(0, height), true, true);
                ctx.LineTo(new Point(0, baseY), true, false);
                int steps = 5;
                double segment = width / (double)steps;
                // There are six ridge points, at x = 0, w/5 and so on up to w. Each rises 20 to 79
                // pixels above baseY, plus 6 per layer, so layer 2 rises 32 to 91.
                for (int i = 0; i <= steps; i++)
                {
                    double x = i * segment;
                    double amplitude = baseY - random.Next(20, 80) - layer * 6;
                    ctx.LineTo(new Point(x, amplitude), true, false);
                }
                ctx.LineTo(new Point(width, height), true, false);
            }
            geometry.Freeze();
            dc.DrawGeometry(brush, null, geometry);
        }
    }

    private static void RenderDots(DrawingContext dc, int width, int height, Random random)
    {
        var colors = new[]
        {
            Color.FromRgb(255, 133, 133),
            Color.FromRgb(255, 195, 160),
            Color.FromRgb(255, 239, 158),
            Color.FromRgb(205, 235, 190),
            Color.FromRgb(184, 216, 240)
        };
        // There are 220 dots on the dark fill. Reordering the four random calls below would change
        // the whole picture, because they draw from one seeded sequence.
        for (int i = 0; i < 220; i++)
        {
            int x = random.Next(width);
            int y = random.Next(height);
            int diameter = random.Next(2, 7);
            var color = colors[random.Next(colors.Length)];
            var brush = new SolidColorBrush(Color.FromArgb(200, color.R, color.G, color.B));
            brush.Freeze();
            // The value is passed as both radii, so each dot is a circle with a radius of 2 to 6
            // pixels.
            dc.DrawEllipse(brush, null, new Point(x, y), diameter, diameter);
        }
    }

    private static void RenderWaves(DrawingContext dc, int width, int height)
    {
        var blue = new SolidColorBrush(Color.FromRgb(11, 72, 107));
        blue.Freeze();
        dc.DrawRectangle(blue, null, new Rect(0, 0, width, height));

        // Eight orange lines are drawn, with alpha rising from 40 to 110 and base lines moving
        // from 20% to 83% of the height.
        for (int layer = 0; layer < 8; layer++)
        {
            var pen = new Pen(new SolidColorBrush(Color.FromArgb((byte)(40 + layer * 10), 245, 98, 23)), 2);
            pen.Freeze();
            var geometry = new StreamGeometry();
            double baseY = height * (0.2 + layer * 0.09);
            using (var ctx = geometry.Open())
            {
                ctx.BeginFigure(new Point(0, baseY), false, false);
                // The line is sampled every 8 pixels, with two full sine periods across the width.
                // Each layer shifts the phase by its index and swings 20 plus 4 pixels per layer,
                // so layer 7 swings 48. If the width isn't a multiple of 8, the line stops short
                // of the right edge.
                for (int x = 0; x <= width; x += 8)
                {
                    double y = baseY + Math.Sin(x / (double)width * Math.PI * 4 + layer) * (20 + layer * 4);
                    ctx.LineTo(new Point(x, y), true, false);
                }
            }
            geometry.Freeze();
            dc.DrawGeometry(null, pen, geometry);
        }
    }

    // ---- Image & Video ----

    private static DrawingVisual RenderImage(string path, int width, int height)
    {
        var visual = new DrawingVisual();
        using var dc = visual.RenderOpen();
        try
        {
            // A null result or any exception both paint black, so a missing or unreadable image
            // still yields a full-size bitmap.
            var bitmap = WallpaperLibrary.LoadImageWithoutLock(path);
            if (bitmap != null)
            {
                // The image is stretched to fill the whole rectangle, so its aspect ratio isn't
                // kept.
                dc.DrawImage(bitmap, new Rect(0, 0, width, height));
            }
            else
            {
                dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, width, height));
            }
        }
        catch
        {
            dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, width, height));
        }
        return visual;
    }

    private static DrawingVisual RenderVideoCover(Wallpaper wallpaper, int width, int height)
    {
        var visual = new DrawingVisual();
        using var dc = visual.RenderOpen();

        var thumb = WallpaperLibrary.LoadCachedThumbnail(wallpaper);
        if (thumb != null)
        {
            dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, width, height));
            double scale = Math.Min((double)width / thumb.PixelWidth, (double)height / thumb.PixelHeight);
            double scaledWidth = thumb.PixelWidth * scale;
            double scaledHeight = thumb.PixelHeight * scale;
            dc.DrawImage(thumb, new Rect((width - scaledWidth) / 2, (height - scaledHeight) / 2, scaledWidth, scaledHeight));
        }
        else
        {
            return RenderGradient(GradientTheme.Graphite, width, height);
        }
        return visual;
    }

    // ---- Visual to bitmap ----

    private static BitmapSource RenderVisualToBitmap(Visual visual, int width, int height)
    {
        // At 96 DPI, one device-independent unit equals one pixel, so the visual's width-by-height
        // rectangle maps exactly onto the bitmap.
        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        // Freezing makes the result read-only and usable from threads other than the one that
        // rendered it.
        bitmap.Freeze();
        return bitmap;
    }
}
