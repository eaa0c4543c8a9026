/*
 * Builds a clickable card for one wallpaper: a thumbnail with overlays for resolution, current-use
 * markers and download status, then a title, a subtitle, and favorite and share buttons. The card
 * reads everything it shows from the wallpaper library. It listens to the library's download,
 * thumbnail-cache and property-change events only while loaded, and marshals each event to the UI
 * thread before touching controls. Download state decides what the overlay shows (a progress
 * panel, a retry prompt or nothing), and every state refresh also rebuilds the badges. Clicking
 * elsewhere on the card opens the detail window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PelsaTra.Engine;
using PelsaTra.Models;
using PelsaTra.Services;
using PelsaTra.Store;
using Wpf.Ui.Controls;
using Button = Wpf.Ui.Controls.Button;
using Image = System.Windows.Controls.Image;
using TextBlock = System.Windows.Controls.TextBlock;
using ProgressBar = System.Windows.Controls.ProgressBar;
using MessageBox = System.Windows.MessageBox;

namespace PelsaTra.Views;

public sealed class WallpaperCardView : Border
{
    private readonly Wallpaper _wallpaper;
    private readonly WallpaperLibrary _library;
    private readonly DesktopWallpaperEngine _engine;
    private readonly ThemeService _theme;
    private readonly AppStateController _state;
    private readonly Grid _thumbGrid;
    /// <summary>
    /// Rebuilt from scratch by BuildBadges on each refresh, so it holds only the top-right badge
    /// row.
    /// </summary>
    private readonly Grid _badgeOverlay;
    private Image _image;
    private Border _inUsePill;
    /// <summary>
    /// Covers the thumbnail; its Child is swapped between _progressPanel and a freshly built
    /// failure prompt, depending on download state.
    /// </summary>
    private Border _downloadOverlay;
    private Border _progressPanel;
    private ProgressBar _progressBar;
    private TextBlock _progressText;
    /// <summary>
    /// Guards against attaching the library handlers twice, since Loaded and Unloaded can fire more
    /// than once for the same element.
    /// </summary>
    private bool _subscribed;

    /// <summary>
    /// state may be null; it is only passed on to the detail window.
    /// </summary>
    public WallpaperCardView(Wallpaper wallpaper, WallpaperLibrary library, DesktopWallpaperEngine engine, ThemeService theme, AppStateController state = null)
    {
        _wallpaper = wallpaper;
        _library = library;
        _engine = engine;
        _theme = theme;
        _state = state;
        Cursor = Cursors.Hand;
        CornerRadius = new CornerRadius(8);
        BorderThickness = new Thickness(1);
        Theme.Bind(this, BackgroundProperty, "CardBackgroundFillColorDefaultBrush");
        Theme.Bind(this, BorderBrushProperty, "CardStrokeColorDefaultBrush");

        var panel = new StackPanel();
        Child = panel;

        var thumbHost = new Border
        {
            CornerRadius = new CornerRadius(8),
            Height = 150,
            ClipToBounds = true
        };
        Theme.Bind(thumbHost, BackgroundProperty, "ControlFillColorSecondaryBrush");

        var thumb = new Image
        {
            Stretch = Stretch.UniformToFill,
            SnapsToDevicePixels = true
        };
        RenderOptions.SetBitmapScalingMode(thumb, BitmapScalingMode.HighQuality);
        _image = thumb;
        // Only _image is needed here, so the source can be set before the grid that holds it
        // exists.
        UpdateThumbSource();
        _thumbGrid = new Grid();
        _thumbGrid.Children.Add(thumb);
        Theme.SetRoundedClip(_thumbGrid, 8, true);
        thumbHost.Child = _thumbGrid;

        _badgeOverlay = new Grid();
        _thumbGrid.Children.Add(_badgeOverlay);

        // Bottom-left: "In use" pill, only shown for the currently applied wallpaper
        var inUsePanel = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(8, 0, 0, 8)
        };
        // Must exist before BuildBadges runs, because BuildBadges sets this pill's Visibility.
        _inUsePill = BuildInUsePill();
        inUsePanel.Children.Add(_inUsePill);
        _thumbGrid.Children.Add(inUsePanel);

        BuildBadges();

        panel.Children.Add(thumbHost);

        // Added after the badges so that, as a later Grid child, the download overlay draws above
        // them and the thumbnail. It must also exist before UpdateDownloadUi at the end of the
        // constructor, which returns early while it is null.
        BuildDownloadOverlay();
        _thumbGrid.Children.Add(_downloadOverlay);

        var inner = new StackPanel { Margin = new Thickness(12, 10, 12, 10) };
        var titleText = new TextBlock
        {
            Text = wallpaper.LocalizedTitle,
            FontSize = 14,
            FontWeight = FontWeights.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        titleText.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorPrimaryBrush");
        inner.Children.Add(titleText);
        var subtitleText = new TextBlock
        {
            Text = wallpaper.LocalizedSubtitle,
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 2, 0, 4)
        };
        subtitleText.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorSecondaryBrush");
        inner.Children.Add(subtitleText);

        var actionsRow = new DockPanel { Margin = new Thickness(0, 2, 0, 0) };
        // The third argument starts the heart filled when the wallpaper is already a favorite.
        var favoriteButton = MakeIconButton(SymbolRegular.Heart24, L10n.Tr("收藏", "Favorite"), _library.IsFavorite(wallpaper));
        favoriteButton.Click += (_, e) =>
        {
            // Marks the routed Click handled so it does not bubble any further up the tree.
            e.Handled = true;
            _library.ToggleFavorite(wallpaper);
            // Re-reads the favorite state from the library after toggling instead of flipping the
            // icon locally, so the icon matches whatever the library recorded.
            RefreshFavoriteIcon(favoriteButton);
        };
        DockPanel.SetDock(favoriteButton, Dock.Right);
        actionsRow.Children.Add(favoriteButton);

        var shareButton = MakeIconButton(SymbolRegular.Share24, L10n.Tr("分享卡片", "Share card"));
        shareButton.Click += async (_, e) =>
        {
            e.Handled = true;
            // Caches the thumbnail first so the share renderer has an image to draw; the
            // confirmation appears only when the copy reports success.
            await _library.EnsureThumbnailCachedAsync(_wallpaper);
            if (ShareCardRenderer.CopyToClipboard(_wallpaper, _library))
            {
                MessageBox.Show(L10n.Tr("分享卡片已复制到剪贴板", "Share card copied to clipboard"), "麦壳壁纸 MaiKer");
            }
        };
        DockPanel.SetDock(shareButton, Dock.Right);
        actionsRow.Children.Add(shareButton);
        inner.Children.Add(actionsRow);

        panel.Children.Add(inner);

        MouseEnter += (_, _) => ApplyHover(true);
        MouseLeave += (_, _) => ApplyHover(false);
        // Clicks that the buttons or the retry prompt mark handled never reach this handler; other
        // clicks open the detail window with the same services the card holds.
        MouseLeftButtonUp += (_, _) => WallpaperDetailWindow.Open(wallpaper, library, _engine, _state, theme);
        // Handlers are attached only while the card is in the visual tree; Unloaded detaches them
        // so the library's event lists stop referencing a card that is gone.
        Loaded += (_, _) => Subscribe();
        Unloaded += (_, _) => Unsubscribe();

        // Sets the initial overlay from the library's current state, since the events report only
        // later changes.
        UpdateDownloadUi();
    }

    private void Subscribe()
    {
        if (_subscribed) return;
        _subscribed = true;
        _library.DownloadStateChanged += OnDownloadStateChanged;
        _library.ThumbnailCacheUpdated += OnThumbnailCacheUpdated;
        _library.DownloadProgressChanged += OnDownloadProgressChanged;
        _library.PropertyChanged += OnLibraryPropertyChanged;
    }

    private void Unsubscribe()
    {
        if (!_subscribed) return;
        _subscribed = false;
        _library.DownloadStateChanged -= OnDownloadStateChanged;
        _library.ThumbnailCacheUpdated -= OnThumbnailCacheUpdated;
        _library.DownloadProgressChanged -= OnDownloadProgressChanged;
        _library.PropertyChanged -= OnLibraryPropertyChanged;
    }

    private void ApplyHover(bool hover)
    {
        if (hover)
        {
            var elevated = Theme.Res("CardBackgroundFillColorSecondaryBrush");
            var stroke = Theme.Res("ControlStrokeColorDefaultBrush");
            // Theme.Res gives a one-off value here, and a missing resource leaves the current
            // brush in place; leaving the card rebinds both properties as the constructor does.
            if (elevated != null) Background = elevated;
            if (stroke != null) BorderBrush = stroke;
        }
        else
        {
            Theme.Bind(this, BackgroundProperty, "CardBackgroundFillColorDefaultBrush");
            Theme.Bind(this, BorderBrushProperty, "CardStrokeColorDefaultBrush");
        }
    }

    private static Button MakeIconButton(SymbolRegular symbol, string tooltip, bool filled = false)
    {
        var icon = Theme.Icon(symbol, 15, filled);
        // Filled icons use the critical brush; RefreshFavoriteIcon applies the same rule after a
        // toggle.
        icon.SetResourceReference(Control.ForegroundProperty, filled ? "SystemFillColorCriticalBrush" : "TextFillColorSecondaryBrush");
        return new Button
        {
            Appearance = ControlAppearance.Transparent,
            Padding = new Thickness(6, 4, 6, 4),
            Margin = new Thickness(2, 0, 0, 0),
            Icon = icon,
            ToolTip = tooltip
        };
    }

    private void RefreshFavoriteIcon(Button button)
    {
        var nowFavorite = _library.IsFavorite(_wallpaper);
        if (button.Icon is SymbolIcon icon)
        {
            icon.Symbol = SymbolRegular.Heart24;
            icon.Filled = nowFavorite;
            icon.SetResourceReference(Control.ForegroundProperty, nowFavorite ? "SystemFillColorCriticalBrush" : "TextFillColorSecondaryBrush");
        }
    }

    private void OnLibraryPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only changes to the current wallpaper matter here, because they move the in-use dot and
        // pill between cards.
        if (e.PropertyName == nameof(WallpaperLibrary.CurrentWallpaper))
        {
            // Library events may arrive off the UI thread; Invoke runs the rebuild on the
            // dispatcher and waits for it to finish.
            if (Dispatcher.CheckAccess()) BuildBadges();
            else Dispatcher.Invoke(BuildBadges);
        }
    }

    private void OnDownloadStateChanged(string url)
    {
        // Every card hears every download event, so each handler first filters by this wallpaper's
        // own URL.
        if (url != CurrentRemoteUrl) return;
        if (Dispatcher.CheckAccess()) UpdateDownloadUi();
        else Dispatcher.Invoke(UpdateDownloadUi);
    }

    private void OnThumbnailCacheUpdated(string url)
    {
        // A cache update for either the thumbnail URL or the preview URL can supply a new image
        // for this card.
        if (url != CurrentThumbnailUrl && url != CurrentPreviewUrl) return;
        if (Dispatcher.CheckAccess()) UpdateThumbSource();
        else Dispatcher.Invoke(UpdateThumbSource);
    }

    private void UpdateThumbSource()
    {
        try
        {
            // Only remote wallpapers look in the thumbnail cache; if nothing is cached yet, or the
            // wallpaper is local, a thumbnail is rendered instead. Any exception is swallowed, and
            // the image keeps its previous source.
            if (_wallpaper.RemoteFileUrl != null)
            {
                var cached = WallpaperLibrary.LoadCachedThumbnail(_wallpaper);
                if (cached != null)
                {
                    _image.Source = cached;
                    return;
                }
            }
            _image.Source = WallpaperRenderer.RenderThumbnail(_wallpaper);
        }
        catch { }
    }

    /// <summary>
    /// Null URLs become empty strings, so the event filters compare plain strings.
    /// </summary>
    private string CurrentRemoteUrl => _wallpaper.RemoteFileUrl ?? "";
    private string CurrentThumbnailUrl => _wallpaper.RemoteThumbnailUrl ?? "";
    private string CurrentPreviewUrl => _wallpaper.RemotePreviewUrl ?? "";

    private void OnDownloadProgressChanged(string url, DownloadProgressInfo info)
    {
        if (url != CurrentRemoteUrl) return;
        if (!Dispatcher.CheckAccess())
        {
            // The info object is captured in the lambda, so the UI-thread call receives the same
            // progress report.
            Dispatcher.Invoke(() => UpdateDownloadProgress(info));
            return;
        }
        UpdateDownloadProgress(info);
    }

    private void BuildBadges()
    {
        // Clears and rebuilds the whole row on each call, so repeated calls never stack duplicate
        // badges.
        _badgeOverlay.Children.Clear();
        var panel = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 8, 8, 0)
        };
        // The resolution badge is always shown; the dot after it appears only on the applied
        // wallpaper, matched by Id, and a null CurrentWallpaper matches no card.
        panel.Children.Add(MiniBadge(_library.ResolutionLabelFor(_wallpaper)));

        var isCurrent = _library.CurrentWallpaper?.Id == _wallpaper.Id;
        if (isCurrent)
        {
            // Falls back to a fixed brush when the theme has no success brush.
            var dot = new Border
            {
                Width = 8,
                Height = 8,
                CornerRadius = new CornerRadius(999),
                Background = Theme.Res("SystemFillColorSuccessBrush") ?? System.Windows.Media.Brushes.LimeGreen,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 2, 0)
            };
            panel.Children.Add(dot);
        }
        _badgeOverlay.Children.Add(panel);

        // In-use pill lives bottom-left, only visible on the applied wallpaper
        _inUsePill.Visibility = isCurrent ? Visibility.Visible : Visibility.Collapsed;
    }

    private Border BuildInUsePill()
    {
        // Starts collapsed; BuildBadges decides its visibility.
        var pill = new Border
        {
            Padding = new Thickness(8, 3, 8, 3),
            Background = new SolidColorBrush(Color.FromArgb(217, 15, 123, 15)),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            Visibility = Visibility.Collapsed
        };
        pill.SetResourceReference(System.Windows.Controls.Border.CornerRadiusProperty, "ControlCornerRadius");
        var content = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        var check = Theme.Icon(SymbolRegular.Checkmark20, 11, true);
        check.Foreground = System.Windows.Media.Brushes.White;
        content.Children.Add(check);
        content.Children.Add(new TextBlock
        {
            Text = L10n.Tr("使用中", "In use"),
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            Foreground = System.Windows.Media.Brushes.White,
            Margin = new Thickness(4, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        });
        pill.Child = content;
        return pill;
    }

    private static Border MiniBadge(string text)
    {
        var badge = new Border
        {
            Padding = new Thickness(7, 3, 7, 3),
            Margin = new Thickness(0, 0, 6, 0),
            Background = new SolidColorBrush(Color.FromArgb(166, 14, 16, 22)),
            VerticalAlignment = VerticalAlignment.Top
        };
        badge.SetResourceReference(System.Windows.Controls.Border.CornerRadiusProperty, "ControlCornerRadius");
        badge.Child = new TextBlock
        {
            Text = text,
            FontSize = 10,
            FontWeight = FontWeights.SemiBold,
            Foreground = System.Windows.Media.Brushes.White
        };
        return badge;
    }

    private void BuildDownloadOverlay()
    {
        // Both this panel and the outer overlay start collapsed; UpdateDownloadUi reveals them.
        _progressPanel = new Border
        {
            CornerRadius = new CornerRadius(8),
            Background = new SolidColorBrush(Color.FromArgb(140, 10, 12, 18)),
            Padding = new Thickness(10),
            Margin = new Thickness(12),
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = Visibility.Collapsed
        };
        var stack = new StackPanel();
        _progressBar = new ProgressBar
        {
            Minimum = 0,
            Maximum = 100,
            Value = 0,
            Height = 4
        };
        _progressBar.SetResourceReference(Control.ForegroundProperty, "AccentFillColorDefaultBrush");
        stack.Children.Add(_progressBar);
        _progressText = new TextBlock
        {
            FontSize = 11,
            Foreground = System.Windows.Media.Brushes.White,
            TextAlignment = System.Windows.TextAlignment.Center,
            Margin = new Thickness(0, 6, 0, 0)
        };
        stack.Children.Add(_progressText);
        _progressPanel.Child = stack;
        _downloadOverlay = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(89, 5, 6, 10)),
            Visibility = Visibility.Collapsed,
            Child = _progressPanel
        };
    }

    private void UpdateDownloadUi()
    {
        var state = _library.DownloadStateFor(_wallpaper);
        if (_downloadOverlay == null) return;
        switch (state)
        {
            // Downloading puts the progress panel back as the overlay's child, which replaces a
            // failure prompt left from an earlier attempt. With no progress report yet, it shows a
            // connecting line instead of numbers.
            case RemoteDownloadState.Downloading:
                _downloadOverlay.Visibility = Visibility.Visible;
                _downloadOverlay.Child = _progressPanel;
                _progressPanel.Visibility = Visibility.Visible;
                if (_library.DownloadProgressFor(_wallpaper) is DownloadProgressInfo info)
                    UpdateDownloadProgress(info);
                else
                    _progressText.Text = L10n.Tr("正在连接…", "Connecting…");
                break;
            // Each failure builds a new retry prompt, replacing whatever the overlay showed
            // before.
            case RemoteDownloadState.Failed:
                _downloadOverlay.Visibility = Visibility.Visible;
                _progressPanel.Visibility = Visibility.Collapsed;
                _downloadOverlay.Child = BuildFailedOverlay();
                break;
            // Any other state hides the overlay and restores the progress panel, so the next
            // download finds it in place.
            default:
                _downloadOverlay.Visibility = Visibility.Collapsed;
                _downloadOverlay.Child = _progressPanel;
                break;
        }
        // Badges are rebuilt on every download-state refresh, including the one from the
        // constructor.
        BuildBadges();
    }

    private Border BuildFailedOverlay()
    {
        var failed = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(140, 10, 12, 18)),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10),
            Margin = new Thickness(12),
            VerticalAlignment = VerticalAlignment.Center,
            Cursor = Cursors.Hand,
            ToolTip = L10n.Tr("点击重试", "Click to retry")
        };
        failed.Child = new TextBlock
        {
            Text = L10n.Tr("下载失败 · 点击重试", "Failed · tap to retry"),
            FontSize = 11,
            Foreground = new SolidColorBrush(Color.FromRgb(255, 138, 138)),
            TextAlignment = System.Windows.TextAlignment.Center
        };
        failed.MouseLeftButtonUp += async (_, e) =>
        {
            // Handling the mouse-up keeps it from reaching the card, so a retry click does not
            // also open the detail window. Progress and the resulting state arrive later through
            // the library's events.
            e.Handled = true;
            await _library.DownloadAsync(_wallpaper, null);
        };
        return failed;
    }

    private void UpdateDownloadProgress(DownloadProgressInfo info)
    {
        // Returns early until BuildDownloadOverlay has created the bar.
        if (_progressBar == null) return;
        // Without a known total, the bar runs indeterminate and the text shows only the bytes
        // received.
        var indeterminate = !info.HasTotal;
        _progressBar.IsIndeterminate = indeterminate;
        if (!indeterminate)
            _progressBar.Value = Math.Clamp(info.Progress * 100, 0, 100);

        // Example: Progress 0.426 sets the bar to 42.6, and with 1.50 MB of 3.52 MB received the
        // text reads "43%  1.50 MB/3.52 MB"; a Progress above 1 is clamped to 100 on the bar.
        string line;
        // Progress of 1 or more switches the text to the verifying message, and the speed suffix
        // is then left off.
        if (info.Progress >= 1) line = L10n.Tr("校验中…", "Verifying…");
        else if (indeterminate) line = FormatBytes(info.DownloadedBytes);
        else line = $"{info.Progress * 100:0}%  {FormatBytes(info.DownloadedBytes)}/{FormatBytes(info.TotalBytes!.Value)}";

        // Speed is appended only above 1 byte per second, and it is truncated to whole bytes
        // before formatting.
        if (info.BytesPerSecond > 1 && info.Progress < 1)
            line += "  · " + FormatBytes((long)info.BytesPerSecond) + "/s";

        _progressText.Text = line;
    }

    private static string FormatBytes(long bytes)
    {
        // Divides by 1024 until the value drops below 1024 or the GB suffix is reached, so very
        // large counts stay in GB, for example 5120 GB.
        string[] suffix = { "B", "KB", "MB", "GB" };
        double v = bytes;
        int i = 0;
        while (v >= 1024 && i < suffix.Length - 1) { v /= 1024; i++; }
        // Plain bytes and values of 100 or more get no decimals, values from 10 get one, and
        // smaller values get two. So 500 stays "500 B", 1536 becomes 1.5 and prints as "1.50 KB",
        // and 157286400 becomes "150 MB".
        var decimals = i == 0 || v >= 100 ? 0 : v >= 10 ? 1 : 2;
        return v.ToString("F" + decimals) + " " + suffix[i];
    }
}
