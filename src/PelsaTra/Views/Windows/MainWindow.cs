/*
 * Lays the window out in code as a grid. The title bar spans both columns above a 200-pixel
 * navigation column and the page frame. Each navigation button is paired with its page object in a
 * list. Navigate shows a page in the frame and also highlights the matching button. All pages
 * receive the same library, engine, theme and state objects.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using PelsaTra.Engine;
using PelsaTra.Models;
using PelsaTra.Services;
using PelsaTra.Store;
using PelsaTra.Views.Pages;
using Wpf.Ui.Controls;
using Button = Wpf.Ui.Controls.Button;

namespace PelsaTra.Views.Windows;

/// <summary>
/// 主窗口：标题栏、左侧导航与页面区域，每个页面只创建一次。Ctrl+F 打开全局搜索；
/// 关闭时隐藏，托盘可再打开。
/// </summary>
public sealed class MainWindow : FluentWindow
{
    private readonly Frame _frame = new() { NavigationUIVisibility = NavigationUIVisibility.Hidden, Focusable = false };
    private readonly StackPanel _nav = new() { Margin = new Thickness(12, 8, 12, 12) };
    /// <summary>
    /// Pairs are kept in sidebar order, and index 0 is the page shown at start.
    /// </summary>
    private readonly List<(Button Button, object Page)> _pages = new();

    public MainWindow(WallpaperLibrary library, DesktopWallpaperEngine engine, ThemeService theme, AppStateController state)
    {
        Title = "麦壳壁纸 MaiKer";
        Icon = Theme.AppIcon();
        Width = 1280;
        Height = 820;
        MinWidth = 960;
        MinHeight = 600;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ExtendsContentIntoTitleBar = true;
        WindowCornerPreference = WindowCornerPreference.Round;
        WindowBackdropType = WindowBackdropType.Mica;

        AddPage(L10n.Tr("发现", "Discover"), new DiscoverPage(library, engine, theme, state));
        AddPage(L10n.Tr("全部壁纸", "All Wallpapers"), new AllWallpapersPage(library, engine, theme, state));
        AddPage(L10n.Tr("收藏", "Favorites"), new FavoritesPage(library, engine, theme, state));
        AddPage(L10n.Tr("我的壁纸", "My Wallpapers"), new MyWallpapersPage(library, engine, theme, state));
        AddPage(L10n.Tr("设置", "Settings"), new SettingsPage(library, engine, theme, state));
        // This runs before the layout is built, which works because the frame already exists as a
        // field. It also gives the first button its highlighted look.
        Navigate(_pages[0].Page);

        var layout = new Grid();
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var titleBar = new TitleBar { Title = "麦壳壁纸 MaiKer", ShowMinimize = true, ShowMaximize = true, ShowClose = true };
        Grid.SetColumnSpan(titleBar, 2);
        layout.Children.Add(titleBar);
        Grid.SetRow(_nav, 1);
        layout.Children.Add(_nav);
        Grid.SetRow(_frame, 1);
        Grid.SetColumn(_frame, 1);
        layout.Children.Add(_frame);
        Content = layout;

        PreviewKeyDown += (_, e) =>
        {
            // Only plain Ctrl+F counts; if Shift or Alt is also held, the key passes on. Handled
            // keeps the focused control from seeing the key, and each press opens a new search
            // window.
            if (e.Key != Key.F || Keyboard.Modifiers != ModifierKeys.Control) return;
            e.Handled = true;
            var search = new GlobalSearchWindow(library, engine);
            search.Show();
            search.Activate();
        };
        Closing += (_, e) =>
        {
            // Every close request is cancelled, so this window never closes itself and ending the
            // app has to happen elsewhere.
            e.Cancel = true;
            Hide();
        };
    }

    private void AddPage(string title, object page)
    {
        var button = new Button
        {
            Content = title,
            Appearance = ControlAppearance.Transparent,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 4)
        };
        button.Click += (_, _) => Navigate(page);
        _nav.Children.Add(button);
        _pages.Add((button, page));
    }

    private void Navigate(object page)
    {
        _frame.Navigate(page);
        // Pages are compared by reference, so only the button paired with this exact page instance
        // gets the Secondary look and all the others go transparent.
        foreach (var (button, shown) in _pages)
            button.Appearance = shown == page ? ControlAppearance.Secondary : ControlAppearance.Transparent;
    }
}
