using PelsaTra.Engine;
using PelsaTra.Models;
using PelsaTra.Services;
using Xunit;

namespace PelsaTra.Tests;

public class EngineTests
{
    private readonly List<(string Path, WallpaperScalingMode Mode)> _desktop = new();

    private DesktopWallpaperEngine NewEngine(TestStore store) =>
        new(store.Settings, (path, mode) => { _desktop.Add((path, mode)); return true; });

    [Fact]
    public void ApplyingAnImportedPictureHandsTheDesktopItsPathAndScalingMode()
    {
        using var store = new TestStore();
        var library = store.NewLibrary();
        var picture = library.ImportLocalImage(store.MakeFile("lake.png"))!;
        var engine = NewEngine(store);
        engine.ScalingMode = WallpaperScalingMode.Center;
        var changed = new List<Wallpaper>();
        engine.ActiveWallpaperChanged += changed.Add;

        Assert.True(engine.Apply(picture));

        Assert.Equal((picture.Kind.LocalFilePath!, WallpaperScalingMode.Center), _desktop[^1]);
        Assert.Same(picture, Assert.Single(changed));
        Assert.Same(picture, engine.ActiveWallpaper);
    }

    [Fact]
    public void ARemotePictureNotYetDownloadedIsNotApplied()
    {
        using var store = new TestStore();
        store.CacheManifest(new { id = "forest", title = "林", category = "Nature", file = "images/forest.png" });
        var remote = store.NewLibrary().CatalogWallpapers.Single();
        var engine = NewEngine(store);

        Assert.False(engine.Apply(remote));
        Assert.Empty(_desktop);
        Assert.Null(engine.ActiveWallpaper);
    }

    [Fact]
    public void RotateNowWalksTheLocalWallpapersAndWraps()
    {
        using var store = new TestStore();
        store.CacheManifest(new { id = "forest", title = "林", category = "Nature", file = "images/forest.png" });
        var library = store.NewLibrary();
        var rotation = new RotationService(library, NewEngine(store));
        rotation.RotateNow();
        Assert.Empty(_desktop);

        var pictures = new[] { "a.png", "b.jpg", "c.tiff" }.Select(name => library.ImportLocalImage(store.MakeFile(name))!).ToList();
        var seen = new List<string?>();
        for (int i = 0; i < 4; i++)
        {
            rotation.RotateNow();
            seen.Add(library.CurrentWallpaper?.Id);
        }

        Assert.Equal([pictures[0].Id, pictures[1].Id, pictures[2].Id, pictures[0].Id], seen);
        Assert.Equal(pictures[0].Kind.LocalFilePath, _desktop[^1].Path);
    }
}
