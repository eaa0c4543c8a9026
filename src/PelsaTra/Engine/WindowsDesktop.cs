/*
 * Writes the chosen scaling style into the current user's desktop registry values. It then asks
 * Windows, through SystemParametersInfo, to set the path as wallpaper, saving it to the user
 * profile and broadcasting the change.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;
using PelsaTra.Models;

namespace PelsaTra.Engine;

/// <summary>Windows 桌面：写入缩放方式后通过 SystemParametersInfo 设置壁纸，返回系统是否接受。</summary>
public static class WindowsDesktop
{
    private const uint SPI_SETDESKWALLPAPER = 0x0014;
    private const uint SPIF_UPDATEINIFILE = 0x01;
    private const uint SPIF_SENDCHANGE = 0x02;

    public static bool SetWallpaper(string path, WallpaperScalingMode mode)
    {
        string style = mode switch
        {
            WallpaperScalingMode.Fit => "6",
            WallpaperScalingMode.Stretch => "2",
            WallpaperScalingMode.Center => "0",
            _ => "10" // Fill
        };
        // If the key cannot be opened, both registry writes are skipped and the wallpaper is still
        // set with whatever style is already stored.
        using (var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", writable: true))
        {
            key?.SetValue("WallpaperStyle", style);
            key?.SetValue("TileWallpaper", "0");
        }
        return SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, path, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool SystemParametersInfo(uint action, uint param, string value, uint flags);
}
