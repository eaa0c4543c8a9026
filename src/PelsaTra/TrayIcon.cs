/*
 * Shows a notification-area icon for the WPF application, with a menu and a double-click that open
 * the main window, advance the wallpaper rotation or shut the app down. Nothing appears until
 * Initialize runs; it builds the icon and subscribes to UserPreferenceChanged, whose handler swaps
 * in a freshly drawn icon only when the registry light-theme value flips. DrawIcon loads an
 * embedded PNG and falls back to a painted circle. Each icon it returns is a clone, so the
 * temporary GDI handle can be destroyed at once. Exit and Dispose both unsubscribe and dispose the
 * notify icon.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;
using WinForms = System.Windows.Forms;

namespace PelsaTra;

/// <summary>
/// System tray icon with context menu; the icon is redrawn when the taskbar theme changes.
/// </summary>
public sealed class TrayIcon : IDisposable
{
    private WinForms.NotifyIcon? _notifyIcon;
    /// <summary>
    /// Static and set once at type initialization, so every instance compares against the same
    /// last-seen theme value.
    /// </summary>
    private static bool _lastTaskbarLight = IsTaskbarLight();

    public void Initialize()
    {
        // Initial icon
        var icon = DrawIcon();
        _notifyIcon = new WinForms.NotifyIcon
        {
            Icon = icon,
            Text = "麦壳壁纸 MaiKer",
            Visible = true
        };

        _notifyIcon.ContextMenuStrip = new WinForms.ContextMenuStrip();
        _notifyIcon.ContextMenuStrip.Items.Add("打开主窗口", null, (_, _) => ShowMainWindow());
        // Shared may be null, in which case the menu item does nothing.
        _notifyIcon.ContextMenuStrip.Items.Add("下一张壁纸", null, (_, _) => PelsaTra.Services.RotationService.Shared?.RotateNow());
        _notifyIcon.ContextMenuStrip.Items.Add(new WinForms.ToolStripSeparator());
        _notifyIcon.ContextMenuStrip.Items.Add("退出", null, (_, _) => Exit());

        _notifyIcon.DoubleClick += (_, _) => ShowMainWindow();

        // Listen for taskbar theme changes
        Microsoft.Win32.SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
    }

    private void OnUserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
    {
        try
        {
            // Preference events can arrive before Initialize or after disposal; with no icon there
            // is nothing to redraw.
            if (_notifyIcon == null) return;
            var isLight = IsTaskbarLight();
            if (isLight != _lastTaskbarLight)
            {
                _lastTaskbarLight = isLight;
                // Keeps the previous icon and disposes it only after the replacement is assigned,
                // so the tray never holds a disposed icon.
                var old = _notifyIcon.Icon;
                _notifyIcon.Icon = DrawIcon();
                old?.Dispose();
            }
        }
        catch { }
    }

    private static bool IsTaskbarLight()
    {
        try
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
            // AppsUseLightTheme is read as a DWORD; a missing key, missing value or non-int value
            // falls through to the light default below.
            var value = key?.GetValue("AppsUseLightTheme");
            if (value is int intVal)
                return intVal != 0; // 1 = light mode
        }
        catch { }
        // Default: assume light mode
        return true;
    }

    private void ShowMainWindow()
    {
        var wnd = System.Windows.Application.Current.MainWindow;
        if (wnd == null) return;
        // Show, then restore from minimized, then Activate, so a hidden or minimized window comes
        // to the front in normal size.
        wnd.Show();
        wnd.WindowState = System.Windows.WindowState.Normal;
        wnd.Activate();
    }

    private void Exit()
    {
        // SystemEvents is static and keeps the handler alive, so it is detached before shutdown.
        Microsoft.Win32.SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
        _notifyIcon?.Dispose();
        System.Windows.Application.Current.Shutdown();
    }

    // MARK: - GDI icon

    private static System.Drawing.Icon DrawIcon()
    {
        try
        {
            using var stream = System.Reflection.Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("PelsaTra.Assets.app-icon.png");
            if (stream != null)
            {
                using var bitmap = new System.Drawing.Bitmap(stream);
                // The Bitmap(Image, Size) constructor scales the embedded image to 32x32 whatever
                // its source size.
                using var resized = new System.Drawing.Bitmap(bitmap, new System.Drawing.Size(32, 32));
                var hIcon = resized.GetHicon();
                try
                {
                    // Icon.FromHandle does not own the handle, so the clone gives an icon that
                    // survives the DestroyIcon call in finally.
                    return (System.Drawing.Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
                }
                finally
                {
                    // Runs whether or not the clone succeeds, releasing the handle GetHicon
                    // created.
                    DestroyIcon(hIcon);
                }
            }
        }
        catch { }

        // Fallback: draw 32x32 circle icon
        return FallbackIcon();
    }

    private static System.Drawing.Icon FallbackIcon()
    {
        using var bitmap = new System.Drawing.Bitmap(32, 32);
        using (var g = System.Drawing.Graphics.FromImage(bitmap))
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // A 2-pixel inset gives a 28x28 circle centred in the 32x32 bitmap.
            var rect = new System.Drawing.Rectangle(2, 2, 28, 28);
            using var pinkBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(248, 87, 166));
            g.FillEllipse(pinkBrush, rect);
            using var font = new System.Drawing.Font("Microsoft YaHei", 10f, System.Drawing.FontStyle.Bold);
            using var whiteBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
            var sf = new System.Drawing.StringFormat { Alignment = System.Drawing.StringAlignment.Center, LineAlignment = System.Drawing.StringAlignment.Center };
            // The string is drawn into the same 28x28 rectangle the circle uses, so the centre
            // alignments put the glyph in the middle of the circle.
            g.DrawString("麦", font, whiteBrush, new System.Drawing.RectangleF(2, 2, 28, 28), sf);
        }
        var hIcon = bitmap.GetHicon();
        try
        {
            return (System.Drawing.Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
        }
        finally
        {
            DestroyIcon(hIcon);
        }
    }

    /// <summary>
    /// Frees icon handles created by GetHicon.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool DestroyIcon(IntPtr hIcon);

    /// <summary>
    /// Unlike Exit, this does not shut the application down.
    /// </summary>
    public void Dispose()
    {
        Microsoft.Win32.SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
        _notifyIcon?.Dispose();
    }
}
