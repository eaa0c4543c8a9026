/*
 * Registers a content control whose look comes from the default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelsaTra.Controls;

public class MkCard : ContentControl
{
    static MkCard()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MkCard),
            new FrameworkPropertyMetadata(typeof(MkCard)));
    }
}
