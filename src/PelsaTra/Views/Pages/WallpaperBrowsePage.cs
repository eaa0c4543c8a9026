/*
 * The abstract page builds its whole visual tree in code. It has a header with a search box and
 * toolbar buttons, a slot for a hero card, a row of category chips with a count, and a
 * WallpaperGrid that fills the remaining space. The filter state in _selectedCategory and
 * _lastQuery is shared by the chips, the search box and RefreshGrid, which rebuilds the grid's
 * contents from the library on each change. On the Discover variant, RefreshHero picks a wallpaper
 * for the day and builds the hero card again from scratch. Library and theme events rerun these
 * refreshes only while the page is loaded, because handlers are attached on Loaded and detached on
 * Unloaded.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PelsaTra.Controls;
using PelsaTra.Engine;
using PelsaTra.Models;
using PelsaTra.Services;
using PelsaTra.Store;
using PelsaTra.Views.Windows;
using Wpf.Ui.Controls;
using TextBlock = System.Windows.Controls.TextBlock;
using Image = System.Windows.Controls.Image;

namespace PelsaTra.Views.Pages;

/// <summary>
/// The shared browsing surface for the Discover and Library pages: a grid of wallpapers with
/// a category filter bar and a search field. Each subclass decides the title, the description,
/// and whether it is the Discover page (which also shows the daily hero).
/// </summary>
public abstract class WallpaperBrowsePage : Page
{
    /// <summary>
    /// Exposed to subclasses and passed on to the grid and to the windows opened from the hero, so
    /// every part of the page works against the same library and engine.
    /// </summary>
    protected readonly WallpaperLibrary Library;
    protected readonly DesktopWallpaperEngine Engine;
    protected readonly ThemeService ThemeService;
    protected readonly AppStateController State;

    /// <summary>
    /// Fixed at construction; it decides the section heading and whether RefreshHero and
    /// ScheduleHeroRefresh do any work at all.
    /// </summary>
    private readonly bool _discover;
    private readonly WallpaperGrid _grid;
    private readonly StackPanel _chipBar;
    private readonly TextBlock _countLabel;
    private readonly Border _heroHost;
    /// <summary>
    /// Null stands for the "All" chip; BuildCategoryChip compares each chip's category against this
    /// value to decide which chip is drawn as selected.
    /// </summary>
    private WallpaperCategory? _selectedCategory;
    /// <summary>
    /// Created lazily by ScheduleHeroRefresh and discarded on Unloaded, so a later schedule builds
    /// a fresh timer.
    /// </summary>
    private DispatcherTimer? _heroRefreshTimer;
    /// <summary>
    /// Makes Subscribe and Unsubscribe idempotent, because Loaded and Unloaded can each fire more
    /// than once for a page that is navigated away from and back to.
    /// </summary>
    private bool _subscribed;
    /// <summary>
    /// Trimmed search text; an empty string means no text filter is applied.
    /// </summary>
    private string _lastQuery = "";
    // URLs the hero is currently rendering — remote cache writes only refresh it when one of
    // these actually lands, instead of rebuilding it on every unrelated thumbnail.
    private string _heroThumbUrl = "", _heroPreviewUrl = "", _heroRemoteUrl = "";

    /// <summary>
    /// The constructor builds the layout and fills the chips, grid and hero once, so the page has
    /// content before it is loaded; library events are only listened to after Loaded runs
    /// Subscribe.
    /// </summary>
    protected WallpaperBrowsePage(
        WallpaperLibrary library,
        DesktopWallpaperEngine engine,
        ThemeService theme,
        AppStateController state,
        bool discover,
        string title,
        string description)
    {
        Library = library;
        Engine = engine;
        ThemeService = theme;
        State = state;
        _discover = discover;

        // The four rows are the header, the hero, the chip bar and the grid; only the last row is
        // star-sized, so the grid takes whatever height the three auto rows leave.
        var layout = new Grid { Margin = new Thickness(28, 24, 28, 24) };
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        // Header: a left-aligned title+description plus a search box followed by a square icon
        // button each for global search, importing an image and refreshing remote content.
        var header = new Grid { Margin = new Thickness(0, 0, 16, 14) };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var heading = new MkPageHeader { Title = title, Description = description, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(heading, 0);
        header.Children.Add(heading);

        var toolsBar = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        var searchBox = new Wpf.Ui.Controls.TextBox
        {
            Width = 240,
            PlaceholderText = L10n.Tr("搜索壁纸", "Search wallpapers"),
            ClearButtonEnabled = true,
            Icon = Theme.Icon(SymbolRegular.Search20, 14),
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        // Every text change re-filters the grid immediately, with no debounce, and also rebuilds
        // the hero card.
        searchBox.TextChanged += (_, _) =>
        {
            // Trimming means surrounding spaces don't block matches, and text made only of
            // whitespace clears the filter.
            _lastQuery = searchBox.Text.Trim();
            RefreshGrid();
            RefreshHero();
        };
        toolsBar.Children.Add(searchBox);
        var globalSearchButton = MakeToolbarButton(SymbolRegular.Search20, L10n.Tr("全局搜索（Ctrl+F）", "Global search (Ctrl+F)"), OpenGlobalSearch);
        globalSearchButton.Margin = new Thickness(8, 0, 0, 0);
        toolsBar.Children.Add(globalSearchButton);
        toolsBar.Children.Add(MakeToolbarButton(SymbolRegular.Image24, L10n.Tr("导入图片", "Import image"), ImportImage, new Thickness(8, 0, 0, 0)));
        toolsBar.Children.Add(MakeToolbarButton(SymbolRegular.ArrowClockwise24, L10n.Tr("刷新云端内容", "Refresh cloud content"), RefreshRemote, new Thickness(8, 0, 0, 0)));
        Grid.SetColumn(toolsBar, 1);
        header.Children.Add(toolsBar);
        Grid.SetRow(header, 0);
        layout.Children.Add(header);

        // Hero — the daily pick, shown on the Discover page only.
        _heroHost = new Border { Visibility = Visibility.Collapsed, Margin = new Thickness(0, 0, 16, 4) };
        Grid.SetRow(_heroHost, 1);
        layout.Children.Add(_heroHost);

        // Category bar + count
        var barRow = new Grid { Margin = new Thickness(0, 16, 16, 8) };
        barRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        barRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var titleStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        titleStack.Children.Add(new MkSectionHeader { Text = discover ? L10n.Tr("为你精选", "Featured for you") : L10n.Tr("全部壁纸", "All Wallpapers") });
        _countLabel = new TextBlock { FontSize = 12, Margin = new Thickness(10, 2, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        _countLabel.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorSecondaryBrush");
        titleStack.Children.Add(_countLabel);
        Grid.SetColumn(titleStack, 0);
        barRow.Children.Add(titleStack);
        _chipBar = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(_chipBar, 1);
        barRow.Children.Add(_chipBar);
        Grid.SetRow(barRow, 2);
        layout.Children.Add(barRow);

        // The grid receives the same services, so applying or favouriting from a grid tile acts on
        // the same library state this page listens to.
        _grid = new WallpaperGrid(library, engine, theme, state);
        Grid.SetRow(_grid, 3);
        layout.Children.Add(_grid);

        Content = layout;
        // Let the embedded WallpaperGrid do the scrolling.
        ScrollViewer.SetCanContentScroll(this, false);
        // Subscribe runs before the refreshes and the remote fetch, so the cache and library
        // events raised while RefreshRemoteAsync runs reach this page's handlers. Results that
        // arrive this way update the page, since nothing after the await refreshes it directly.
        Loaded += async (_, _) =>
        {
            Subscribe();
            // 先把已缓存的缩略图铺上，再异步拉取云端内容。
            RefreshGrid();
            RefreshHero();
            await Library.RefreshRemoteAsync();
        };
        // Detaching here stops library events from updating a page that is no longer shown.
        // Stopping and dropping the timer keeps a pending tick from rebuilding the hero
        // afterwards.
        Unloaded += (_, _) =>
        {
            Unsubscribe();
            _heroRefreshTimer?.Stop();
            _heroRefreshTimer = null;
        };
        // The chip bar must exist before the first RefreshGrid, because the chips encode the
        // current _selectedCategory.
        BuildCategoryBar();
        RefreshGrid();
        RefreshHero();
    }

    /// <summary>
    /// Safe to call on every Loaded: the flag keeps the handlers from being attached twice, which
    /// would double every refresh.
    /// </summary>
    private void Subscribe()
    {
        if (_subscribed) return;
        _subscribed = true;
        ThemeService.PropertyChanged += OnThemePropertyChanged;
        Library.PropertyChanged += OnLibraryChanged;
        Library.ThumbnailCacheUpdated += OnThumbnailCacheUpdated;
        Library.DownloadStateChanged += OnDownloadStateChanged;
    }

    private void Unsubscribe()
    {
        if (!_subscribed) return;
        _subscribed = false;
        ThemeService.PropertyChanged -= OnThemePropertyChanged;
        Library.PropertyChanged -= OnLibraryChanged;
        Library.ThumbnailCacheUpdated -= OnThumbnailCacheUpdated;
        Library.DownloadStateChanged -= OnDownloadStateChanged;
    }

    /// <summary>A square, low-emphasis icon button sitting on the browse page's header toolbar — used
    /// for the search-box's three companion actions (global search, import image, refresh).</summary>
    private static Wpf.Ui.Controls.Button MakeToolbarButton(SymbolRegular symbol, string tooltip, Action click, Thickness? margin = null)
    {
        // When no margin is passed, margin ?? default gives a zero Thickness.
        var button = new Wpf.Ui.Controls.Button
        {
            Appearance = ControlAppearance.Transparent,
            Icon = Theme.Icon(symbol, 16),
            ToolTip = tooltip,
            Padding = new Thickness(8, 7, 8, 7),
            Margin = margin ?? default,
        };
        // Adapts the plain Action to the Click event, so callers don't deal with sender or event
        // arguments.
        button.Click += (_, _) => click();
        return button;
    }

    /// <summary>
    /// Any theme property change rebuilds the hero card, so its theme-dependent icons and resource
    /// lookups are created again.
    /// </summary>
    private void OnThemePropertyChanged(object? sender, PropertyChangedEventArgs e) => RefreshHero();

    /// <summary>
    /// Only the two image URLs recorded by the last RefreshHero matter; thumbnails for grid tiles
    /// arriving in bulk never rebuild the hero.
    /// </summary>
    private void OnThumbnailCacheUpdated(string url)
    {
        if (url == _heroThumbUrl || url == _heroPreviewUrl)
            ScheduleHeroRefresh();
    }

    /// <summary>
    /// Compared against the hero's full-file URL, so finishing its download rebuilds the card.
    /// </summary>
    private void OnDownloadStateChanged(string url)
    {
        if (url == _heroRemoteUrl)
            ScheduleHeroRefresh();
    }

    /// <summary>Coalesces a burst of cache/download events (a fresh remote refresh lands a few
    /// thumbnails back-to-back) into a single hero rebuild, and only when the hero is the Discover
    /// page's — the Library page never shows it.</summary>
    private void ScheduleHeroRefresh()
    {
        // The Library page never creates the timer, so these events cost nothing there.
        if (!_discover) return;
        if (_heroRefreshTimer == null)
        {
            // This is a 400 ms debounce. For example, events at 0, 150 and 300 ms each restart the
            // countdown, which gives a single rebuild at about 700 ms.
            _heroRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
            _heroRefreshTimer.Tick += (_, _) =>
            {
                // Stopping inside Tick makes the timer fire once per burst instead of repeating
                // every 400 ms.
                _heroRefreshTimer?.Stop();
                RefreshHero();
            };
        }
        // Stop followed by Start resets the countdown of a timer that is already running, which is
        // what merges a burst of events into one rebuild.
        _heroRefreshTimer.Stop();
        _heroRefreshTimer.Start();
    }

    /// <summary>
    /// A change to the wallpaper list affects both the grid and the hero pick. A favourites change
    /// only rebuilds the hero, so its heart icon shows the new state.
    /// </summary>
    private void OnLibraryChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(WallpaperLibrary.Wallpapers))
        {
            RefreshGrid();
            RefreshHero();
        }
        else if (e.PropertyName == nameof(WallpaperLibrary.FavoriteWallpapers))
            RefreshHero();
    }

    /// <summary>
    /// Each call opens a new non-modal window and brings it to the front.
    /// </summary>
    private void OpenGlobalSearch()
    {
        var window = new GlobalSearchWindow(Library, Engine);
        window.Show();
        window.Activate();
    }

    private void ImportImage()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = L10n.Tr("图片|*.png;*.jpg;*.jpeg;*.heic;*.tif;*.tiff", "Images|*.png;*.jpg;*.jpeg;*.heic;*.tif;*.tiff"),
            Title = L10n.Tr("导入自定义壁纸", "Import custom wallpaper"),
        };
        // ShowDialog returns a nullable bool, so only an explicit true counts as confirmed; the
        // grid is refreshed only when ImportLocalImage returns a non-null result.
        if (dialog.ShowDialog() == true && Library.ImportLocalImage(dialog.FileName) != null)
            RefreshGrid();
    }

    /// <summary>
    /// Declared async void so it fits the Action that MakeToolbarButton expects; after the fetch it
    /// refreshes the grid and hero explicitly, on top of any event-driven refreshes.
    /// </summary>
    private async void RefreshRemote()
    {
        await Library.RefreshRemoteAsync();
        RefreshGrid();
        RefreshHero();
    }

    /// <summary>
    /// Rebuilds every chip from scratch each time. A chip's selected state is fixed when it is
    /// built, so this is how the highlight moves after a click.
    /// </summary>
    private void BuildCategoryBar()
    {
        _chipBar.Children.Clear();
        _chipBar.Children.Add(BuildCategoryChip(null));
        // "全部", then "精选", then the theme categories.
        _chipBar.Children.Add(BuildCategoryChip(WallpaperCategory.Featured));
        foreach (var category in WallpaperCategoryExtensions.ThemeCategories)
            _chipBar.Children.Add(BuildCategoryChip(category));
    }

    /// <summary>
    /// isSelected is captured once and used by the hover, leave and style logic for the whole life
    /// of this chip.
    /// </summary>
    private Border BuildCategoryChip(WallpaperCategory? category)
    {
        var isSelected = category == _selectedCategory;
        var text = category == null ? L10n.Tr("全部", "All") : L10n.Tr(category.Value.DisplayName(), category.Value.EnglishName());

        var chip = new Border
        {
            Padding = new Thickness(11, 5, 11, 5),
            Margin = new Thickness(6, 0, 0, 0),
            BorderThickness = new Thickness(1),
            Cursor = System.Windows.Input.Cursors.Hand,
        };
        chip.SetResourceReference(Border.CornerRadiusProperty, "ControlCornerRadius");

        var label = new TextBlock
        {
            Text = text,
            FontSize = 12,
            FontWeight = isSelected ? FontWeights.SemiBold : FontWeights.Normal,
        };
        chip.Child = label;

        // Used both for the initial style and to restore it on MouseLeave, so a hover tint never
        // sticks.
        void ApplySelection(bool selected)
        {
            if (selected)
            {
                // Accent-tinted chip for the active category; a missing brush keeps the
                // chip's current value.
                var accent = Theme.Res("AccentFillColorDefaultBrush");
                var accentText = Theme.Res("TextOnAccentFillColorPrimaryBrush");
                if (accent != null) chip.Background = accent;
                // A selected chip drops its visible outline and relies on the accent fill alone.
                chip.BorderBrush = new SolidColorBrush(Colors.Transparent);
                if (accentText != null) label.Foreground = accentText;
            }
            else
            {
                var fill = Theme.Res("ControlFillColorDefaultBrush");
                var stroke = Theme.Res("ControlStrokeColorDefaultBrush");
                var text = Theme.Res("TextFillColorSecondaryBrush");
                if (fill != null) chip.Background = fill;
                if (stroke != null) chip.BorderBrush = stroke;
                if (text != null) label.Foreground = text;
            }
        }

        ApplySelection(isSelected);

        // Only unselected chips show the hover fill, so the accent of the active chip is never
        // overwritten.
        chip.MouseEnter += (_, _) =>
        {
            if (!isSelected)
            {
                var hover = Theme.Res("ControlFillColorSecondaryBrush");
                if (hover != null) chip.Background = hover;
            }
        };
        chip.MouseLeave += (_, _) => ApplySelection(isSelected);
        // Clicking the already-selected chip selects it again; there is no toggle back to "All",
        // which needs its own chip.
        chip.MouseLeftButtonDown += (_, _) =>
        {
            _selectedCategory = category;
            BuildCategoryBar();
            RefreshGrid();
            RefreshHero();
        };

        return chip;
    }

    /// <summary>
    /// RefreshGrid starts from either one category or the whole library, drops custom wallpapers,
    /// applies the search text, and then hands the result to the grid.
    /// </summary>
    private void RefreshGrid()
    {
        var source = _selectedCategory.HasValue
            ? Library.WallpapersIn(_selectedCategory.Value)
            : Library.Wallpapers;
        // 自定义壁纸属于用户自己的库，这里不显示。
        var filtered = source.Where(w => !w.IsCustom);

        // Search filter
        var query = _lastQuery;
        // A wallpaper matches when its title, its subtitle or any one tag contains the query,
        // ignoring case. For example, "sea" matches a title "Seaside" or a tag "Sea".
        if (!string.IsNullOrEmpty(query))
        {
            filtered = filtered.Where(w =>
                w.LocalizedTitle.Contains(query, StringComparison.OrdinalIgnoreCase)
                || w.LocalizedSubtitle.Contains(query, StringComparison.OrdinalIgnoreCase)
                || w.LocalizedTags.Any(t => t.Contains(query, StringComparison.OrdinalIgnoreCase)));
        }

        // Materialising the list once means the grid and the count label use the same snapshot and
        // the filters run only once.
        var list = filtered.ToList();
        // The message depends on whether the catalogue holds anything, not on the filtered result,
        // so an empty catalogue reads as waiting for cloud content while filters that match
        // nothing read as "no wallpapers found".
        var emptyMessage = Library.CatalogWallpapers.Count() == 0
            ? L10n.Tr("等待云端内容：请检查网络后点击右上角刷新。", "Waiting for cloud content — check your network and tap refresh.")
            : L10n.Tr("没有找到壁纸：换个关键词，或切换到其他分类试试。", "No wallpapers found — try another keyword or category.");
        _grid.Show(list, emptyMessage);
        // The count is for the filtered list, so it changes with the chosen category and the
        // search text.
        _countLabel.Text = L10n.Tr($"{list.Count} 款静态壁纸", $"{list.Count} static wallpapers");
    }

    /// <summary>
    /// RefreshHero discards and rebuilds the whole card on each call. The pick ignores the chosen
    /// category and the search text, and depends only on the Featured pool and the date.
    /// </summary>
    private void RefreshHero()
    {
        if (!_discover)
        {
            _heroHost.Visibility = Visibility.Collapsed;
            return;
        }

        // Pick today's hero from the Featured (精选) category, falling back to the whole
        // catalog if the manifest has no 精选-tagged items.
        Wallpaper? hero = null;
        var heroPool = Library.WallpapersIn(WallpaperCategory.Featured).Where(w => !w.IsCustom).ToList();
        if (heroPool.Count > 0)
        {
            // DayNumber counts days since 0001-01-01, so the index stays the same for a whole
            // local day and moves by one each day. With 7 featured items, day N shows item N % 7.
            // A new day only shows once something triggers a rebuild.
            var day = DateOnly.FromDateTime(DateTime.Today).DayNumber;
            hero = heroPool[day % heroPool.Count];
        }
        // This covers an empty Featured pool.
        hero ??= Library.CatalogWallpapers.FirstOrDefault();
        if (hero == null)
        {
            // The recorded URLs are cleared so that later cache or download events don't schedule
            // rebuilds for a hero that is gone.
            _heroThumbUrl = _heroPreviewUrl = _heroRemoteUrl = "";
            _heroHost.Visibility = Visibility.Collapsed;
            return;
        }
        // Null URLs become empty strings, so the event handlers can compare with plain equality.
        _heroThumbUrl = hero.RemoteThumbnailUrl ?? "";
        _heroPreviewUrl = hero.RemotePreviewUrl ?? "";
        _heroRemoteUrl = hero.RemoteFileUrl ?? "";

        var card = new Border
        {
            CornerRadius = new CornerRadius(12),
            ClipToBounds = true,
            Height = 300,
            Cursor = Cursors.Hand,
            Background = new SolidColorBrush(Color.FromRgb(18, 20, 28)),
        };
        var heroGrid = new Grid();

        // Backdrop: a remote hero shows its cached thumbnail, with a render as the fallback.
        var image = new Image { Stretch = Stretch.UniformToFill, SnapsToDevicePixels = true };
        RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
        try
        {
            // A wallpaper without a remote file is always rendered. A remote one uses its cached
            // thumbnail when present, otherwise a render at 1400×420.
            image.Source = hero.RemoteFileUrl == null
                ? WallpaperRenderer.Render(hero, new Size(1400, 420))
                : WallpaperLibrary.LoadCachedThumbnail(hero)
                  ?? WallpaperRenderer.Render(hero, new Size(1400, 420));
        }
        catch { /* keep the dark card if the render fails */ }
        heroGrid.Children.Add(image);
        // The gradient runs from transparent at the top to black at alpha 200/255 at the bottom,
        // so the white text stacked at the lower left stays readable over bright images.
        heroGrid.Children.Add(new Border
        {
            Background = new LinearGradientBrush(
                new GradientStopCollection
                {
                    new GradientStop(Color.FromArgb(0, 0, 0, 0), 0),
                    new GradientStop(Color.FromArgb(200, 0, 0, 0), 1),
                },
                new Point(0, 0), new Point(0, 1)),
        });

        var textColumn = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(26, 0, 26, 22),
        };
        var badgeRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
        var sparkle = Theme.Icon(SymbolRegular.Sparkle24, 14);
        sparkle.Foreground = new SolidColorBrush(Color.FromArgb(230, 255, 255, 255));
        sparkle.Margin = new Thickness(0, 0, 6, 0);
        badgeRow.Children.Add(sparkle);
        badgeRow.Children.Add(new TextBlock
        {
            Text = L10n.Tr("今日推荐", "Today's Pick"),
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromArgb(230, 255, 255, 255)),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0),
        });
        // The badge shows the library's resolution label for this wallpaper, beside the "Today's
        // Pick" text.
        var res = new Border
        {
            Padding = new Thickness(8, 3, 8, 3),
            Background = new SolidColorBrush(Color.FromArgb(102, 0, 0, 0)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(51, 255, 255, 255)),
            BorderThickness = new Thickness(1),
            Child = new TextBlock
            {
                Text = Library.ResolutionLabelFor(hero),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromArgb(230, 255, 255, 255)),
            },
        };
        res.SetResourceReference(Border.CornerRadiusProperty, "ControlCornerRadius");
        badgeRow.Children.Add(res);
        textColumn.Children.Add(badgeRow);
        textColumn.Children.Add(new TextBlock
        {
            Text = hero.LocalizedTitle,
            FontSize = 32,
            FontWeight = FontWeights.SemiBold,
            Foreground = Brushes.White,
        });
        textColumn.Children.Add(new TextBlock
        {
            Text = hero.LocalizedSubtitle,
            FontSize = 13,
            Foreground = new SolidColorBrush(Color.FromArgb(217, 255, 255, 255)),
            Margin = new Thickness(0, 4, 0, 12),
        });
        var buttons = new StackPanel { Orientation = Orientation.Horizontal };
        var setButton = new Wpf.Ui.Controls.Button
        {
            Content = L10n.Tr("设为壁纸", "Set wallpaper"),
            Icon = Theme.Icon(SymbolRegular.CheckmarkCircle24, 16),
            Appearance = ControlAppearance.Primary,
        };
        // The handler captures this hero, so it keeps acting on the wallpaper the card was built
        // for even if the daily pick has since changed.
        setButton.Click += async (_, _) =>
        {
            // Download a remote wallpaper first (no-op once already on disk).
            if (hero.RemoteFileUrl != null && Library.DownloadStateFor(hero) != RemoteDownloadState.Downloaded)
                await Library.DownloadAsync(hero);
            // The wallpaper is marked as current only when the engine reports that applying it
            // succeeded.
            if (Engine.Apply(hero))
                Library.SetCurrent(hero);
        };
        buttons.Children.Add(setButton);
        var detailButton = new Wpf.Ui.Controls.Button
        {
            Content = L10n.Tr("沉浸预览", "Immersive preview"),
            Icon = Theme.Icon(SymbolRegular.ArrowExpand24, 16),
            Appearance = ControlAppearance.Secondary,
        };
        detailButton.Margin = new Thickness(8, 0, 0, 0);
        detailButton.Click += (_, _) =>
            WallpaperDetailWindow.Open(hero, Library, Engine, State, ThemeService);
        buttons.Children.Add(detailButton);
        var heroHeart = new Wpf.Ui.Controls.Button
        {
            Appearance = ControlAppearance.Transparent,
            ToolTip = L10n.Tr("收藏", "Favorite"),
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(8, 7, 8, 7),
        };
        // The favourite state is read when the card is built; it decides the icon variant passed
        // to Theme.Icon and whether the heart is pink or white.
        var heartIcon = Theme.Icon(SymbolRegular.Heart24, 16, Library.IsFavorite(hero));
        heartIcon.Foreground = Library.IsFavorite(hero) ? new SolidColorBrush(Color.FromRgb(255, 138, 176)) : Brushes.White;
        heroHeart.Icon = heartIcon;
        // The toggle is followed by a fresh read of the state, and only the button's icon is
        // replaced, so the heart reflects the library's result rather than assuming the toggle
        // flipped it.
        heroHeart.Click += (_, _) =>
        {
            Library.ToggleFavorite(hero);
            var fav = Library.IsFavorite(hero);
            var icon = Theme.Icon(SymbolRegular.Heart24, 16, fav);
            icon.Foreground = fav ? new SolidColorBrush(Color.FromRgb(255, 138, 176)) : Brushes.White;
            heroHeart.Icon = icon;
        };
        buttons.Children.Add(heroHeart);
        textColumn.Children.Add(buttons);
        heroGrid.Children.Add(textColumn);

        // Feature highlights along the right edge.
        var highlightColumn = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 0, 24, 0),
        };
        // Three fixed icon-and-label rows that don't depend on the chosen wallpaper.
        foreach (var (symbol, label) in new[]
        {
            (SymbolRegular.CheckmarkCircle24, L10n.Tr("多显示器同步", "Multi-display sync")),
            (SymbolRegular.DarkTheme24, L10n.Tr("休眠智能暂停", "Smart sleep pause")),
            (SymbolRegular.Speaker20, L10n.Tr("其他音频自动让位", "Auto audio ducking")),
        })
        {
            var line = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 3, 0, 3) };
            var lineIcon = Theme.Icon(symbol, 13);
            lineIcon.Foreground = new SolidColorBrush(Color.FromArgb(230, 255, 255, 255));
            lineIcon.Margin = new Thickness(0, 0, 8, 0);
            line.Children.Add(lineIcon);
            line.Children.Add(new TextBlock
            {
                Text = label,
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(208, 255, 255, 255)),
            });
            highlightColumn.Children.Add(line);
        }
        heroGrid.Children.Add(highlightColumn);

        card.Child = heroGrid;
        // The clip matches the card's 12-pixel corner radius, so the image and gradient don't poke
        // out past the rounded corners.
        Theme.SetRoundedClip(heroGrid, 12);
        // A click anywhere on the card opens the same detail window as the "Immersive preview"
        // button.
        card.MouseLeftButtonDown += (_, _) =>
            WallpaperDetailWindow.Open(hero, Library, Engine, State, ThemeService);

        // Replacing Child drops the previous card along with its handlers, so rebuilds don't stack
        // cards.
        _heroHost.Child = card;
        _heroHost.Visibility = Visibility.Visible;
    }
}
