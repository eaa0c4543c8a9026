/*
 * Extension helpers give the category enum its Chinese and English display names, map each
 * gradient theme to its colour stops, and test the theme mode for dark.
 */
using System.Windows.Media;

namespace PelsaTra.Models;

/// <summary>
/// ThemeCategories is built once, in the enum's declared order, with Featured removed, so any new
/// enum member also becomes a theme category.
/// </summary>
public static class WallpaperCategoryExtensions
{
    /// <summary>「精选」之后的主题分类，按顺序。</summary>
    public static IReadOnlyList<WallpaperCategory> ThemeCategories { get; } =
        Enum.GetValues<WallpaperCategory>().Where(c => c != WallpaperCategory.Featured).ToArray();

    /// <summary>
    /// Any member without its own arm shows the abstract label.
    /// </summary>
    public static string DisplayName(this WallpaperCategory category) => category switch
    {
        WallpaperCategory.Featured => "精选",
        WallpaperCategory.Nature => "自然",
        WallpaperCategory.City => "城市",
        WallpaperCategory.Anime => "动漫",
        WallpaperCategory.People => "人物",
        WallpaperCategory.Minimal => "极简",
        _ => "抽象"
    };

    /// <summary>
    /// The English name is the enum identifier itself; for example, City gives "City".
    /// </summary>
    public static string EnglishName(this WallpaperCategory category) => category.ToString();
}

public static class GradientThemeExtensions
{
    /// <summary>
    /// A new array is built on each call. The first four themes have three stops, Mint, Graphite
    /// and Dusk have two, and any other theme gets the three-stop fallback.
    /// </summary>
    public static Color[] Colors(this GradientTheme theme) => theme switch
    {
        GradientTheme.Sunset => [Color.FromRgb(255, 94, 98), Color.FromRgb(255, 153, 102), Color.FromRgb(255, 204, 112)],
        GradientTheme.Aurora => [Color.FromRgb(17, 153, 142), Color.FromRgb(56, 239, 125), Color.FromRgb(124, 92, 255)],
        GradientTheme.Ocean => [Color.FromRgb(0, 82, 212), Color.FromRgb(67, 100, 247), Color.FromRgb(111, 177, 252)],
        GradientTheme.Lavender => [Color.FromRgb(142, 84, 233), Color.FromRgb(190, 147, 253), Color.FromRgb(233, 216, 255)],
        GradientTheme.Mint => [Color.FromRgb(0, 176, 155), Color.FromRgb(150, 201, 61)],
        GradientTheme.Graphite => [Color.FromRgb(35, 37, 38), Color.FromRgb(65, 67, 69)],
        GradientTheme.Dusk => [Color.FromRgb(44, 62, 80), Color.FromRgb(253, 116, 108)],
        _ => [Color.FromRgb(248, 87, 166), Color.FromRgb(255, 88, 88), Color.FromRgb(255, 200, 120)]
    };
}

public static class ThemeModeExtensions
{
    public static bool IsDark(this ThemeMode mode) => mode == ThemeMode.Dark;
}
