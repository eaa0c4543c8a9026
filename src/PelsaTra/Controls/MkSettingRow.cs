/*
 * Defines a content control for one setting that carries a title and a description beside its
 * content. It also exposes a read-only flag that is true when the description has non-whitespace
 * text. Both text properties share one change callback, so the flag is recomputed on every change
 * to either one, even though only the description affects it.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelsaTra.Controls;

public class MkSettingRow : ContentControl
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(MkSettingRow),
        new PropertyMetadata(string.Empty, OnTextChanged));

    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
        nameof(Description), typeof(string), typeof(MkSettingRow),
        new PropertyMetadata(string.Empty, OnTextChanged));

    private static readonly DependencyPropertyKey HasDescriptionKey = DependencyProperty.RegisterReadOnly(
        nameof(HasDescription), typeof(bool), typeof(MkSettingRow), new PropertyMetadata(false));

    public static readonly DependencyProperty HasDescriptionProperty = HasDescriptionKey.DependencyProperty;

    static MkSettingRow()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MkSettingRow),
            new FrameworkPropertyMetadata(typeof(MkSettingRow)));
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public bool HasDescription => (bool)GetValue(HasDescriptionProperty);

    /// <summary>
    /// A Title change also lands here but leaves the flag as the description dictates; a
    /// description that is null or only spaces sets it to false.
    /// </summary>
    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var row = (MkSettingRow)d;
        row.SetValue(HasDescriptionKey, !string.IsNullOrWhiteSpace(row.Description));
    }
}
