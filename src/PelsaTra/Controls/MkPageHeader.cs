/*
 * Provides a styled header control with title and description text, plus two read-only flags that
 * are true when the matching text holds something other than whitespace. Both text properties
 * share one change callback, which recomputes both flags from the current values. The flags can
 * only be set through their private keys, so outside code can read them but never write them. All
 * four values start in a consistent state: empty text and false flags.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelsaTra.Controls;

public class MkPageHeader : Control
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(MkPageHeader),
        new PropertyMetadata(string.Empty, OnTextChanged));

    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
        nameof(Description), typeof(string), typeof(MkPageHeader),
        new PropertyMetadata(string.Empty, OnTextChanged));

    /// <summary>
    /// Kept private so only this class can set the flag; other code reads it through
    /// HasTitleProperty.
    /// </summary>
    private static readonly DependencyPropertyKey HasTitleKey = DependencyProperty.RegisterReadOnly(
        nameof(HasTitle), typeof(bool), typeof(MkPageHeader), new PropertyMetadata(false));

    private static readonly DependencyPropertyKey HasDescriptionKey = DependencyProperty.RegisterReadOnly(
        nameof(HasDescription), typeof(bool), typeof(MkPageHeader), new PropertyMetadata(false));

    public static readonly DependencyProperty HasTitleProperty = HasTitleKey.DependencyProperty;
    public static readonly DependencyProperty HasDescriptionProperty = HasDescriptionKey.DependencyProperty;

    static MkPageHeader()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MkPageHeader),
            new FrameworkPropertyMetadata(typeof(MkPageHeader)));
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

    public bool HasTitle => (bool)GetValue(HasTitleProperty);

    public bool HasDescription => (bool)GetValue(HasDescriptionProperty);

    /// <summary>
    /// Runs whichever text changed and always rewrites both flags, so neither can drift from its
    /// text.
    /// </summary>
    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var header = (MkPageHeader)d;
        // For example, a Title of null, "" or "   " gives false, and " Home " gives true.
        header.SetValue(HasTitleKey, !string.IsNullOrWhiteSpace(header.Title));
        header.SetValue(HasDescriptionKey, !string.IsNullOrWhiteSpace(header.Description));
    }
}
