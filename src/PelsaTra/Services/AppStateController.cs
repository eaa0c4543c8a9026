/*
 * Keeps the interface language in settings and mirrors it into L10n. It also validates a cloud
 * store address before storing it in RemoteSourceConfig.
 */
using PelsaTra.Models;
using PelsaTra.Store;

namespace PelsaTra.Services;

/// <summary>应用级状态：界面语言与云端商店地址，保存在设置中。</summary>
public sealed class AppStateController
{
    private const string LanguageKey = "appLanguage";
    private readonly AppSettings _settings;

    public AppStateController(AppSettings settings)
    {
        _settings = settings;
        // The stored language is copied into L10n at construction, so strings translated
        // afterwards follow the saved choice rather than the default.
        L10n.Language = Language;
    }

    /// <summary>界面语言；L10n 立即跟随。</summary>
    public AppLanguage Language
    {
        get => _settings.GetEnum(LanguageKey, AppLanguage.FollowSystem);
        set
        {
            _settings.SetEnum(LanguageKey, value);
            L10n.Language = value;
        }
    }

    /// <summary>校验后保存商店地址；无效时保留原地址并返回 false。</summary>
    public bool TrySetStoreUrl(string raw)
    {
        var url = RemoteSourceConfig.ValidateBaseUrl(raw);
        if (url is null) return false;
        RemoteSourceConfig.BaseUrl = url.ToString();
        return true;
    }
}
