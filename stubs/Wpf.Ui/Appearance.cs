// Stand-in for WPF-UI (Wpf.Ui.Appearance): the light and dark theme resources the app reads.
using System.Windows;
using System.Windows.Media;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Appearance;

/// <summary>
/// Only Light and Dark exist here; WPF-UI's enum also has Unknown and HighContrast.
/// </summary>
public enum ApplicationTheme
{
    Light,
    Dark
}

public static class ApplicationThemeManager
{
    private static ResourceDictionary? _applied;

    /// <summary>Puts the light or dark set of theme resources into the application's resources.</summary>
    public static void Apply(ApplicationTheme theme, WindowBackdropType backdrop = WindowBackdropType.Mica, bool updateAccent = true)
    {
        // In this stub, backdrop and updateAccent are ignored, unlike WPF-UI, which also applies
        // the backdrop to windows and can update the accent colour.
        var app = Application.Current ?? throw new InvalidOperationException("No WPF application is running.");
        bool dark = theme == ApplicationTheme.Dark;
        var set = new ResourceDictionary
        {
            ["TextFillColorPrimaryBrush"] = Brush(dark ? "#FFFFFF" : "#1B1B1B"),
            ["TextFillColorSecondaryBrush"] = Brush(dark ? "#C8C8C8" : "#5F5F5F"),
            ["TextOnAccentFillColorPrimaryBrush"] = Brush(dark ? "#000000" : "#FFFFFF"),
            ["ApplicationBackgroundBrush"] = Brush(dark ? "#202020" : "#F3F3F3"),
            ["CardBackgroundFillColorDefaultBrush"] = Brush(dark ? "#2B2B2B" : "#FBFBFB"),
            ["CardBackgroundFillColorSecondaryBrush"] = Brush(dark ? "#323232" : "#F6F6F6"),
            ["CardStrokeColorDefaultBrush"] = Brush(dark ? "#1D1D1D" : "#E5E5E5"),
            ["ControlFillColorDefaultBrush"] = Brush(dark ? "#2D2D2D" : "#FBFBFB"),
            ["ControlFillColorSecondaryBrush"] = Brush(dark ? "#353535" : "#F3F3F3"),
            ["ControlStrokeColorDefaultBrush"] = Brush(dark ? "#3B3B3B" : "#E0E0E0"),
            ["AccentFillColorDefaultBrush"] = Brush(dark ? "#60CDFF" : "#005FB8"),
            ["SystemFillColorSuccessBrush"] = Brush(dark ? "#6CCB5F" : "#0F7B0F"),
            ["SystemFillColorCriticalBrush"] = Brush(dark ? "#FF99A4" : "#C42B1C"),
            ["ControlCornerRadius"] = new CornerRadius(4),
        };
        if (_applied != null) app.Resources.MergedDictionaries.Remove(_applied);
        app.Resources.MergedDictionaries.Add(set);
        _applied = set;
    }

    private static SolidColorBrush Brush(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }
}
