/*
 * Defines a templated control that carries a single text value, defaulting to an empty string, and
 * takes its look from the default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelsaTra.Controls;

public class MkSectionHeader : Control
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(MkSectionHeader), new PropertyMetadata(string.Empty));

    static MkSectionHeader()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MkSectionHeader),
            new FrameworkPropertyMetadata(typeof(MkSectionHeader)));
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
