/*
 * Picks the Chinese or English string from one shared language setting. Under FollowSystem the UI
 * culture is checked on every call, so "zh-CN" gives Chinese and "en-US" gives English.
 */
using System.Globalization;

namespace PelsaTra.Models;

/// <summary>中英双语文案：跟随应用语言，「跟随系统」时中文系统界面显示中文，否则英文。</summary>
public static class L10n
{
    public static AppLanguage Language { get; set; } = AppLanguage.FollowSystem;

    public static bool IsEnglish => Language switch
    {
        AppLanguage.English => true,
        AppLanguage.Chinese => false,
        _ => !CultureInfo.CurrentUICulture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase)
    };

    public static string Tr(string chinese, string english) => IsEnglish ? english : chinese;
}
