/*
 * Builds a search window in code, with a text box above a list of the library's wallpapers. Every
 * text change rebuilds the list by matching the query against title, subtitle, tags and category
 * name, then selects the first row. That way Enter works without touching the list. Enter in the
 * box or list, or a double-click, applies the selected row's wallpaper through the engine. A
 * remote wallpaper is downloaded first, and it is recorded as current if applying succeeds. The
 * window then closes. Escape closes it from the box, the list or the window itself.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelsaTra.Engine;
using PelsaTra.Models;
using PelsaTra.Store;
using WinControls = System.Windows.Controls;

namespace PelsaTra.Views;

/// <summary>
/// Spotlight style global search window. Enter to apply, Esc to close.
/// </summary>
public sealed class GlobalSearchWindow : Wpf.Ui.Controls.FluentWindow
{
    private readonly WallpaperLibrary _library;
    private readonly DesktopWallpaperEngine _engine;
    private readonly Wpf.Ui.Controls.TextBox _searchBox;
    private readonly WinControls.ListBox _results;

    public GlobalSearchWindow(WallpaperLibrary library, DesktopWallpaperEngine engine)
    {
        _library = library;
        _engine = engine;

        Title = L10n.Tr("搜索壁纸", "Search wallpapers");
        Width = 540;
        Height = 460;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        // With content extended into the title bar, the custom TitleBar below is placed in row 0
        // of the content grid.
        ExtendsContentIntoTitleBar = true;
        WindowCornerPreference = Wpf.Ui.Controls.WindowCornerPreference.Round;
        WindowBackdropType = Wpf.Ui.Controls.WindowBackdropType.Mica;

        var titleBar = new Wpf.Ui.Controls.TitleBar
        {
            Title = L10n.Tr("搜索壁纸", "Search wallpapers"),
            ShowMinimize = false,
            ShowMaximize = false,
            ShowClose = true,
            ForceShutdown = false
        };

        _results = new System.Windows.Controls.ListBox { Margin = new Thickness(0, 10, 0, 0), BorderThickness = new Thickness(0) };
        _results.MouseDoubleClick += (_, _) =>
        {
            // Rows are ListBoxItems whose Tag holds the Wallpaper set by BuildRow; anything else,
            // or no selection, is ignored.
            if (_results.SelectedItem is WinControls.ListBoxItem item && item.Tag is Wallpaper wall)
                ApplyWallpaper(wall);
        };
        _results.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) Close();
            if (e.Key == Key.Return)
            {
                if (_results.SelectedItem is WinControls.ListBoxItem item && item.Tag is Wallpaper wall)
                    ApplyWallpaper(wall);
            }
        };

        // Assigned in the constructor because the readonly field can only be set here.
        _searchBox = new Wpf.Ui.Controls.TextBox
        {
            PlaceholderText = L10n.Tr("搜索标题、标签或分类…", "Search title, tag or category…"),
            Icon = Theme.Icon(Wpf.Ui.Controls.SymbolRegular.Search24, 14),
            ClearButtonEnabled = true,
            FontSize = 14
        };
        _searchBox.TextChanged += (_, _) => UpdateResults();
        // Selecting all on focus lets new typing replace the previous query.
        _searchBox.GotFocus += (_, _) => _searchBox.SelectAll();
        _searchBox.KeyDown += (_, e) =>
        {
            // Acts on the current selection, which UpdateResults sets to the first match; with no
            // matches Enter does nothing.
            if (e.Key == Key.Return)
            {
                if (_results.SelectedItem is WinControls.ListBoxItem item && item.Tag is Wallpaper wall)
                    ApplyWallpaper(wall);
            }
            if (e.Key == Key.Escape) Close();
        };

        // Auto row for the search box, star row so the list takes the remaining height.
        var stack = new Grid { Margin = new Thickness(16, 4, 16, 16) };
        stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        stack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        Grid.SetRow(_searchBox, 0);
        stack.Children.Add(_searchBox);
        Grid.SetRow(_results, 1);
        stack.Children.Add(_results);

        var content = new Grid();
        content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        Grid.SetRow(titleBar, 0);
        content.Children.Add(titleBar);
        Grid.SetRow(stack, 1);
        content.Children.Add(stack);
        Content = content;

        KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) Close();
        };
        // The query is empty on load, so the first UpdateResults lists every wallpaper.
        Loaded += (_, _) => { _searchBox.Focus(); UpdateResults(); };
    }

    private void UpdateResults()
    {
        // Trimming makes a whitespace-only query show everything; "  sea " becomes "sea", which
        // matches a title "Seaside" because comparison ignores case.
        var query = _searchBox.Text.Trim();
        var results = string.IsNullOrEmpty(query) ? _library.Wallpapers.ToList() :
            _library.Wallpapers.Where(w =>
                w.Title.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                w.Subtitle.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                w.Tags.Any(t => t.Contains(query, StringComparison.OrdinalIgnoreCase)) ||
                w.Category.DisplayName().Contains(query, StringComparison.OrdinalIgnoreCase)
            ).ToList();

        // Rows are rebuilt from scratch on every keystroke, which also resets the selection.
        _results.Items.Clear();
        foreach (var wallpaper in results)
            _results.Items.Add(BuildRow(wallpaper));

        // An empty result leaves no selection, so Enter and double-click have no effect.
        if (_results.Items.Count > 0)
            _results.SelectedIndex = 0;
    }

    private static WinControls.ListBoxItem BuildRow(Wallpaper wallpaper)
    {
        var stack = new StackPanel { Margin = new Thickness(2, 4, 2, 4) };
        var title = new WinControls.TextBlock { Text = wallpaper.LocalizedTitle, FontSize = 14, FontWeight = FontWeights.SemiBold };
        // A resource reference rather than a fixed brush lets the text colour follow theme
        // resource changes.
        title.SetResourceReference(WinControls.TextBlock.ForegroundProperty, "TextFillColorPrimaryBrush");
        stack.Children.Add(title);
        var sub = new WinControls.TextBlock { Text = wallpaper.LocalizedSubtitle, FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis };
        sub.SetResourceReference(WinControls.TextBlock.ForegroundProperty, "TextFillColorSecondaryBrush");
        stack.Children.Add(sub);

        return new WinControls.ListBoxItem
        {
            Content = stack,
            Tag = wallpaper,
            Padding = new Thickness(10, 4, 10, 4),
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
    }

    private async void ApplyWallpaper(Wallpaper wallpaper)
    {
        // Only remote wallpapers are downloaded. A missing download state becomes the enum's
        // default value, so unless that default is Downloaded the file is fetched first.
        if (wallpaper.RemoteFileUrl != null && _library.DownloadStateFor(wallpaper).GetValueOrDefault() != RemoteDownloadState.Downloaded)
            await _library.DownloadAsync(wallpaper, null);
        // The library's current wallpaper changes only when the engine reports success, but the
        // window closes either way.
        if (_engine.Apply(wallpaper))
            _library.SetCurrent(wallpaper);
        Close();
    }
}
