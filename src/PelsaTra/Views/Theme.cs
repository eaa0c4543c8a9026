/*
 * Provides shared look-and-feel helpers for the app's views. These cover light/dark switching
 * through WPF-UI's ApplicationThemeManager, brush lookup and dynamic resource binding, icon
 * construction, and loading of embedded image assets. It also has a fade-and-slide entrance
 * animation and rounded clipping that follows an element's size. Failures in theme switching and
 * asset loading are swallowed, so callers receive nothing or null instead of an exception.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using PelsaTra.Models;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace PelsaTra.Views
{
    /// <summary>
    /// 应用主题：用 WPF-UI 的 Wpf.Ui.Appearance.ApplicationThemeManager 负责
    /// Light/Dark 切换（亮色暗色 token 由 WPF-UI 的 Theme.xaml 给出），另外仅保留
    /// 公共资源键大多数现有 XAML 依赖的 <see cref="Res"/> 辅助查找、
    /// <see cref="Icon"/> 图标工厂，淡入动画/圆角裁剪等助手。
    /// </summary>
    public static class Theme
    {
        /// <summary>
        /// WPF treats a comma-separated family name as a fallback list. Glyphs missing from the
        /// first family, such as CJK, come from the later ones.
        /// </summary>
        public static readonly FontFamily UIFont = new("Segoe UI Variable Text, Segoe UI, Microsoft YaHei UI");
        public static readonly FontFamily DisplayFont = new("Segoe UI Variable Display, Segoe UI, Microsoft YaHei UI");

        /// <summary>跟随 <see cref="ThemeMode"/> 切换应用亮/暗，并让 WPF-UI 文字等基础色随之更新。</summary>
        public static void ApplyAppTheme(ThemeMode mode)
        {
            try
            {
                // A failure here is swallowed, and the current theme stays in place.
                ApplicationThemeManager.Apply(mode.IsDark() ? ApplicationTheme.Dark : ApplicationTheme.Light, WindowBackdropType.Mica, updateAccent: true);
            }
            catch
            {
                // 忽略：在没有 WPF-UI 资源字典的环境下调用时不抛出。
            }
        }

        /// <summary>
        /// Returns null when there is no running Application, the key is missing, or the resource
        /// is not a Brush.
        /// </summary>
        public static Brush Res(string key) => Application.Current?.TryFindResource(key) as Brush;

        public static T Bind<T>(T element, DependencyProperty property, string key) where T : FrameworkElement
        {
            // A resource reference stays dynamic, so the property follows the theme dictionary
            // when it changes. The element is returned so the call can be chained.
            element.SetResourceReference(property, key);
            return element;
        }

        public static SymbolIcon Icon(SymbolRegular symbol, double size = 16, bool filled = false)
        {
            return new SymbolIcon { Symbol = symbol, FontSize = size, Filled = filled, VerticalAlignment = VerticalAlignment.Center };
        }
        /// <summary>App icon for window chrome.</summary>
        public static ImageSource AppIcon()
        {
            return LoadAsset("app-icon.png");
        }

        /// <summary>Branded horizontal wordmark for hero areas.</summary>
        public static ImageSource Wordmark()
        {
            return LoadAsset("wordmark.png");
        }

        static ImageSource LoadAsset(string fileName)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Assets are looked up by manifest resource name, so the file must be embedded
                // under this namespace prefix. A missing resource yields null.
                var resource = "PelsaTra.Assets." + fileName;
                using var stream = assembly.GetManifestResourceStream(resource);
                if (stream == null) return null;
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit. This is needed because the using
                // statement disposes the stream when the method returns.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                // Freezing makes the image shareable across threads. Any decode failure returns
                // null.
                image.Freeze();
                return image;
            }
            catch
            {
                return null;
            }
        }

        public static void FadeIn(FrameworkElement element, double delayMs = 0, double durationMs = 260)
        {
            // The element is hidden and shifted 10 down straight away, so it stays invisible
            // during the delay. Its RenderTransform is replaced.
            element.Opacity = 0;
            var translate = new TranslateTransform(0, 10);
            element.RenderTransform = translate;
            element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(durationMs))
            {
                BeginTime = TimeSpan.FromMilliseconds(delayMs),
            });
            // Opacity and the slide share the same delay and duration, so the element rises 10
            // units as it fades in.
            translate.BeginAnimation(
                System.Windows.Media.TranslateTransform.YProperty,
                new DoubleAnimation(10, 0, TimeSpan.FromMilliseconds(durationMs))
                {
                    BeginTime = TimeSpan.FromMilliseconds(delayMs)
                });
        }

        public static void SetRoundedClip(FrameworkElement element, double radius, bool topOnly = false)
        {
            // The clip is rebuilt on every resize so it tracks the element's current size. Each
            // call adds another handler.
            element.SizeChanged += (_, _) => ApplyRoundedClip(element, radius, topOnly);
            // If the element has already been laid out, the clip is applied now instead of waiting
            // for the next resize.
            if (element.ActualWidth > 0) ApplyRoundedClip(element, radius, topOnly);
        }

        static void ApplyRoundedClip(FrameworkElement element, double radius, bool topOnly)
        {
            var width = element.ActualWidth;
            var height = element.ActualHeight;
            // A zero-size element gets no clip. It is handled on a later SizeChanged.
            if (width <= 0 || height <= 0) return;
            if (!topOnly)
            {
                element.Clip = new RectangleGeometry(new Rect(0, 0, width, height), radius, radius);
                return;
            }

            var geometry = new PathGeometry();
            // For the top-only case, the figure starts at the bottom-left and goes up to the first
            // corner. It arcs clockwise through both top corners, then runs down the right side.
            // Closing the figure leaves the bottom corners square. Example: width 200, height 100,
            // radius 8 goes (0,100)→(0,8)↷(8,0)→(192,0)↷(200,8)→(200,100).
            var figure = new PathFigure { StartPoint = new Point(0, height) };
            figure.Segments.Add(new LineSegment(new Point(0, radius), true));
            figure.Segments.Add(new ArcSegment(new Point(radius, 0), new Size(radius, radius), 0, false, SweepDirection.Clockwise, true));
            figure.Segments.Add(new LineSegment(new Point(width - radius, 0), true));
            figure.Segments.Add(new ArcSegment(new Point(width, radius), new Size(radius, radius), 0, false, SweepDirection.Clockwise, true));
            figure.Segments.Add(new LineSegment(new Point(width, height), true));
            figure.IsClosed = true;
            geometry.Figures.Add(figure);
            element.Clip = geometry;
        }
    }
}
