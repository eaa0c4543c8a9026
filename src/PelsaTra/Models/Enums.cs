namespace PelsaTra.Models;

// MARK: - Language

public enum AppLanguage
{
    /// <summary>
    /// This is the zero value, so a default AppLanguage follows the system.
    /// </summary>
    FollowSystem,
    Chinese,
    English
}

// MARK: - Mode

public enum ThemeMode
{
    Light,
    Dark
}

// MARK: - Categories

public enum WallpaperCategory
{
    Featured,
    Nature,
    City,
    Anime,
    People,
    Minimal,
    Abstract
}

// MARK: - Gradient & geometry themes

public enum GradientTheme
{
    Sunset,
    Aurora,
    Ocean,
    Lavender,
    Mint,
    Graphite,
    Dusk,
    Candy
}

public enum GeometryStyle
{
    Peaks,
    Dots,
    Waves
}

// MARK: - Scaling

public enum WallpaperScalingMode
{
    Fill,
    Fit,
    Stretch,
    Center
}

// MARK: - Remote downloads

public enum RemoteDownloadState
{
    /// <summary>
    /// This is the zero value, so a default state means not downloaded.
    /// </summary>
    NotDownloaded,
    Downloading,
    Downloaded,
    Failed
}
