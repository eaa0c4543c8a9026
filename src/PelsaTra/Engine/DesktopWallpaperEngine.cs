/*
 * Turns a wallpaper into an image file path and passes it, with the scaling mode stored in
 * settings, to the delegate given at construction. A still image is used only if its local file
 * exists, and every other kind is rendered to a temporary file first. On success it records the
 * wallpaper as active and raises the change event. On failure the active wallpaper stays as it
 * was.
 */
using System.IO;
using System.Runtime.CompilerServices;
using PelsaTra.Models;
using PelsaTra.Store;

namespace PelsaTra.Engine;

/// <summary>把壁纸设到桌面：图片用其本地文件，渐变与几何先渲染为 PNG。</summary>
public sealed class DesktopWallpaperEngine
{
    private const string ScalingModeKey = "wallpaperScalingMode";
    private readonly AppSettings _settings;
    private readonly Func<string, WallpaperScalingMode, bool> _setDesktopWallpaper;

    /// <param name="setDesktopWallpaper">桌面宿主：把图片路径按缩放方式设为壁纸，返回是否成功（Windows 上为 <see cref="WindowsDesktop.SetWallpaper"/>）。</param>
    public DesktopWallpaperEngine(AppSettings settings, Func<string, WallpaperScalingMode, bool> setDesktopWallpaper)
    {
        _settings = settings;
        _setDesktopWallpaper = setDesktopWallpaper;
    }

    public Wallpaper? ActiveWallpaper { get; private set; }

    public event Action<Wallpaper>? ActiveWallpaperChanged;

    public WallpaperScalingMode ScalingMode
    {
        // This is read on every Apply, so a change made in settings takes effect on the next call.
        // Fill is used when nothing is stored.
        get => _settings.GetEnum(ScalingModeKey, WallpaperScalingMode.Fill);
        set => _settings.SetEnum(ScalingModeKey, value);
    }

    /// <summary>应用壁纸；尚未下载的云端图片不应用，桌面未接受也返回 false。</summary>
    public bool Apply(Wallpaper wallpaper)
    {
        string? path = wallpaper.Kind switch
        {
            StillImageKind image => File.Exists(image.Path) ? image.Path : null,
            _ => Render(wallpaper)
        };
        if (path is null || !_setDesktopWallpaper(path, ScalingMode)) return false;
        ActiveWallpaper = wallpaper;
        ActiveWallpaperChanged?.Invoke(wallpaper);
        return true;
    }

    // 单独成方法：只有生成类壁纸才加载 WPF 渲染器。
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Render(Wallpaper wallpaper) => WallpaperRenderer.RenderToTempFile(wallpaper);
}
