// Stand-in for WPF-UI's Button, TextBox and SymbolIcon; their looks are in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Wpf.Ui.Controls;

/// <summary>
/// Only three appearances exist here; WPF-UI's enum has more, such as Danger and Success.
/// </summary>
public enum ControlAppearance
{
    Primary,
    Secondary,
    Transparent
}

/// <summary>A button with an icon beside its content, filled by its appearance.</summary>
public class Button : System.Windows.Controls.Button
{
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(object), typeof(Button));

    public static readonly DependencyProperty AppearanceProperty = DependencyProperty.Register(
        nameof(Appearance), typeof(ControlAppearance), typeof(Button), new PropertyMetadata(ControlAppearance.Secondary));

    static Button()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Button), new FrameworkPropertyMetadata(typeof(Button)));
    }

    public object? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public ControlAppearance Appearance
    {
        get => (ControlAppearance)GetValue(AppearanceProperty);
        set => SetValue(AppearanceProperty, value);
    }
}

/// <summary>A text box with a placeholder shown while empty, an icon and a clear button.</summary>
public class TextBox : System.Windows.Controls.TextBox
{
    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
        nameof(PlaceholderText), typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(object), typeof(TextBox));

    public static readonly DependencyProperty ClearButtonEnabledProperty = DependencyProperty.Register(
        nameof(ClearButtonEnabled), typeof(bool), typeof(TextBox), new PropertyMetadata(false));

    static TextBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBox), new FrameworkPropertyMetadata(typeof(TextBox)));
    }

    public string PlaceholderText
    {
        get => (string)GetValue(PlaceholderTextProperty);
        set => SetValue(PlaceholderTextProperty, value);
    }

    public object? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public bool ClearButtonEnabled
    {
        get => (bool)GetValue(ClearButtonEnabledProperty);
        set => SetValue(ClearButtonEnabledProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (GetTemplateChild("PART_ClearButton") is ButtonBase clear)
            clear.Click += (_, _) => { Clear(); Focus(); };
    }
}

/// <summary>
/// Only a dozen symbols exist here, unlike WPF-UI, whose enum covers its whole Fluent System Icons
/// set.
/// </summary>
public enum SymbolRegular
{
    ArrowClockwise24,
    ArrowExpand24,
    Checkmark20,
    CheckmarkCircle24,
    DarkTheme24,
    Heart24,
    Image24,
    Search20,
    Search24,
    Share24,
    Sparkle24,
    Speaker20
}

/// <summary>A glyph from the Windows icon font for each symbol, filled or outlined.</summary>
public class SymbolIcon : TextBlock
{
    public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(
        nameof(Symbol), typeof(SymbolRegular), typeof(SymbolIcon), new PropertyMetadata(SymbolRegular.Search24, OnGlyphChanged));

    public static readonly DependencyProperty FilledProperty = DependencyProperty.Register(
        nameof(Filled), typeof(bool), typeof(SymbolIcon), new PropertyMetadata(false, OnGlyphChanged));

    public SymbolIcon()
    {
        // In this stub, glyphs come from the Segoe Fluent Icons or Segoe MDL2 Assets font, unlike
        // WPF-UI, which draws symbols from its bundled Fluent System Icons font.
        FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets");
        UpdateGlyph();
    }

    public SymbolRegular Symbol
    {
        get => (SymbolRegular)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }

    public bool Filled
    {
        get => (bool)GetValue(FilledProperty);
        set => SetValue(FilledProperty, value);
    }

    private static void OnGlyphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SymbolIcon)d).UpdateGlyph();

    private void UpdateGlyph()
    {
        char glyph = Symbol switch
        {
            SymbolRegular.ArrowClockwise24 => '\uE72C',
            SymbolRegular.ArrowExpand24 => '\uE740',
            SymbolRegular.Checkmark20 => '\uE73E',
            SymbolRegular.CheckmarkCircle24 => Filled ? '\uEC61' : '\uE930',
            SymbolRegular.DarkTheme24 => '\uE708',
            SymbolRegular.Heart24 => Filled ? '\uEB52' : '\uEB51',
            SymbolRegular.Image24 => '\uEB9F',
            SymbolRegular.Share24 => '\uE72D',
            SymbolRegular.Sparkle24 => Filled ? '\uE735' : '\uE734',
            SymbolRegular.Speaker20 => '\uE767',
            _ => '\uE721' // Search20, Search24
        };
        Text = glyph.ToString();
    }
}
