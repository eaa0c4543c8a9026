using System.Security.Cryptography;
using PelsaTra.Models;
using PelsaTra.Store;
using Xunit;

namespace PelsaTra.Tests;

public class StoreTests
{
    private static object Picture(string id, string category, params string[] tags) => new
    {
        id, title = id, category, tags, width = 1920, height = 1080,
        file = $"images/{id}.png", thumbnail = $"thumbs/{id}.png", version = "1"
    };

    [Fact]
    public async Task RefreshFillsTheCatalogAndANewLibraryShowsTheCachedOneWithoutTheServer()
    {
        using var store = new TestStore();
        store.SetManifest(
            Picture("forest", "Nature", "自然", "精选"),
            Picture("street", "City", "城市"),
            new { id = "aurora", title = "极光", category = "Abstract", gradient = "Aurora" },
            new { id = "peaks", title = "层峦", category = "Minimal", geometry = "Peaks" },
            new { id = "escape", title = "越界", category = "City", file = "../secret.png" });
        store.Files["thumbs/forest.png"] = [1, 2, 3];
        var library = store.NewLibrary();
        var landed = new List<string>();
        library.ThumbnailCacheUpdated += landed.Add;

        await library.RefreshRemoteAsync();

        Assert.Equal(["forest", "street", "aurora", "peaks"], library.CatalogWallpapers.Select(w => w.Id));
        Assert.Equal("forest", Assert.Single(library.WallpapersIn(WallpaperCategory.Featured)).Id);
        Assert.Equal("street", Assert.Single(library.WallpapersIn(WallpaperCategory.City)).Id);
        Assert.IsType<StillGeometryKind>(library.WallpapersIn(WallpaperCategory.Minimal).Single().Kind);
        Assert.Null(library.DownloadStateFor(library.CatalogWallpapers[2]));
        Assert.EndsWith("/store/thumbs/forest.png?v=1", Assert.Single(landed));

        store.StopServer();
        var offline = store.NewLibrary();
        Assert.Equal(4, offline.CatalogWallpapers.Count);
        await offline.RefreshRemoteAsync();
        Assert.Equal(4, offline.CatalogWallpapers.Count);
    }

    [Fact]
    public async Task DownloadReportsProgressAndEndsDownloaded()
    {
        using var store = new TestStore();
        byte[] picture = RandomNumberGenerator.GetBytes(300_000);
        store.SetManifest(new
        {
            id = "forest", title = "林", category = "Nature", file = "images/forest.png",
            sha256 = Convert.ToHexString(SHA256.HashData(picture))
        });
        store.Files["images/forest.png"] = picture;
        var library = store.NewLibrary();
        await library.RefreshRemoteAsync();
        var wallpaper = library.CatalogWallpapers.Single();
        var states = new List<RemoteDownloadState?>();
        var progress = new List<DownloadProgressInfo>();
        library.DownloadStateChanged += _ => states.Add(library.DownloadStateFor(wallpaper));
        library.DownloadProgressChanged += (_, info) => progress.Add(info);

        Assert.True(await library.DownloadAsync(wallpaper));

        Assert.Equal([RemoteDownloadState.Downloading, RemoteDownloadState.Downloaded], states);
        Assert.True(progress.Count > 2);
        Assert.All(progress, info => Assert.Equal(picture.Length, info.TotalBytes));
        Assert.Equal(1, progress[^1].Progress);
        Assert.Equal(picture.Length, progress[^1].DownloadedBytes);
        Assert.Equal(picture, File.ReadAllBytes(wallpaper.Kind.LocalFilePath!));
        Assert.Same(wallpaper, Assert.Single(library.DownloadedWallpapers));
    }

    [Fact]
    public async Task AMissingFileOrAShaMismatchEndsFailed()
    {
        using var store = new TestStore();
        store.SetManifest(
            new { id = "missing", title = "缺", category = "City", file = "images/missing.png" },
            new { id = "tampered", title = "改", category = "City", file = "images/tampered.png", sha256 = new string('0', 64) });
        store.Files["images/tampered.png"] = [1, 2, 3];
        var library = store.NewLibrary();
        await library.RefreshRemoteAsync();

        foreach (var wallpaper in library.CatalogWallpapers)
        {
            Assert.False(await library.DownloadAsync(wallpaper));
            Assert.Equal(RemoteDownloadState.Failed, library.DownloadStateFor(wallpaper));
            Assert.False(File.Exists(wallpaper.Kind.LocalFilePath));
        }
        Assert.Empty(library.DownloadedWallpapers);
        Assert.Empty(Directory.GetFiles(Path.Combine(store.DataDirectory, "remote"), "*.part"));
    }

    [Fact]
    public void FavouritesCurrentAndImportsSurviveANewLibrary()
    {
        using var store = new TestStore();
        var library = store.NewLibrary();
        string source = store.MakeFile("Lake.JPG");

        var imported = library.ImportLocalImage(source)!;
        library.ToggleFavorite(imported);
        library.SetCurrent(imported);
        File.Delete(source);

        var reopened = store.NewLibrary();
        var custom = Assert.Single(reopened.CustomWallpapers);
        Assert.True(custom.IsCustom);
        Assert.Equal("Lake", custom.Title);
        Assert.True(File.Exists(custom.Kind.LocalFilePath));
        Assert.Equal(imported.Id, Assert.Single(reopened.FavoriteWallpapers).Id);
        Assert.Equal(imported.Id, reopened.CurrentWallpaper?.Id);

        reopened.ToggleFavorite(custom);
        Assert.Empty(store.NewLibrary().FavoriteWallpapers);
        Assert.Null(reopened.ImportLocalImage(store.MakeFile("anim.gif")));
        Assert.Null(reopened.ImportLocalImage(Path.Combine(store.DataDirectory, "absent.png")));
    }

    [Fact]
    public void ResolutionLabels()
    {
        using var store = new TestStore();
        var library = store.NewLibrary();
        Wallpaper Sized(int? width, int? height) => new() { Id = "x", Title = "x", Kind = new StillImageKind("x.png"), PixelWidth = width, PixelHeight = height };

        Assert.Equal("4K", library.ResolutionLabelFor(new Wallpaper { Id = "g", Title = "g", Kind = new StillGradientKind(GradientTheme.Ocean) }));
        Assert.Equal("4K", library.ResolutionLabelFor(Sized(2160, 3840)));
        Assert.Equal("2K", library.ResolutionLabelFor(Sized(2560, 1440)));
        Assert.Equal("1080P", library.ResolutionLabelFor(Sized(1920, 1080)));
        Assert.Equal("1280×720", library.ResolutionLabelFor(Sized(1280, 720)));
        Assert.Equal("—", library.ResolutionLabelFor(Sized(null, null)));
    }
}
