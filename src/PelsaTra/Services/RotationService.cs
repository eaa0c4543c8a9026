/*
 * Walks the library's list and records the new wallpaper as current only when the engine applies
 * it.
 */
using System.IO;
using PelsaTra.Engine;
using PelsaTra.Store;

namespace PelsaTra.Services;

/// <summary>托盘「下一张壁纸」：在无需下载的壁纸间按库中顺序轮换。</summary>
public sealed class RotationService
{
    public static RotationService? Shared { get; set; }

    private readonly WallpaperLibrary _library;
    private readonly DesktopWallpaperEngine _engine;

    public RotationService(WallpaperLibrary library, DesktopWallpaperEngine engine)
    {
        _library = library;
        _engine = engine;
    }

    public void RotateNow()
    {
        // 导入的、已下载的与生成的壁纸。
        var local = _library.Wallpapers
            .Where(w => w.Kind.LocalFilePath is not { } path || File.Exists(path))
            .ToList();
        if (local.Count == 0) return;
        // If the current wallpaper is not in the filtered list, index is -1 and the first entry is
        // chosen. With 3 entries and index 2, (2+1)%3 wraps to 0.
        int index = local.FindIndex(w => w.Id == _library.CurrentWallpaper?.Id);
        var next = local[(index + 1) % local.Count];
        if (_engine.Apply(next)) _library.SetCurrent(next);
    }
}
