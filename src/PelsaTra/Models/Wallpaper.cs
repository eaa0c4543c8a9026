/*
 * Defines the wallpaper item and the three ways it can be shown: a gradient theme, a geometry
 * style or an image file path. The localized properties switch through L10n on every read. When
 * the English field is missing they fall back to the Chinese one.
 */
namespace PelsaTra.Models;

/// <summary>一张壁纸：云端商店的条目、生成的渐变/几何图，或本地导入的图片。</summary>
public sealed class Wallpaper
{
    public required string Id { get; init; }
    public required string Title { get; init; }
    public string? TitleEn { get; init; }
    public string Subtitle { get; init; } = "";
    public string? SubtitleEn { get; init; }
    public string[] Tags { get; init; } = [];
    public string[]? TagsEn { get; init; }
    public WallpaperCategory Category { get; init; }
    public required WallpaperKind Kind { get; init; }
    public int? PixelWidth { get; init; }
    public int? PixelHeight { get; init; }
    public bool IsCustom { get; init; }

    /// <summary>云端图片与其缩略图、预览图；无需下载的壁纸为 null。</summary>
    public string? RemoteFileUrl { get; init; }
    public string? RemoteThumbnailUrl { get; init; }
    public string? RemotePreviewUrl { get; init; }
    /// <summary>清单给出的图片 SHA-256，下载完成后校验。</summary>
    public string? RemoteSha256 { get; init; }

    public string LocalizedTitle => L10n.Tr(Title, TitleEn ?? Title);
    public string LocalizedSubtitle => L10n.Tr(Subtitle, SubtitleEn ?? Subtitle);
    /// <summary>
    /// The Chinese tags are used when the English list is null and also when it is empty.
    /// </summary>
    public string[] LocalizedTags => L10n.IsEnglish && TagsEn is { Length: > 0 } ? TagsEn : Tags;
    public string LocalizedCategoryDisplay => L10n.Tr(Category.DisplayName(), Category.EnglishName());
}

/// <summary>壁纸的呈现方式。</summary>
public abstract record WallpaperKind
{
    /// <summary>分享卡片上显示的类型。</summary>
    public abstract string Badge { get; }

    /// <summary>图片文件；生成类壁纸为 null。</summary>
    public virtual string? LocalFilePath => null;
}

public sealed record StillGradientKind(GradientTheme Theme) : WallpaperKind
{
    public override string Badge => L10n.Tr("渐变", "Gradient");
}

public sealed record StillGeometryKind(GeometryStyle Style) : WallpaperKind
{
    public override string Badge => L10n.Tr("几何", "Geometry");
}

/// <summary>
/// Only the image kind reports a file path. The rotation service uses it to skip images whose file
/// is not on disk, while generated kinds always pass.
/// </summary>
public sealed record StillImageKind(string Path) : WallpaperKind
{
    public override string Badge => L10n.Tr("静态图片", "Still image");
    public override string? LocalFilePath => Path;
}
