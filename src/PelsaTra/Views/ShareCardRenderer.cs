/*
 * Composes a wallpaper share card as a single bitmap and hands it to the clipboard or a PNG file.
 * Render picks the best image it can get: the full-resolution local file, then the cached
 * thumbnail, then a procedural 1200×750 render. It passes that image to RenderCard, which draws
 * onto one DrawingVisual in a fixed order: background, shadow, clipped card, wallpaper, overlays,
 * then the white band. RenderCard then rasterizes the visual. The small Draw* helpers all build
 * text through DrawText or Measure, so text placement and widths use the same typeface and
 * culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PelsaTra.Engine;
using PelsaTra.Models;
using PelsaTra.Store;

namespace PelsaTra.Views
{
    /// <summary>
    /// "推荐" / share card generator: renders a wallpaper to a single composed image —
    /// a rounded "window" holding the wallpaper with a white info bar above it,
    /// carrying 麦壳壁纸's branding. Copied to the clipboard or saved as PNG.
    /// </summary>
    public static class ShareCardRenderer
    {
        /// <summary>
        /// Reuses the app's font fallback list, so card text matches the UI and CJK glyphs fall
        /// through to a family that has them.
        /// </summary>
        static readonly FontFamily UIFont = Theme.UIFont;

        public static BitmapSource Render(Wallpaper wallpaper, WallpaperLibrary library)
        {
            // Each fallback is tried only when the previous one returns null. FullResolutionImage
            // turns a missing path, a missing file or a load exception into null.
            var image = FullResolutionImage(wallpaper)
                        ?? WallpaperLibrary.LoadCachedThumbnail(wallpaper)
                        ?? WallpaperRenderer.Render(wallpaper, new Size(1200, 750));
            // If every source came back null, RenderCard throws on the null image. That exception,
            // like any other drawing failure, is caught here and reported as a null result.
            try
            {
                return RenderCard(wallpaper, image);
            }
            catch
            {
                return null;
            }
        }

        public static bool CopyToClipboard(Wallpaper wallpaper, WallpaperLibrary library)
        {
            // Both public entry points share Render, so a failed render is reported as false
            // rather than as an exception.
            var bmp = Render(wallpaper, library);
            if (bmp == null) return false;
            // Any exception from the clipboard call is turned into false.
            try { Clipboard.SetImage(bmp); return true; } catch { return false; }
        }

        public static bool SaveToFile(Wallpaper wallpaper, WallpaperLibrary library, string path)
        {
            var bmp = Render(wallpaper, library);
            if (bmp == null) return false;
            try
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));
                // File.Create creates the file or truncates an existing one. The using block
                // closes the stream even when encoding throws, and that failure is then reported
                // as false.
                using (var stream = File.Create(path)) { encoder.Save(stream); }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Composes the card: a white band on top holding the software icon, name and a
        /// stats row, with the wallpaper below it carrying the title, subtitle and badge.
        /// </summary>
        static BitmapSource RenderCard(Wallpaper wallpaper, BitmapSource source)
        {
            // The scale factor caps the image at 1136 wide and 1080 tall. Math.Max(…, 1) prevents
            // division by zero on a zero-size source. Example: a 3840×2160 image gives min(1,
            // 0.2958, 0.5) = 0.2958, so the image is drawn 1136×639. An 800×600 image keeps scale
            // 1.
            int srcW = source.PixelWidth, srcH = source.PixelHeight;
            // Downscale large images (never upscale) to fit within 1136×1080.
            double scale = Math.Min(1.0, Math.Min(1136.0 / Math.Max(srcW, 1), 1080.0 / Math.Max(srcH, 1)));

            double cardWidth = Math.Round(srcW * scale);
            double imageHeight = Math.Round(srcH * scale);
            const double borderOuter = 32;     // light margin around the card
            const double footerHeight = 320;   // white info band, drawn above the wallpaper

            double contentWidth = cardWidth;
            // The card height is the image plus the 320-unit band. The bitmap adds a 32 margin on
            // every side. For the 1136×639 example this gives a 1200×1023 bitmap.
            double contentHeight = imageHeight + footerHeight;
            double width = contentWidth + borderOuter * 2;
            double height = contentHeight + borderOuter * 2;

            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                // Light background behind the card.
                dc.DrawRectangle(Solid(Color.FromRgb(237, 240, 245)), null, new Rect(0, 0, width, height));

                // Soft shadow under the card.
                var card = new Rect(borderOuter, borderOuter, cardWidth, contentHeight);
                // Six layers are drawn from widest to narrowest. The spread goes 35, 28 … 0 and
                // the alpha goes 7, 14 … 42. Each layer is shifted 12 down and its corner radius
                // grows with the spread. Because the layers overlap, the shadow darkens toward the
                // card and is heavier below it.
                for (int i = 5; i >= 0; i--)
                {
                    double spread = i * 7;
                    byte alpha = (byte)(7 * (6 - i));
                    dc.DrawRoundedRectangle(
                        Solid(Color.FromArgb(alpha, 0, 0, 0)), null,
                        new Rect(card.X - spread, card.Y - spread + 12, card.Width + spread * 2, card.Height + spread * 2),
                        48 + spread, 48 + spread);
                }

                // The card itself: rounded on all corners, info band on top,
                // wallpaper below.
                dc.DrawRoundedRectangle(Brushes.White, null, card, 48, 48);
                // Everything until the matching Pop is clipped to the card's 48-radius rounded
                // rectangle. This rounds the wallpaper's corners and keeps the vignette inside the
                // card.
                dc.PushClip(new RectangleGeometry(card, 48, 48));
                // The wallpaper starts below the band's 320 units. It is stretched into the scaled
                // size computed above.
                dc.DrawImage(source, new Rect(borderOuter, borderOuter + footerHeight, cardWidth, imageHeight));

                // A top-down darkening gradient over the lower part of the wallpaper.
                double vignetteHeight = Math.Min(imageHeight, 320);
                // The brush runs vertically from almost transparent to alpha 0x8C. It is laid over
                // the bottom of the image, at most 320 tall. The height never exceeds the image,
                // so the vignette never reaches into the band.
                var vignette = new LinearGradientBrush(new GradientStopCollection
                {
                    new GradientStop(Color.FromArgb(0x05, 0, 0, 0), 0),
                    new GradientStop(Color.FromArgb(0x8C, 0, 0, 0), 1),
                }, new Point(0, 0), new Point(0, 1));
                vignette.Freeze();
                dc.DrawRectangle(vignette, null,
                    new Rect(borderOuter, borderOuter + footerHeight + imageHeight - vignetteHeight, cardWidth, vignetteHeight));

                string badge = "wallpapers.example";
                double badgeSize = 24;
                double badgeTextWidth = Measure(badge, badgeSize, FontWeights.SemiBold).Width;
                double badgeWidth = badgeTextWidth + 56;
                double badgeHeight = 64;
                // The badge's right edge lands at width − 56, which is 24 inside the card's right
                // edge. Its text is centred in a box 56 wider than the text. Its top at 388 puts
                // it on the wallpaper, just below the band.
                var badgeRect = new Rect(width - borderOuter - 40 - badgeTextWidth - 40, 388, badgeWidth, badgeHeight);

                // The title starts at x = 88. This limit makes it end at least 20 units before the
                // badge's left edge.
                double titleMaxWidth = badgeRect.X - borderOuter - 76;
                // The y values passed here and to DrawText are the top of the text box, because
                // DrawingContext.DrawText places text by its top-left corner. Title and subtitle
                // therefore sit on the wallpaper, below the band ending at 352.
                DrawTitleFitted(dc, wallpaper.LocalizedTitle, maxSize: 60, minSize: 34, x: 88, baselineY: 460, maxWidth: titleMaxWidth);
                string subtitle = L10n.Tr("我发现了一张好看的壁纸，你也来下载体验吧！", "A wallpaper I found — come try it!");
                // The generic line is replaced by "category · first tag" only when a first tag
                // exists and is non-empty.
                if (wallpaper.LocalizedTags.FirstOrDefault() is { } firstTag && firstTag.Length > 0)
                    subtitle = $"{wallpaper.LocalizedCategoryDisplay} · {L10n.Tr(firstTag, firstTag)}";
                DrawText(dc, subtitle, 24, FontWeights.Regular, 88, 416, Color.FromArgb(0xD9, 255, 255, 255), TextAlignment.Left);
                DrawPill(dc, badgeRect, badge, badgeSize);
                // The white band is painted after the wallpaper layers, inside the clip, so its
                // top corners come out rounded.
                dc.DrawRectangle(Brushes.White, null, new Rect(borderOuter, borderOuter, cardWidth, footerHeight));

                // Brand and stats row inside the white band.
                double statSize = 40;
                // The 40-unit icon spans y 284–324, inside the band's bottom part. The brand text
                // is vertically centred against it with the same −14 offset the other helpers use.
                var iconRect = new Rect(72, 324 - statSize, statSize, statSize);
                DrawSoftwareIcon(dc, iconRect);
                DrawText(dc, "麦壳壁纸 SoldeLor", 22, FontWeights.SemiBold,
                    iconRect.Right + 14, iconRect.Y + iconRect.Height / 2 - 14, Color.FromRgb(20, 26, 41), TextAlignment.Left);

                // Shows "W×H" only when both dimensions are positive; otherwise it shows a dash.
                string resolution = wallpaper.PixelWidth is > 0 && wallpaper.PixelHeight is > 0
                    ? $"{wallpaper.PixelWidth}×{wallpaper.PixelHeight}"
                    : "—";
                var stats = new[]
                {
                    (wallpaper.Kind.Badge, L10n.Tr("类型", "Type"), StatIconKind.Photo),
                    (resolution, L10n.Tr("分辨率", "Resolution"), StatIconKind.Aspect),
                    (wallpaper.Category.DisplayName(), L10n.Tr("分类", "Category"), StatIconKind.Tag),
                };
                // The band is split into three equal cells and each stat is centred in its cell.
                // With cardWidth 1136, cellWidth is 378.7 and the centres are x ≈ 221, 600 and
                // 979. Top to bottom, each cell shows the gray label at 94, the value at 126, and
                // the icon circle centred at 172.
                double cellWidth = cardWidth / 3;
                for (int i = 0; i < stats.Length; i++)
                {
                    double cx = borderOuter + cellWidth * (i + 0.5);
                    DrawStatIcon(dc, new Point(cx, 172), stats[i].Item3);
                    DrawText(dc, stats[i].Item1, 22, FontWeights.SemiBold, cx, 126, Color.FromRgb(20, 26, 41), TextAlignment.Center);
                    DrawText(dc, stats[i].Item2, 17, FontWeights.Regular, cx, 94, Color.FromRgb(138, 148, 163), TextAlignment.Center);
                }

                // Pops the card clip pushed before the wallpaper was drawn. The Push and Pop calls
                // must stay balanced.
                dc.Pop();
            }

            // At 96 DPI one drawing unit is one pixel. Ceiling makes sure the fractional edge is
            // not cut off. Freezing the bitmap lets the clipboard and encoder use it from any
            // thread.
            var rtb = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
            rtb.Render(visual);
            rtb.Freeze();
            return rtb;
        }

        /// <summary>Draws the rounded-square software icon with its pink-violet-cyan gradient.</summary>
        static void DrawSoftwareIcon(DrawingContext dc, Rect rect)
        {
            // The corner radius is 24% of the width, so the icon keeps its shape at any size.
            dc.PushClip(new RectangleGeometry(rect, rect.Width * 0.24, rect.Width * 0.24));
            var gradient = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(Color.FromRgb(248, 87, 166), 0),
                new GradientStop(Color.FromRgb(124, 92, 255), 0.55),
                new GradientStop(Color.FromRgb(42, 199, 224), 1),
            }, new Point(0, 0), new Point(1, 1));
            gradient.Freeze();
            dc.DrawRectangle(gradient, null, rect);
            // A 40-wide icon, as on the card, takes the 22-point glyph. Only icons wider than 44
            // use 28.
            DrawText(dc, "麦", rect.Width > 44 ? 28 : 22, FontWeights.Bold, rect.X + rect.Width / 2, rect.Y + rect.Height / 2 - 14, Colors.White, TextAlignment.Center);
            dc.Pop();
            // The outline is drawn after Pop, so the stroke's outer half is not cut off by the
            // clip.
            dc.DrawRoundedRectangle(null, new Pen(Solid(Color.FromArgb(89, 255, 255, 255)), 1.5), rect, rect.Width * 0.24, rect.Width * 0.24);
        }

        /// <summary>Draws a filled, fully-rounded pill containing white semibold text — the badge style.</summary>
        static void DrawPill(DrawingContext dc, Rect rect, string text, double fontSize)
        {
            // A corner radius of half the height makes both ends full semicircles. The translucent
            // white fill lets the wallpaper show through.
            dc.DrawRoundedRectangle(Solid(Color.FromArgb(77, 255, 255, 255)), null, rect, rect.Height / 2, rect.Height / 2);
            DrawText(dc, text, fontSize, FontWeights.SemiBold, rect.X + rect.Width / 2, rect.Y + rect.Height / 2 - 14, Colors.White, TextAlignment.Center);
        }

        /// <summary>The stat row's per-cell glyph (type / resolution / category), stroked gray.</summary>
        static void DrawStatIcon(DrawingContext dc, Point center, StatIconKind kind)
        {
            // Every glyph is drawn inside roughly ±12 of the centre, well within this 27-radius
            // disc.
            const double r = 27;
            dc.DrawEllipse(Solid(Color.FromRgb(242, 244, 248)), null, center, r, r);
            var pen = new Pen(Solid(Color.FromRgb(138, 148, 163)), 2.2);
            pen.Freeze();
            switch (kind)
            {
                case StatIconKind.Photo:
                    dc.DrawRoundedRectangle(null, pen, new Rect(center.X - 12, center.Y - 10, 24, 20), 4, 4);
                    dc.DrawEllipse(null, pen, new Point(center.X - 3, center.Y - 3), 3.2, 3.2);
                    dc.DrawLine(pen, new Point(center.X - 12, center.Y + 7), new Point(center.X + 2, center.Y - 1));
                    dc.DrawLine(pen, new Point(center.X + 2, center.Y - 1), new Point(center.X + 12, center.Y + 7));
                    break;
                case StatIconKind.Aspect:
                    dc.DrawLine(pen, new Point(center.X - 11, center.Y - 8), new Point(center.X - 11, center.Y - 2));
                    dc.DrawLine(pen, new Point(center.X - 11, center.Y - 8), new Point(center.X - 5, center.Y - 8));
                    dc.DrawLine(pen, new Point(center.X + 11, center.Y + 8), new Point(center.X + 11, center.Y + 2));
                    dc.DrawLine(pen, new Point(center.X + 11, center.Y + 8), new Point(center.X + 5, center.Y + 8));
                    dc.DrawLine(pen, new Point(center.X - 9, center.Y + 9), new Point(center.X + 9, center.Y - 9));
                    break;
                case StatIconKind.Tag:
                    var tag = new StreamGeometry();
                    using (var g = tag.Open())
                    {
                        // The tag outline is closed and is only stroked, because DrawGeometry gets
                        // a null fill.
                        g.BeginFigure(new Point(center.X - 10, center.Y - 8), true, true);
                        g.LineTo(new Point(center.X + 2, center.Y - 8), true, false);
                        g.LineTo(new Point(center.X + 10, center.Y), true, false);
                        g.LineTo(new Point(center.X + 2, center.Y + 8), true, false);
                        g.LineTo(new Point(center.X - 10, center.Y + 8), true, false);
                    }
                    tag.Freeze();
                    dc.DrawGeometry(null, pen, tag);
                    dc.DrawEllipse(null, pen, new Point(center.X - 5, center.Y), 2.2, 2.2);
                    break;
            }
        }

        /// <summary>Draws the title in the largest size (up to <paramref name="maxSize"/>) that fits within <paramref name="maxWidth"/>.</summary>
        static void DrawTitleFitted(DrawingContext dc, string text, double maxSize, double minSize,
            double x, double baselineY, double maxWidth)
        {
            double size = maxSize;
            // The size steps down by 2 until the heavy-weight text fits. The loop stops at minSize
            // without measuring it, so the minimum is drawn even if it is still wider than
            // maxWidth. With 60 and 34, the sizes tried are 60, 58 … 36.
            for (; size > minSize; size -= 2)
            {
                if (Measure(text, size, FontWeights.Heavy).Width <= maxWidth) break;
            }
            DrawText(dc, text, size, FontWeights.Heavy, x, baselineY, Colors.White, TextAlignment.Left);
        }

        static void DrawText(DrawingContext dc, string text, double size, FontWeight weight, double x, double y, Color color,
            TextAlignment alignment)
        {
            var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(UIFont, FontStyles.Normal, weight, FontStretches.Normal), size, Solid(color), 1.0);
            // Only Center shifts the x by half the measured width. Any other alignment treats x as
            // the left edge.
            double drawX = alignment == TextAlignment.Center ? x - formatted.Width / 2 : x;
            dc.DrawText(formatted, new Point(drawX, y));
        }

        /// <summary>
        /// Returns text built the same way as DrawText, so widths measured here match what is
        /// drawn. The brush does not affect layout.
        /// </summary>
        static FormattedText Measure(string text, double size, FontWeight weight) =>
            new(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(UIFont, FontStyles.Normal, weight, FontStretches.Normal), size, Brushes.Black, 1.0);

        /// <summary>
        /// Frozen brushes are immutable and can be shared across threads. The finished bitmap is
        /// frozen, and every brush here is frozen too.
        /// </summary>
        static SolidColorBrush Solid(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>Loads the wallpaper's source image at full resolution (no downsampling) — used for share cards.</summary>
        static BitmapSource FullResolutionImage(Wallpaper wallpaper)
        {
            var path = wallpaper.Kind.LocalFilePath;
            // Kinds without a local file report no path, so the caller falls through to the
            // thumbnail.
            if (path == null) return null;
            try
            {
                if (!File.Exists(path)) return null;
                return WallpaperLibrary.LoadImageWithoutLock(path);
            }
            catch { return null; }
        }

        enum StatIconKind { Photo, Aspect, Tag }
    }
}
