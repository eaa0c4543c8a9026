/*
 * Builds the settings screen in code as a stack of setting rows inside a scroll viewer. The three
 * drop-down rows write straight back to the theme service, the app state and the wallpaper engine
 * as soon as the selection changes. The store URL row saves only when its button is clicked, and
 * then refreshes remote content through the library. The last row holds buttons that open the
 * legal pages.
 */
using System.Windows;
using System.Windows.Controls;
using PelsaTra.Controls;
using PelsaTra.Engine;
using PelsaTra.Models;
using PelsaTra.Services;
using PelsaTra.Store;

namespace PelsaTra.Views.Pages;

/// <summary>
/// 设置：外观、语言、壁纸缩放、云端商店地址，以及关于、用户协议与隐私政策。
/// </summary>
public sealed class SettingsPage : ScrollViewer
{
    public SettingsPage(WallpaperLibrary library, DesktopWallpaperEngine engine, ThemeService theme, AppStateController state)
    {
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        Padding = new Thickness(0, 0, 16, 0);

        var panel = new StackPanel { Margin = new Thickness(28, 24, 28, 24) };
        panel.Children.Add(new MkPageHeader
        {
            Title = L10n.Tr("设置", "Settings"),
            Description = L10n.Tr("外观、语言、壁纸与云端商店", "Appearance, language, wallpaper and cloud store"),
            Margin = new Thickness(0, 0, 0, 16)
        });

        panel.Children.Add(Row(L10n.Tr("外观", "Appearance"), L10n.Tr("浅色或深色界面", "Light or dark interface"),
            Choice([(ThemeMode.Light, L10n.Tr("浅色", "Light")), (ThemeMode.Dark, L10n.Tr("深色", "Dark"))],
                theme.Mode, mode => theme.Mode = mode)));
        // The choice reaches L10n at once. However, every label already built, on this page and
        // elsewhere, was translated when it was created and keeps its old text; only text produced
        // later uses the new language.
        panel.Children.Add(Row(L10n.Tr("语言", "Language"), L10n.Tr("重启应用后所有界面生效", "Applies to every screen after a restart"),
            Choice([(AppLanguage.FollowSystem, L10n.Tr("跟随系统", "Follow system")), (AppLanguage.Chinese, "中文"), (AppLanguage.English, "English")],
                state.Language, language => state.Language = language)));
        // The value is only stored here. The engine reads it on the next Apply, so the wallpaper
        // currently on the desktop is not redrawn.
        panel.Children.Add(Row(L10n.Tr("壁纸缩放", "Wallpaper scaling"), L10n.Tr("下次设置壁纸时生效", "Used the next time a wallpaper is set"),
            Choice([(WallpaperScalingMode.Fill, L10n.Tr("填充", "Fill")), (WallpaperScalingMode.Fit, L10n.Tr("适应", "Fit")),
                    (WallpaperScalingMode.Stretch, L10n.Tr("拉伸", "Stretch")), (WallpaperScalingMode.Center, L10n.Tr("居中", "Center"))],
                engine.ScalingMode, mode => engine.ScalingMode = mode)));

        var urlBox = new Wpf.Ui.Controls.TextBox { Text = RemoteSourceConfig.BaseUrl, Width = 280 };
        var saveButton = new Wpf.Ui.Controls.Button { Content = L10n.Tr("保存", "Save"), Margin = new Thickness(8, 0, 0, 0) };
        var urlEditor = new StackPanel { Orientation = Orientation.Horizontal };
        urlEditor.Children.Add(urlBox);
        urlEditor.Children.Add(saveButton);
        var storeRow = Row(L10n.Tr("云端商店地址", "Cloud store URL"),
            L10n.Tr("https 地址；http 仅限本机", "An https address; http only on this computer"), urlEditor);
        // An invalid address leaves both the stored URL and the box text unchanged and skips the
        // refresh. After a valid save, the row shows a progress message until the remote refresh
        // completes, then a plain saved message.
        saveButton.Click += async (_, _) =>
        {
            if (!state.TrySetStoreUrl(urlBox.Text))
            {
                storeRow.Description = L10n.Tr("地址无效，仍使用原地址", "Invalid URL — the previous one is kept");
                return;
            }
            storeRow.Description = L10n.Tr("已保存，正在刷新云端内容…", "Saved — refreshing cloud content…");
            await library.RefreshRemoteAsync();
            storeRow.Description = L10n.Tr("已保存", "Saved");
        };
        panel.Children.Add(storeRow);

        var legal = new StackPanel { Orientation = Orientation.Horizontal };
        legal.Children.Add(LinkButton(L10n.Tr("关于", "About"), LegalPagesView.ShowAbout));
        legal.Children.Add(LinkButton(L10n.Tr("用户协议", "Terms of Service"), LegalPagesView.ShowTerms));
        legal.Children.Add(LinkButton(L10n.Tr("隐私政策", "Privacy Policy"), LegalPagesView.ShowPrivacy));
        panel.Children.Add(Row(L10n.Tr("关于麦壳壁纸", "About MaiKer"), "", legal));

        Content = panel;
    }

    private static MkSettingRow Row(string title, string description, UIElement content) =>
        new() { Title = title, Description = description, Content = content };

    /// <summary>
    /// Each item carries its value in Tag, and the initial selection is found by default equality
    /// with the current value. If nothing matches, FindIndex returns -1 and the box starts with no
    /// selection. The handler is attached after the initial selection, so building the box does not
    /// call apply.
    /// </summary>
    private static ComboBox Choice<T>((T Value, string Label)[] options, T current, Action<T> apply)
    {
        var box = new ComboBox { MinWidth = 160 };
        foreach (var (value, label) in options) box.Items.Add(new ComboBoxItem { Content = label, Tag = value });
        box.SelectedIndex = Array.FindIndex(options, option => EqualityComparer<T>.Default.Equals(option.Value, current));
        // The cast back to T holds because this method fills the box only with ComboBoxItems whose
        // Tag is a T.
        box.SelectionChanged += (_, _) => apply((T)((ComboBoxItem)box.SelectedItem).Tag);
        return box;
    }

    private static Wpf.Ui.Controls.Button LinkButton(string text, Action open)
    {
        var button = new Wpf.Ui.Controls.Button { Content = text, Margin = new Thickness(8, 0, 0, 0) };
        button.Click += (_, _) => open();
        return button;
    }
}
