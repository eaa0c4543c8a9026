using System;
using System.Linq;

namespace PelsaTra.Store;

public readonly record struct PixelSize(int Width, int Height);

/// <summary>Progresso de um download em curso: fração 0–1, o total quando o servidor o declara,
/// a taxa de transferência e os bytes já recebidos.</summary>
public readonly record struct DownloadProgressInfo(
    double Progress, long? TotalBytes, double BytesPerSecond, long DownloadedBytes)
{
    /// <summary>O total é conhecido?</summary>
    public bool HasTotal => TotalBytes is > 0;
    /// <summary>Tempo estimado restante em segundos (null sem total ou sem taxa estável).</summary>
    public double? RemainingSeconds => HasTotal && BytesPerSecond > 1
        ? System.Math.Max(0, (TotalBytes!.Value - DownloadedBytes) / BytesPerSecond)
        : null;
}

/// <summary>
/// Configuração da Store remota: a URL base guardada nas preferências locais e as URLs
/// derivadas dela (<c>manifest.json</c> e ficheiros de conteúdo).
/// </summary>
public static class RemoteSourceConfig
{
    /// <summary>Chave de preferência da URL base.</summary>
    public const string BaseUrlKey = "remoteBaseURL";

    /// <summary>URL padrão, usada quando não há URL válida guardada.</summary>
    public const string DefaultBaseUrl = "https://wallpaper-store.example/";

    private static AppSettings? _settings;

    /// <summary>Liga a configuração às preferências da aplicação.</summary>
    public static void Initialize(AppSettings settings) => _settings = settings;

    /// <summary>URL base da Store: o valor guardado nas preferências, se não for vazio e for
    /// válido; senão, o padrão.</summary>
    public static string BaseUrl
    {
        get
        {
            // Before Initialize, _settings is null and the default URL is returned.
            string? raw = _settings?.GetString(BaseUrlKey)?.Trim();
            return !string.IsNullOrEmpty(raw) && ValidateBaseUrl(raw) is not null
                ? raw
                : DefaultBaseUrl;
        }
        // The value is stored without validation; an invalid one is ignored on read and the
        // default is used instead.
        set => _settings?.Set(BaseUrlKey, value);
    }

    /// <summary>Valida antes de guardar: <c>https</c>, ou <c>http</c> só em loopback, sem
    /// credenciais embutidas; devolve a URL sem query nem fragmento ou null se inválida.</summary>
    public static Uri? ValidateBaseUrl(string raw)
    {
        if (!Uri.TryCreate(raw.Trim(), UriKind.Absolute, out var uri)) return null;
        if (uri.UserInfo.Length > 0) return null;
        string scheme = uri.Scheme.ToLowerInvariant(), host = uri.Host.ToLowerInvariant();
        bool loopback = host is "localhost" or "127.0.0.1" or "[::1]";
        if (scheme != "https" && !(scheme == "http" && loopback)) return null;
        return new UriBuilder(uri) { Query = "", Fragment = "" }.Uri;
    }

    /// <summary>O manifesto: a URL base + <c>manifest.json</c>.</summary>
    public static Uri? ManifestUrl => BuildUrl(BaseUrl, "manifest.json");

    /// <summary>URL de um ficheiro do servidor: codifica segmento a segmento e recusa a
    /// travessia de caminho — o caminho é relativo, sem volta acima da raiz.</summary>
    public static Uri? RemoteFileUrl(string file)
    {
        string[] parts = file.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // Empty segments are already removed, so "a//b" becomes a/b. A leading slash, only
        // slashes, or any "." or ".." segment gives null.
        if (parts.Length == 0 || file.StartsWith('/') || parts.Any(p => p is "." or "..")) return null;
        // BaseUrl returns the stored string as typed, so it is validated again here to drop its
        // query and fragment.
        Uri? root = ValidateBaseUrl(BaseUrl);
        if (root is null) return null;
        var builder = new UriBuilder(root);
        string basePath = root.AbsolutePath.TrimEnd('/');
        builder.Path = string.Join('/', new[] { basePath }.Concat(parts.Select(Uri.EscapeDataString))
            .Where(p => p.Length > 0));
        return builder.Uri;
    }

    /// <summary>O URL de um ficheiro com a versão na query (<c>?v=…</c>); sem versão, o URL
    /// simples.</summary>
    public static Uri? VersionedUrl(string? file, string? version)
    {
        Uri? url = file is not null ? RemoteFileUrl(file) : null;
        if (url is null) return null;
        // Any existing query is replaced by "v=".
        return string.IsNullOrEmpty(version) ? url : new UriBuilder(url)
        {
            Query = "v=" + Uri.EscapeDataString(version!)
        }.Uri;
    }

    private static Uri? BuildUrl(string baseUrl, string path)
    {
        Uri? root = ValidateBaseUrl(baseUrl);
        return root is null ? null : new UriBuilder(root)
        {
            Path = root.AbsolutePath.TrimEnd('/') + "/" + path
        }.Uri;
    }
}
