/*
 * Builds and opens the app's About, Terms of Service and Privacy Policy windows entirely in code.
 * Each public entry point builds a fresh content tree and passes it with a title to Show, which
 * puts it in a new non-modal window and tracks that window in a shared list until it closes. The
 * builders stack text made by three factories (Title, Heading and Body) in a StackPanel, then pass
 * the panel through Wrap to add scrolling and padding. The Terms and Privacy builders choose
 * Chinese or English text once, at build time, while colours come from dynamic resource references
 * that keep following the theme.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelsaTra.Services;

namespace PelsaTra.Views;

/// <summary>
/// 应用内的关于 / 用户协议 / 隐私政策页。
/// </summary>
public static class LegalPagesView
{
    private const string BrandName = "麦壳壁纸 MaiKer";
    /// <summary>
    /// SiteUrl, SupportEmail, Company, CompanyEn and Icp are interpolated into the Terms and
    /// Privacy headers and footers, and SiteUrl and SupportEmail also into About. Changing a value
    /// here therefore updates every place it appears, in both language branches.
    /// </summary>
    private const string SiteUrl = "https://wallpaper-app.example";
    private const string SupportEmail = "support@wallpaper-app.example";
    private const string Company = "示例数码科技有限公司";
    private const string CompanyEn = "Example Digital Technology Co., Ltd.";
    private const string Address = "示例省示例市示例区示例路1号";
    private const string Icp = "ICP备00000000号-1";
    /// <summary>
    /// Shown only in the first body line of the About page. It is a literal here and is not read
    /// from the assembly.
    /// </summary>
    private const string Version = "0.2.7";

    /// <summary>
    /// Each call builds new content and opens a new window. An About, Terms or Privacy window that
    /// is already open is neither reused nor brought forward, so two calls give two independent
    /// windows.
    /// </summary>
    public static void ShowAbout() => Show("关于麦壳壁纸", BuildAbout());
    public static void ShowTerms() => Show("用户协议", BuildTerms());
    public static void ShowPrivacy() => Show("隐私政策", BuildPrivacy());

    // ── 窗口 ────────────────────────────────────────────────────────────
    private static readonly List<Window> _openWindows = new();

    /// <summary>
    /// Wraps an already built content tree in a new top-level window of fixed default size
    /// (640×720, with a 480×400 minimum) that is centred on the screen, registers it in
    /// _openWindows and shows it without blocking the caller.
    /// </summary>
    private static void Show(string title, UIElement content)
    {
        // Owner is the application's main window when there is one, so the page stays above it and
        // closes with it. When Application.Current or its MainWindow is null, the page opens
        // unowned. WPF rejects an owner that has never been shown, so these entry points should be
        // called only after the main window is up.
        var w = new Window
        {
            Title = title,
            Width = 640,
            Height = 720,
            MinWidth = 480,
            MinHeight = 400,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Content = content,
            Owner = Application.Current?.MainWindow
        };
        // 跟随应用当前主题（避免固定浅色背景）
        w.SetResourceReference(Control.BackgroundProperty, "ApplicationBackgroundBrush");
        // The list holds every window opened here that has not closed yet. It is a static field,
        // so it is shared by all three page kinds.
        _openWindows.Add(w);
        // The handler captures w, so each window removes exactly itself when closed, and the list
        // does not keep growing with dead windows. Removal goes by reference, so identical titles
        // never clash.
        w.Closed += (_, _) => _openWindows.Remove(w);
        // Show returns at once and does not wait for the window to close, unlike ShowDialog.
        w.Show();
        // Activate brings the new window to the foreground and gives it focus, even when another
        // window of the app had focus.
        w.Activate();
    }

    // ── 版式零件 ────────────────────────────────────────────────────────
    private static UIElement Wrap(StackPanel panel)
    {
        // Horizontal scrolling is disabled so the content is measured at the viewport width. This
        // lets Body's TextWrapping.Wrap break long lines; with horizontal scrolling allowed, the
        // text would get unlimited width and run on as single lines. The 16-unit right padding
        // insets the content from the right edge.
        var scroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Padding = new Thickness(0, 0, 16, 0)
        };
        // The Border adds 28 units on every side. At the default 640-unit width, the text column
        // is at most 640 − 16 − 2×28 = 568 units, before the window frame and any visible
        // scrollbar take their share.
        scroll.Content = new Border { Padding = new Thickness(28), Child = panel };
        return scroll;
    }

    /// <summary>
    /// Page heading at 26 pt. It uses the display font, unlike the body and section text, and has
    /// only a 4-unit gap below it because the first body line follows directly.
    /// </summary>
    private static TextBlock Title(string text)
    {
        var block = new TextBlock
        {
            Text = text,
            FontSize = 26,
            FontWeight = FontWeights.SemiBold,
            FontFamily = Theme.DisplayFont,
            Margin = new Thickness(0, 0, 0, 4)
        };
        // A resource reference rather than a fixed brush, so the text colour changes when the
        // theme's resources change. If the key cannot be found, the property keeps its default
        // value.
        block.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorPrimaryBrush");
        return block;
    }

    /// <summary>
    /// Paragraph text, also used for single list entries. A string may hold \n line breaks, which
    /// render as separate lines inside one block.
    /// </summary>
    private static TextBlock Body(string text)
    {
        // A fixed 22-unit line height at 13 pt gives about 1.7 times line spacing, and the 10-unit
        // bottom margin separates consecutive paragraphs.
        var block = new TextBlock
        {
            Text = text,
            FontSize = 13,
            FontFamily = Theme.UIFont,
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 22,
            Margin = new Thickness(0, 0, 0, 10)
        };
        // Body text uses the secondary text brush, while Title and Heading use the primary one, so
        // paragraphs read a step lighter than headings in either theme.
        block.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorSecondaryBrush");
        return block;
    }

    /// <summary>
    /// Section heading. StackPanel does not collapse margins, so after a Body the space above a
    /// heading is 10 + 12 = 22 units, and the space below it before the next Body is 6 units.
    /// </summary>
    private static TextBlock Heading(string text)
    {
        var block = new TextBlock
        {
            Text = text,
            FontSize = 15,
            FontWeight = FontWeights.SemiBold,
            FontFamily = Theme.UIFont,
            Margin = new Thickness(0, 12, 0, 6)
        };
        block.SetResourceReference(TextBlock.ForegroundProperty, "TextFillColorPrimaryBrush");
        return block;
    }

    // ── 关于 ────────────────────────────────────────────────────────────
    private static UIElement BuildAbout()
    {
        // About has no Title block; the optional logo and wordmark stand in as its header.
        var panel = new StackPanel();
        // Inner panel that centres the images as a group inside the full-width outer panel.
        var logos = new StackPanel
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = new Thickness(0, 8, 0, 12)
        };
        // The icon is optional. When the call returns null, the image is skipped and the wordmark,
        // if any, moves to the top of the group.
        var logo = Theme.AppIcon();
        if (logo is not null)
        {
            // Uniform stretch inside a 96×96 box keeps the aspect ratio, so a non-square icon is
            // fitted to its longer side and left with empty bands.
            var img = new System.Windows.Controls.Image
            {
                Source = logo,
                Width = 96,
                Height = 96,
                Stretch = Stretch.Uniform
            };
            // The images are usually drawn smaller than their source bitmaps. High-quality scaling
            // makes the downscaled result smoother than the default mode.
            RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
            logos.Children.Add(img);
        }

        // The wordmark is optional too. Its 12-unit top margin still applies when there is no icon
        // above it.
        var wordmark = Theme.Wordmark();
        if (wordmark is not null)
        {
            // MaxWidth and MaxHeight with Uniform stretch keep the aspect ratio. For example, a
            // 1200×200 source scales by min(360/1200, 84/200) = 0.3 to 360×60, so its width limit
            // applies first.
            var brand = new System.Windows.Controls.Image
            {
                Source = wordmark,
                MaxWidth = 360,
                MaxHeight = 84,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 12, 0, 0)
            };
            RenderOptions.SetBitmapScalingMode(brand, BitmapScalingMode.HighQuality);
            logos.Children.Add(brand);
        }
        // Added even when both images are null. The empty group still takes 8 + 12 = 20 units of
        // vertical margin.
        panel.Children.Add(logos);
        // The About text is not branched on L10n.IsEnglish, so the same Chinese text appears in
        // both interface languages.
        panel.Children.Add(Body($"版本 {Version} · 官网 {SiteUrl}"));
        panel.Children.Add(Body("麦壳壁纸 MaiKer 是一款桌面壁纸应用：云端壁纸商店，静态高清图片一键设为桌面，支持本地导入、收藏、轮播与中英双语界面，轻量高性能。"));
        panel.Children.Add(Heading("功能亮点"));
        // One Body holds all four bullets, split by \n, so they share line spacing and have no
        // paragraph gap between them.
        panel.Children.Add(Body("• 云端壁纸商店：全部静态壁纸免费使用\n• 静态壁纸：高清图片一键设为桌面，支持多显示器\n• 自定义与轮播：导入本地图片，加入本地轮播，顺序或随机切换\n• 全局中英切换：界面与壁纸内容双语"));
        panel.Children.Add(Heading("联系方式"));
        panel.Children.Add(Body($"客服邮箱：{SupportEmail}\n官网：{SiteUrl}"));
        panel.Children.Add(Body("Windows 版全部功能免费：静态壁纸可直接使用，无需购买或订阅，也不含任何应用内购买项。"));
        // All three builders end with Wrap, so every page gets the same scrolling and padding
        // behaviour.
        return Wrap(panel);
    }

    // ── 用户协议 ────────────────────────────────────────────────────────
    private static UIElement BuildTerms()
    {
        var panel = new StackPanel();
        // Only the title passes both language strings to L10n.Tr; the body text is chosen by the
        // IsEnglish branch below.
        panel.Children.Add(Title(PelsaTra.Models.L10n.Tr("用户协议", "Terms of Service")));
        // The language is read once, when the page is built. An open window keeps its language
        // after a switch, and a new call to ShowTerms builds the page again with the current
        // setting.
        if (PelsaTra.Models.L10n.IsEnglish)
        {
            // The English branch has the same header, the same ten numbered sections and the same
            // footer as the Chinese branch, in the same order. An edit to one branch needs a
            // matching edit in the other.
            panel.Children.Add(Body("Updated: August 25, 2026  Effective: August 25, 2026"));
            panel.Children.Add(Body($"Service provider and operator: {Company} ({CompanyEn})"));
            panel.Children.Add(Body($"Support email: {SupportEmail}"));
            panel.Children.Add(Body($"Welcome to MaiKer. This software and website are developed and operated by {Company} (English name: {CompanyEn}, hereinafter “we” or the “Company”). Please read and understand this agreement before using the website or app. By accessing or using the services, you agree to abide by this agreement and the related published rules."));

            panel.Children.Add(Heading("I. Services"));
            panel.Children.Add(Body("MaiKer provides wallpaper browsing, preview, download, desktop application, custom wallpapers, rotation and dynamic content. Actual features are subject to the version you installed and what is shown in the app. We may add, improve or retire features from time to time."));

            panel.Children.Add(Heading("II. Free Services"));
            panel.Children.Add(Body("All features of this Windows version are free of charge: static and dynamic wallpapers can be used directly. There is no membership, subscription or in-app purchase."));

            panel.Children.Add(Heading("III. Account and Usage Security"));
            panel.Children.Add(Body("You should keep your account and devices safe. Do not impersonate others, disrupt servers, bypass content protection, or scrape content in bulk by automated means. Risks to accounts or devices caused by your own actions are borne by you."));

            panel.Children.Add(Heading("IV. Imported Content and Conduct"));
            // The listed kinds of content are separate Body blocks without bullet marks, so each
            // gets the 10-unit paragraph gap.
            panel.Children.Add(Body("You must ensure you have the legal right to use the images, wallpapers and music you import. You must not use the service to create, display or spread content that:"));
            panel.Children.Add(Body("violates laws and regulations, endangers national security or public order and good morals;"));
            panel.Children.Add(Body("infringes others' copyrights, trademarks, privacy, portrait rights or other lawful rights;"));
            panel.Children.Add(Body("contains malicious code or is used for fraud, harassment or cyber attacks."));
            panel.Children.Add(Body("If we find violating content, we may lawfully restrict, delete or stop services."));

            panel.Children.Add(Heading("V. Intellectual Property"));
            panel.Children.Add(Body($"Intellectual property in the MaiKer software, interface, logos, original visual assets and related documentation belongs to {Company} and other respective rights holders in accordance with law. Trademark rights in “麦壳壁纸” and “MaiKer” belong to the Company. Copyright of third-party wallpaper content belongs to its respective right holders. Except as permitted by law or separate written authorization, you may not copy, rent, sell, reverse engineer, or use it to build competing content services."));

            panel.Children.Add(Heading("VI. Service Changes and Interruptions"));
            panel.Children.Add(Body("We may adjust or suspend part of the services due to version updates, system maintenance, network failures, security risks or force majeure, and will strive to minimize impact within reason. Cloud content may be updated, replaced or removed due to license terms, quality requirements or operational arrangements."));

            panel.Children.Add(Heading("VII. Limitation of Liability"));
            panel.Children.Add(Body("We will make reasonable efforts to keep services stable but do not assume undue responsibility for interruptions beyond reasonable control. Issues caused by user devices, third-party systems, improper operations or self-imported content are the responsibility of the liable party in accordance with law. The service is provided “as is” and constitutes no express or implied warranty of fitness for specific scenarios."));

            panel.Children.Add(Heading("VIII. Agreement Updates"));
            panel.Children.Add(Body("We may update this agreement as services change, with notices on the website or in the app. If you do not agree with updates, you may stop using the relevant services; continued use constitutes acceptance."));

            panel.Children.Add(Heading("IX. Governing Law and Dispute Resolution"));
            panel.Children.Add(Body("This agreement is governed by the laws of the People's Republic of China. Disputes should first be resolved through friendly negotiation; failing that, they may be brought to a competent people's court in accordance with law."));

            panel.Children.Add(Heading("X. Contact Us"));
            panel.Children.Add(Body($"Operator: {Company} ({CompanyEn}). For service inquiries or complaints, email {SupportEmail}; we will reply within a reasonable time."));
            panel.Children.Add(Body($"© 2026 {Company}. All rights reserved."));
            panel.Children.Add(Body($"ICP filing: {Icp}"));
            panel.Children.Add(Body($"Website: {SiteUrl}"));
        }
        else
        {
            panel.Children.Add(Body("更新日期：2026 年 8 月 25 日\u3000生效日期：2026 年 8 月 25 日"));
            panel.Children.Add(Body($"服务提供者及运营主体：{Company}（{CompanyEn}）"));
            panel.Children.Add(Body($"客服邮箱：{SupportEmail}"));
            panel.Children.Add(Body($"欢迎使用麦壳壁纸（MaiKer）。本软件及网站由 {Company}（英文名：{CompanyEn}，以下简称“我们”或“公司”）开发并运营。使用网站或应用前，请阅读并理解本协议。用户开始访问或使用服务，即表示同意遵守本协议及已公布的相关规则。"));

            panel.Children.Add(Heading("一、服务内容"));
            panel.Children.Add(Body("麦壳壁纸提供壁纸浏览、预览、下载、桌面应用、自定义壁纸与轮播等功能。实际功能以用户所安装版本和应用内展示为准。我们可能不定期新增、优化或下线部分功能。"));

            panel.Children.Add(Heading("二、免费服务"));
            panel.Children.Add(Body("Windows 版全部功能免费使用：静态壁纸可直接使用；本版本不提供会员订阅，也不含任何应用内购买项。"));

            panel.Children.Add(Heading("三、账户与使用安全"));
            panel.Children.Add(Body("用户应妥善保管账户和设备。不得冒用他人身份、破坏服务器、以不正当手段绕过内容保护或以自动化方式批量抓取内容。因用户自身原因造成的账户或设备风险由用户自行承担。"));

            panel.Children.Add(Heading("四、用户导入内容与行为规范"));
            panel.Children.Add(Body("用户应确保对自行导入的图片与视频拥有合法使用权。用户不得利用本服务制作、展示或传播以下内容："));
            panel.Children.Add(Body("违反法律法规、危害国家安全或社会公序良俗的；"));
            panel.Children.Add(Body("侵犯他人著作权、商标权、隐私权、肖像权或其他合法权益的；"));
            panel.Children.Add(Body("包含恶意代码或用于实施欺诈、骚扰、网络攻击的。"));
            panel.Children.Add(Body("如发现违规内容，我们有权依法采取限制、删除或停止服务等措施。"));

            panel.Children.Add(Heading("五、知识产权"));
            panel.Children.Add(Body($"麦壳壁纸软件、界面、标识、原创视觉素材及相关文档的知识产权由 {Company} 及其他相应权利人依法享有。“麦壳壁纸”及“MaiKer”相关商标权益归公司所有。第三方壁纸内容的著作权归其各自权利人所有。除法律允许或另有书面授权外，不得复制、出租、出售、反向工程或用于建立竞争性内容服务。"));

            panel.Children.Add(Heading("六、服务变更与中断"));
            panel.Children.Add(Body("我们可能因版本更新、系统维护、网络故障、安全风险或不可抗力调整或暂停部分服务，并在合理范围内尽力减少影响。云端内容可能因授权期限、质量要求或运营安排进行更新、替换或下架。"));

            panel.Children.Add(Heading("七、责任边界"));
            panel.Children.Add(Body("我们将尽合理努力保障服务稳定，但不对超出合理控制范围的中断承担不适当责任。因用户设备、第三方系统、违规操作或自行导入内容导致的问题，由责任方依法承担相应责任。本服务按“现状”提供，不构成对特定使用场景适配性的明示或默示担保。"));

            panel.Children.Add(Heading("八、协议更新"));
            panel.Children.Add(Body("我们可根据服务变化依法更新本协议，并通过网站或应用进行提示。用户不同意更新内容的，可停止使用相关服务；继续使用视为接受更新后的协议。"));

            panel.Children.Add(Heading("九、适用法律与争议处理"));
            panel.Children.Add(Body("本协议的订立、履行与解释适用中华人民共和国法律。发生争议时，双方应先友好协商；协商不成的，可依法向有管辖权的人民法院提起诉讼。"));

            panel.Children.Add(Heading("十、联系我们"));
            panel.Children.Add(Body($"运营主体：{Company}（{CompanyEn}）。服务咨询或投诉建议请发送至 {SupportEmail}，我们将在合理时间内回复。"));
            panel.Children.Add(Body($"© 2026 {Company}。保留所有权利。"));
            panel.Children.Add(Body($"备案信息：{Icp}"));
            panel.Children.Add(Body($"官网：{SiteUrl}"));
        }
        // The shared wrapper runs after either branch, so both languages scroll and pad the same
        // way.
        return Wrap(panel);
    }

    // ── 隐私政策 ────────────────────────────────────────────────────────
    private static UIElement BuildPrivacy()
    {
        var panel = new StackPanel();
        // Same pattern as Terms: the title goes through L10n.Tr, and the body depends on a single
        // IsEnglish check made at build time.
        panel.Children.Add(Title(PelsaTra.Models.L10n.Tr("隐私政策", "Privacy Policy")));
        if (PelsaTra.Models.L10n.IsEnglish)
        {
        // Same header block as Terms, except that the operator line names the party that handles
        // personal information.
        panel.Children.Add(Body("Updated: August 25, 2026  Effective: August 25, 2026"));
        panel.Children.Add(Body($"Personal information handler and operator: {Company} ({CompanyEn})"));
        panel.Children.Add(Body($"Support email: {SupportEmail}"));

        panel.Children.Add(Body($"MaiKer is developed and operated by {Company} (English name: {CompanyEn}, hereinafter “we”). We value your privacy. This policy explains how the MaiKer website and app handle information when providing services. We follow the principle of minimum necessity and manage wallpapers on your device locally whenever possible."));

        panel.Children.Add(Heading("I. Information We Process"));
        panel.Children.Add(Body("1. Basic operational information: To fetch content manifests, download wallpapers and troubleshoot issues, servers may automatically record standard logs such as access time, request address, device network address, browser or app version, and response status. This information keeps the service secure and stable and is not used to build user profiles unrelated to wallpaper use."));
        panel.Children.Add(Body("2. Account and purchase information: This Windows version requires no account and offers no in-app purchase, so we do not process login identifiers or payment information. The macOS version may offer subscriptions through Apple's in-app purchase; those transactions are handled by Apple and we never obtain full bank card details."));
        panel.Children.Add(Body("3. Content you import: Wallpapers, images and videos you import stay on your device by default. Unless you explicitly enable a future cloud-sync feature and authorize it, we do not upload these files."));
        panel.Children.Add(Body("4. Information you provide voluntarily: email address, issue descriptions, screenshots, etc. provided when you contact us via email, feedback forms or support channels are used only to answer inquiries, handle complaints and improve services."));

        panel.Children.Add(Heading("II. Cookies & Local Storage"));
        panel.Children.Add(Body("The website may use necessary local storage on your device to remember preferences (such as language and theme). We do not use such technologies for cross-site tracking or to provide identifying information to third-party ad networks."));

        panel.Children.Add(Heading("III. Permission Usage"));
        // The permission and purpose entries are one Body per item, with no bullet characters,
        // matching the Terms list style.
        panel.Children.Add(Body("File access: to read images or videos you actively select, for setting wallpapers;"));
        panel.Children.Add(Body("Launch at login: to auto-start the wallpaper engine after login per your preference;"));
        panel.Children.Add(Body("Network access: to fetch the wallpaper manifest and download wallpaper content."));
        panel.Children.Add(Body("All permissions can be disabled at any time in the app or in system settings; disabling only affects the corresponding feature, not basic wallpaper use."));

        panel.Children.Add(Heading("IV. Purposes of Use"));
        panel.Children.Add(Body("Displaying and downloading wallpaper content;"));
        panel.Children.Add(Body("Saving wallpaper, rotation and scaling preferences;"));
        panel.Children.Add(Body("Providing wallpaper features;"));
        panel.Children.Add(Body("Maintaining service security, troubleshooting and improving performance;"));
        panel.Children.Add(Body("Responding to user inquiries, complaints and rights requests."));

        panel.Children.Add(Heading("V. Sharing and Disclosure"));
        panel.Children.Add(Body("We do not sell your personal information. Necessary information is disclosed to relevant parties only as required by law: technical service providers essential to the service (e.g. cloud hosting, content delivery); government agencies performing statutory duties; other circumstances with your separate consent. Cross-border transfers, if any, follow applicable law."));

        panel.Children.Add(Heading("VI. Retention and Security"));
        panel.Children.Add(Body("We retain information for the shortest period needed to fulfill the processing purpose, and adopt measures including HTTPS encryption, access control, least privilege and log auditing. No internet service is absolutely secure; in the event of a security incident we will take remedies as required by law and notify affected users promptly."));

        panel.Children.Add(Heading("VII. Your Rights"));
        panel.Children.Add(Body("You may lawfully request to query, correct or delete relevant personal information, withdraw revocable authorizations, or deregister future accounts. Some local data can be cleared through app settings, and uninstalling the app also removes data inside the app container. To exercise rights, contact us via the details below; we will process within the statutory period after verifying your identity."));

        panel.Children.Add(Heading("VIII. Minors"));
        panel.Children.Add(Body("This service is designed for adults. Minors should use the service under guardian guidance. If we discover that minors' personal information has been processed without proper authorization, we will delete it or take other protective measures as required by law."));

        panel.Children.Add(Heading("IX. Policy Updates"));
        panel.Children.Add(Body("We may update this policy when features or legal requirements change, with appropriate notices on the website or in the app. Material changes will be reasonably notified before taking effect."));

        panel.Children.Add(Heading("X. Contact Us"));
        panel.Children.Add(Body($"Operator: {Company} ({CompanyEn}). For questions about this policy or personal information protection, email {SupportEmail}. We will handle matters lawfully after verifying your identity."));
        panel.Children.Add(Body($"© 2026 {Company}. All rights reserved."));
        panel.Children.Add(Body($"ICP filing: {Icp}"));
        panel.Children.Add(Body($"Website: {SiteUrl}"));

        panel.Children.Add(Heading("11. Screen & System Audio Recording Permission"));
        panel.Children.Add(Body("MaiKer does not request or use the screen recording or system audio recording permission, and does not read any screen frames or audio content."));
        panel.Children.Add(Body("This version plays no audio and requests no audio-related permissions."));
        }
        else
        {
        // The Chinese branch follows the English one section by section, including the final
        // section after the footer. Keep both branches in the same order when editing.
        panel.Children.Add(Body($"更新日期：2026 年 8 月 25 日\u3000生效日期：2026 年 8 月 25 日"));
        panel.Children.Add(Body($"个人信息处理者及运营主体：{Company}（{CompanyEn}）"));
        panel.Children.Add(Body($"客服邮箱：{SupportEmail}"));

        panel.Children.Add(Body($"麦壳壁纸（MaiKer）由 {Company}（英文名：{CompanyEn}，以下简称“我们”）开发并运营。我们重视用户隐私，本政策说明麦壳壁纸网站及应用在提供服务时如何处理信息。我们遵循最少必要原则，并优先在用户设备本地完成壁纸管理。"));

        panel.Children.Add(Heading("一、我们处理的信息"));
        panel.Children.Add(Body("1. 基础运行信息：为完成内容清单获取、壁纸下载和故障排查，服务器可能自动记录访问时间、请求地址、设备网络地址、浏览器或应用版本、响应状态等标准日志。该信息用于保障服务安全和稳定，不用于建立与壁纸使用无关的用户画像。"));
        panel.Children.Add(Body("2. 账户与购买信息：Windows 版无需注册账户，也不提供应用内购买，因此我们不处理登录标识或支付信息。macOS 版可能通过 Apple 提供订阅能力，相关交易由 Apple 处理付款信息；我们不会取得用户完整银行卡资料。"));
        panel.Children.Add(Body("3. 用户自行导入的内容：用户导入的壁纸、图片和视频默认仅保存在用户设备中。除非用户主动使用未来可能提供的云同步功能并另行授权，我们不会上传这些文件。"));
        panel.Children.Add(Body("4. 用户主动提供的信息：用户通过邮件、反馈表单或客服渠道与我们联系时提供的邮箱地址、问题描述、截图等信息，仅用于答复咨询、处理投诉与改进服务。"));

        panel.Children.Add(Heading("二、Cookie 与本地存储"));
        panel.Children.Add(Body($"网站可能在用户设备上使用必要的本地存储以记住偏好设置（如语言选择、主题偏好）。我们不会使用此类技术进行跨网站追踪或向第三方广告网络提供识别信息。"));

        panel.Children.Add(Heading("三、权限使用"));
        panel.Children.Add(Body($"文件访问：读取用户主动选择的图片或视频，用于设置壁纸；"));
        panel.Children.Add(Body($"开机启动：按用户偏好在登录系统后自动启动壁纸引擎；"));
        panel.Children.Add(Body($"网络访问：获取壁纸清单与下载壁纸内容。"));
        panel.Children.Add(Body("以上权限均可在应用内或系统设置中随时关闭；关闭后仅影响对应功能，不影响基础壁纸使用。"));

        panel.Children.Add(Heading("四、信息的使用目的"));
        panel.Children.Add(Body("展示和下载壁纸内容；"));
        panel.Children.Add(Body("保存壁纸、轮播与显示方式偏好；"));
        panel.Children.Add(Body("提供壁纸功能；"));
        panel.Children.Add(Body("维护服务安全、处理故障和改进性能；"));
        panel.Children.Add(Body("响应用户咨询、投诉与权利请求。"));

        panel.Children.Add(Heading("五、信息共享与对外提供"));
        panel.Children.Add(Body("我们不会出售用户个人信息。仅在以下情形依法向相关方提供必要信息：为提供服务所必需的技术服务商（如云主机、内容分发）；履行法定职责的政府机关；取得用户单独同意的其他情形。涉及跨境传输的，我们将遵循适用法律的要求。"));

        panel.Children.Add(Heading("六、信息保存与安全"));
        panel.Children.Add(Body("我们在实现处理目的所需的最短期限内保存相关信息，并采取 HTTPS 加密传输、访问控制、最小权限和日志审计等措施。互联网服务不存在绝对安全，若发生安全事件，我们将依法采取补救措施并及时告知受影响的用户。"));

        panel.Children.Add(Heading("七、用户的权利"));
        panel.Children.Add(Body("用户可依法请求查询、更正、删除相关个人信息，撤回可撤回的授权，或注销未来开放的账户。部分本地数据可通过应用设置清理，卸载应用也会移除应用容器内的数据。行使权利时请通过下方联系方式与我们联系，我们将在核实身份后于法定期限内处理。"));

        panel.Children.Add(Heading("八、未成年人保护"));
        panel.Children.Add(Body("本服务面向成年人设计。未成年人应在监护人指导下使用服务。如我们发现未经适当授权处理了未成年人个人信息，将依法采取删除或其他保护措施。"));

        panel.Children.Add(Heading("九、政策更新"));
        panel.Children.Add(Body("功能或法律要求发生变化时，我们可能更新本政策，并在网站或应用内以适当方式提示。重大变化将在生效前给予合理通知。"));

        panel.Children.Add(Heading("十、联系我们"));
        panel.Children.Add(Body($"运营主体：{Company}（{CompanyEn}）。如对本政策或个人信息保护有疑问，请发送邮件至 {SupportEmail}。我们将在核实身份后依法处理。"));
        panel.Children.Add(Body($"© 2026 {Company}。保留所有权利。"));
        panel.Children.Add(Body($"备案信息：{Icp}"));
        panel.Children.Add(Body($"官网：{SiteUrl}"));

        // As in English, this last section follows the footer lines and closes the page.
        panel.Children.Add(Heading("十一、屏幕与系统音频录制权限说明"));
        panel.Children.Add(Body("麦壳壁纸（MaiKer）不申请、不使用系统的“屏幕录制”或“系统音频录制”权限，不读取任何屏幕画面或音频内容。"));
        panel.Children.Add(Body("本版本不播放任何音频，也不会申请音频相关权限。"));
        }
        // The finished panel goes through Wrap, and Show then places the result in its window.
        return Wrap(panel);
    }
}
