/*
 * Provides the wallpaper browsing views: two pages that only pass a flag, a title and a
 * description to WallpaperBrowsePage, a reusable WallpaperGrid of cards, a favorites page and a
 * my-wallpapers page. WallpaperGrid builds its first cards at once and the rest in background
 * dispatcher batches, using a generation counter to drop stale batches and a content signature to
 * skip rebuilding an unchanged list. Both full pages subscribe to library and engine events only
 * while loaded, detach on unload, and refresh on the next load to catch what they missed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelsaTra.Controls;
using PelsaTra.Engine;
using PelsaTra.Models;
using PelsaTra.Store;

namespace PelsaTra.Views.Pages;

/// <summary>
/// Differs from AllWallpapersPage only in the true flag and the texts handed to the base page.
/// </summary>
public sealed class DiscoverPage : WallpaperBrowsePage
{
    public DiscoverPage(WallpaperLibrary library, DesktopWallpaperEngine engine,
                        Services.ThemeService theme, Services.AppStateController state)
        : base(library, engine, theme, state, true, L10n.Tr("发现", "Discover"), L10n.Tr("让每一次唤醒都值得停留", "Make every wake worth stopping for")) { }
}

public sealed class AllWallpapersPage : WallpaperBrowsePage
{
    public AllWallpapersPage(WallpaperLibrary library, DesktopWallpaperEngine engine,
                             Services.ThemeService theme, Services.AppStateController state)
        : base(library, engine, theme, state, false, L10n.Tr("全部壁纸", "All Wallpapers"), L10n.Tr("全部静态壁纸内容", "All static wallpaper content")) { }
}

/// <summary>
/// 壁纸卡片网格：首批卡片立即创建，其余在后台优先级下分批构建（未加载时暂停，
/// 再次显示相同内容时续建）；卡片依次淡入。内容签名未变时不重建。
/// </summary>
public sealed class WallpaperGrid : Grid
{
    /// <summary>
    /// Right padding inside the scroll viewer keeps the cards clear of the vertical scroll bar.
    /// </summary>
    private const double ScrollBarGutter = 16;
    /// <summary>
    /// With 30 wallpapers, cards 0 to 7 are built inside Show, then background batches build 8 to
    /// 19 and 20 to 29.
    /// </summary>
    private const int FirstBatch = 8;
    private const int BatchSize = 12;

    private readonly WallpaperLibrary _library;
    private readonly DesktopWallpaperEngine _engine;
    private readonly Services.ThemeService _theme;
    private readonly Services.AppStateController? _state;
    private readonly ItemsControl _items;
    private readonly TextBlock _empty;
    /// <summary>
    /// Identifies the current build chain; BuildRemaining compares its own copy against this before
    /// adding cards.
    /// </summary>
    private int _showGeneration;
    /// <summary>
    /// Together with _lastEmptyMessage, records the last rebuilt content so Show can skip an
    /// identical call.
    /// </summary>
    private string? _lastSignature;
    private string? _lastEmptyMessage;
    /// <summary>
    /// -1 means no build is waiting; otherwise the list index where building stopped because the
    /// grid was not loaded.
    /// </summary>
    private int _pausedAt = -1;

    public WallpaperGrid(WallpaperLibrary library, DesktopWallpaperEngine engine,
                         Services.ThemeService theme, Services.AppStateController? state = null)
    {
        _library = library;
        _engine = engine;
        _theme = theme;
        _state = state;

        _items = new ItemsControl
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(UniformWrapPanel))),
            Margin = new Thickness(0, 4, 0, 4)
        };
        _empty = new TextBlock
        {
            FontSize = 14,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 560,
            Margin = new Thickness(4, 32, 0, 0),
            Visibility = Visibility.Collapsed
        };
        _empty.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorSecondaryBrush");

        var stack = new StackPanel();
        stack.Children.Add(_items);
        stack.Children.Add(_empty);

        var scroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Padding = new Thickness(0, 0, ScrollBarGutter, 0),
            Content = stack
        };
        Children.Add(scroll);
    }

    public void Show(IEnumerable<Wallpaper> wallpapers, string emptyMessage)
    {
        // Materialized once, so the signature and every later batch work on the same snapshot even
        // if the source changes.
        var list = wallpapers.ToList();
        var signature = ComputeSignature(list);
        // Unchanged content is not rebuilt: a build paused while unloaded resumes from its saved
        // index, and a build still running in the background is left to finish.
        if (signature == _lastSignature && emptyMessage == _lastEmptyMessage)
        {
            if (_pausedAt >= 0 && _pausedAt < list.Count) ResumeBuild(list, _pausedAt);
            return;
        }
        _lastSignature = signature;
        _lastEmptyMessage = emptyMessage;
        _pausedAt = -1;

        // The new generation makes any batch still queued for the previous list return without
        // adding cards.
        var generation = ++_showGeneration;
        _items.Items.Clear();

        var initial = Math.Min(list.Count, FirstBatch);
        for (var i = 0; i < initial; i++) AddCard(list, i);
        // Only the cards beyond the first batch are left to the dispatcher.
        if (list.Count > initial) ScheduleBatch(list, initial, generation);

        _empty.Text = emptyMessage;
        _empty.Visibility = list.Count == 0 && !string.IsNullOrEmpty(emptyMessage)
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void ResumeBuild(List<Wallpaper> list, int start)
    {
        // Clearing the marker and moving to a new generation means only this restarted chain
        // continues from start.
        _pausedAt = -1;
        _showGeneration++;
        ScheduleBatch(list, start, _showGeneration);
    }

    private void ScheduleBatch(List<Wallpaper> list, int start, int generation)
    {
        // Background priority runs after input and rendering work, so the first cards show and the
        // window stays responsive while the rest are added.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            new Action(() => BuildRemaining(list, start, generation)));
    }

    private void BuildRemaining(List<Wallpaper> list, int start, int generation)
    {
        if (generation != _showGeneration) return;
        // When the grid is unloaded the chain stops and records its position; only a later Show
        // with the same content picks it up through ResumeBuild.
        if (!IsLoaded)
        {
            _pausedAt = start;
            return;
        }
        var end = Math.Min(start + BatchSize, list.Count);
        for (var i = start; i < end; i++) AddCard(list, i);
        // Each batch queues the next until the list is exhausted, e.g. start 20 with 30 items
        // builds 20 to 29 and ends the chain.
        if (end < list.Count)
        {
            ScheduleBatch(list, end, generation);
            return;
        }
        _pausedAt = -1;
    }

    private void AddCard(List<Wallpaper> list, int index)
    {
        var card = new WallpaperCardView(list[index], _library, _engine, _theme, _state);
        _items.Items.Add(card);
        // The first value grows by 16 per index, e.g. index 5 gives 80, and stays at 240 from
        // index 15 on, so early cards fade in one after another.
        Theme.FadeIn(card, Math.Min(index * 16, 240), 260);
    }

    private string ComputeSignature(List<Wallpaper> list)
    {
        var builder = new StringBuilder(list.Count * 18 + 16);
        foreach (var wallpaper in list)
        {
            // Each wallpaper adds its Id, a download-state letter and a favorite letter, e.g. a
            // downloaded favorite with Id 7 adds "7DY"; any change in order, membership, download
            // state or favorite flag changes the signature and forces a full rebuild.
            builder.Append(wallpaper.Id);
            builder.Append(_library.DownloadStateFor(wallpaper) switch
            {
                RemoteDownloadState.Downloaded => 'D',
                RemoteDownloadState.Downloading => 'G',
                RemoteDownloadState.Failed => 'F',
                _ => 'N'
            });
            builder.Append(_library.IsFavorite(wallpaper) ? 'Y' : 'n');
        }
        return builder.ToString();
    }
}

/// <summary>
/// 收藏页：收藏壁纸网格，随收藏列表或壁纸列表变化刷新。
/// </summary>
public sealed class FavoritesPage : Page
{
    private readonly WallpaperLibrary _library;
    private readonly WallpaperGrid _grid;
    /// <summary>
    /// Guards against attaching the handler twice, since Loaded can be raised more than once.
    /// </summary>
    private bool _subscribed;

    public FavoritesPage(WallpaperLibrary library, DesktopWallpaperEngine engine,
                         Services.ThemeService theme, Services.AppStateController state)
    {
        _library = library;

        var root = new Grid { Margin = new Thickness(28, 24, 28, 24) };
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var header = new MkPageHeader
        {
            Title = L10n.Tr("收藏", "Favorites"),
            Description = L10n.Tr("你收藏的壁纸都会出现在这里", "Your favorite wallpapers live here"),
            Margin = new Thickness(0, 0, 0, 14)
        };
        Grid.SetRow(header, 0);
        root.Children.Add(header);

        _grid = new WallpaperGrid(library, engine, theme, state);
        Grid.SetRow(_grid, 1);
        root.Children.Add(_grid);

        Content = root;
        ScrollViewer.SetCanContentScroll(this, false);
        // Filled in the constructor so the grid has content before the page is first loaded.
        Refresh();

        // Refreshing on every load catches favorites changed while unloaded; an unchanged list
        // costs only the signature check, or resumes a paused build.
        Loaded += (_, _) => { Subscribe(); Refresh(); };
        // Detaching on unload stops library changes from refreshing a page that is off screen.
        Unloaded += (_, _) => Unsubscribe();
    }

    private void Subscribe()
    {
        if (_subscribed) return;
        _subscribed = true;
        _library.PropertyChanged += OnLibraryChanged;
    }

    private void Unsubscribe()
    {
        if (!_subscribed) return;
        _subscribed = false;
        _library.PropertyChanged -= OnLibraryChanged;
    }

    private void OnLibraryChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these two properties refresh the grid; other library notifications are ignored.
        if (e.PropertyName is nameof(WallpaperLibrary.FavoriteWallpapers) or nameof(WallpaperLibrary.Wallpapers))
            Refresh();
    }

    private void Refresh()
    {
        _grid.Show(_library.FavoriteWallpapers,
            L10n.Tr("还没有收藏任何壁纸，点击卡片右下角的心形图标即可收藏。", "No favorites yet — tap the heart on a card to collect it."));
    }
}

/// <summary>
/// 我的壁纸：正在使用的壁纸、自定义壁纸列表与已下载列表；
/// 桌面壁纸切换、壁纸库变化或下载结束后自动重建。
/// </summary>
public sealed class MyWallpapersPage : ScrollViewer
{
    private readonly WallpaperLibrary _library;
    private readonly DesktopWallpaperEngine _engine;
    private readonly Services.ThemeService _theme;
    private readonly Services.AppStateController _state;
    private readonly StackPanel _panel;
    private bool _subscribed;
    /// <summary>
    /// False until the first Loaded, which skips a rebuild because the constructor has already
    /// built the content; later loads rebuild to pick up events missed while unloaded.
    /// </summary>
    private bool _activatedOnce;

    public MyWallpapersPage(WallpaperLibrary library, DesktopWallpaperEngine engine,
                            Services.ThemeService theme, Services.AppStateController state)
    {
        _library = library;
        _engine = engine;
        _theme = theme;
        _state = state;
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        Padding = new Thickness(0, 0, 16, 0);

        _panel = new StackPanel { Margin = new Thickness(28, 24, 28, 24) };

        _panel.Children.Add(new MkPageHeader
        {
            Title = L10n.Tr("我的壁纸", "My Wallpapers"),
            Description = L10n.Tr("当前设置、本地可用与自定义导入", "Current setup, local availability and custom imports"),
            Margin = new Thickness(0, 0, 0, 16)
        });
        Content = _panel;

        Rebuild();
        Loaded += (_, _) => { Subscribe(); if (_activatedOnce) Rebuild(); _activatedOnce = true; };
        Unloaded += (_, _) => Unsubscribe();
    }

    private void Subscribe()
    {
        if (_subscribed) return;
        _subscribed = true;
        _engine.ActiveWallpaperChanged += OnActiveWallpaperChanged;
        _library.PropertyChanged += OnLibraryPropertyChanged;
        _library.DownloadStateChanged += OnDownloadStateChanged;
    }

    private void Unsubscribe()
    {
        if (!_subscribed) return;
        _subscribed = false;
        _engine.ActiveWallpaperChanged -= OnActiveWallpaperChanged;
        _library.PropertyChanged -= OnLibraryPropertyChanged;
        _library.DownloadStateChanged -= OnDownloadStateChanged;
    }

    /// <summary>
    /// The passed wallpaper is ignored; Rebuild reads the active one again.
    /// </summary>
    private void OnActiveWallpaperChanged(Wallpaper wallpaper) => DispatchRebuild();

    private void OnLibraryPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(WallpaperLibrary.Wallpapers)
            or nameof(WallpaperLibrary.FavoriteWallpapers)
            or nameof(WallpaperLibrary.DownloadedWallpapers))
            DispatchRebuild();
    }

    /// <summary>
    /// Notifications for a URL still downloading are ignored, so the page rebuilds once a download
    /// has ended, whatever its outcome.
    /// </summary>
    private void OnDownloadStateChanged(string url)
    {
        if (_library.IsDownloading(url)) return;
        DispatchRebuild();
    }

    private void DispatchRebuild()
    {
        // Events may arrive off the UI thread; Invoke runs Rebuild on the dispatcher and blocks
        // the caller until it finishes.
        if (Dispatcher.CheckAccess()) Rebuild();
        else Dispatcher.Invoke(Rebuild);
    }

    /// <summary>
    /// Removes everything but the header at index 0, then appends the current card, the custom
    /// section and the downloaded section in that order, recreating every card on each call.
    /// </summary>
    private void Rebuild()
    {
        while (_panel.Children.Count > 1) _panel.Children.RemoveAt(1);

        // Falls back to the library's current wallpaper when the engine reports none; null shows
        // the not-set title with no badge.
        var active = _engine.ActiveWallpaper ?? _library.CurrentWallpaper;
        _panel.Children.Add(BuildCurrentCard(active));

        var custom = _library.CustomWallpapers.ToList();
        _panel.Children.Add(SectionHeader(L10n.Tr("自定义壁纸", "Custom wallpapers"), custom.Count));
        // An empty custom list gets a hint card, while an empty downloaded list shows only its
        // header with a count of 0.
        if (custom.Count == 0)
        {
            _panel.Children.Add(BuildEmptyHintCard(L10n.Tr("点击工具栏的「导入图片」，导入 PNG、JPEG、HEIC 或 TIFF 图片。自定义壁纸可直接应用并加入轮播。", "Use Import Image in the toolbar to add PNG, JPEG, HEIC or TIFF images. Custom wallpapers apply directly and join rotation."),
                new Thickness(0, 0, 0, 16)));
        }
        else
        {
            _panel.Children.Add(BuildCardGrid(custom));
        }

        var downloaded = _library.DownloadedWallpapers.ToList();
        _panel.Children.Add(SectionHeader(L10n.Tr("已下载", "Downloaded"), downloaded.Count));
        if (downloaded.Count > 0)
        {
            _panel.Children.Add(BuildCardGrid(downloaded));
        }
    }

    private MkCard BuildCurrentCard(Wallpaper? wallpaper)
    {
        var card = new MkCard { Padding = new Thickness(16), Margin = new Thickness(0, 0, 0, 20) };
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var thumb = new Border { Width = 152, Height = 86, CornerRadius = new CornerRadius(6), ClipToBounds = true };
        thumb.SetResourceReference(Border.BackgroundProperty, "ControlFillColorSecondaryBrush");
        if (wallpaper != null)
        {
            // A thumbnail that fails to render is skipped, leaving the placeholder background in
            // the fixed 152 by 86 frame.
            try
            {
                thumb.Child = new Image
                {
                    Source = WallpaperRenderer.RenderThumbnail(wallpaper),
                    Stretch = Stretch.UniformToFill
                };
            }
            catch { }
        }
        Grid.SetColumn(thumb, 0);
        grid.Children.Add(thumb);

        var info = new StackPanel { Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(info, 1);

        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        var title = new TextBlock
        {
            Text = wallpaper?.LocalizedTitle ?? L10n.Tr("未设置壁纸", "No wallpaper set"),
            FontSize = 18,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 460,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        title.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorPrimaryBrush");
        titleRow.Children.Add(title);
        if (wallpaper != null)
        {
            var badge = new Border
            {
                Background = Theme.Res("SystemFillColorSuccessBrush") ?? Brushes.Green,
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            badge.SetResourceReference(Border.CornerRadiusProperty, "ControlCornerRadius");
            badge.Child = new TextBlock
            {
                Text = L10n.Tr("使用中", "In use"),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White
            };
            titleRow.Children.Add(badge);
        }
        info.Children.Add(titleRow);
        grid.Children.Add(info);

        card.Content = grid;
        return card;
    }

    private Border SectionHeader(string title, int count)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 10) };
        var name = new TextBlock { Text = title, FontSize = 16, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        name.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorPrimaryBrush");
        row.Children.Add(name);
        var countLabel = new TextBlock { Text = count.ToString(), FontSize = 12, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 2, 0, 0) };
        countLabel.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorSecondaryBrush");
        row.Children.Add(countLabel);
        return new Border { Child = row, Margin = new Thickness(0, 4, 0, 0) };
    }

    private MkCard BuildEmptyHintCard(string message, Thickness margin)
    {
        var text = new TextBlock { Text = message, FontSize = 13, TextWrapping = TextWrapping.Wrap, LineHeight = 20 };
        text.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorSecondaryBrush");
        return new MkCard { Content = text, Margin = margin };
    }

    /// <summary>
    /// Unlike WallpaperGrid, every card here is created at once, with no batching or fade-in.
    /// </summary>
    private UniformWrapPanel BuildCardGrid(IEnumerable<Wallpaper> wallpapers)
    {
        var panel = new UniformWrapPanel();
        foreach (var wallpaper in wallpapers)
        {
            panel.Children.Add(new WallpaperCardView(wallpaper, _library, _engine, _theme, _state));
        }
        return panel;
    }
}
