/*
 * Measure chooses a column count from the width, sizes each cell, measures the children row by row
 * and records each row's tallest height in a shared list. Arrange walks the children in the same
 * order, placing them left to right and reading each row's height from that list. Arrange
 * therefore relies on the list left by the most recent measure pass. Both properties affect
 * measure, so changing either refills the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PelsaTra.Controls;

/// <summary>
/// Lays children out in a grid whose column count adapts to the available width, with every
/// column the same width and every row as tall as the tallest child in that row.
/// </summary>
public class UniformWrapPanel : Panel
{
    public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(
        nameof(ItemWidth), typeof(double), typeof(UniformWrapPanel),
        new FrameworkPropertyMetadata(236d, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty GutterProperty = DependencyProperty.Register(
        nameof(Gutter), typeof(double), typeof(UniformWrapPanel),
        new FrameworkPropertyMetadata(16d, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public double ItemWidth
    {
        get => (double)GetValue(ItemWidthProperty);
        set => SetValue(ItemWidthProperty, value);
    }

    public double Gutter
    {
        get => (double)GetValue(GutterProperty);
        set => SetValue(GutterProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        _rowHeights.Clear();
        if (InternalChildren.Count == 0) return new Size(0, 0);

        // An unbounded or non-positive width, as inside a horizontal ScrollViewer, falls back to
        // ItemWidth, which yields one column.
        double availableWidth = double.IsInfinity(availableSize.Width) || availableSize.Width <= 0
            ? ItemWidth
            : availableSize.Width;

        // Rounding picks the column count whose cells come closest to ItemWidth: for width 1000,
        // ItemWidth 236 and Gutter 16, 1016 / 252 ≈ 4.03 gives 4 columns.
        int columns = Math.Max(1, (int)Math.Round((availableWidth + Gutter) / (ItemWidth + Gutter)));
        // Gaps are subtracted before dividing, so with those numbers each cell is (1000 - 48) / 4
        // = 238 wide and the row fills the width exactly.
        double cellWidth = (availableWidth - (columns - 1) * Gutter) / columns;

        double rowHeight = 0;
        int inRow = 0;
        foreach (UIElement child in InternalChildren)
        {
            // Infinite height lets each child report its natural height for the row maximum.
            child.Measure(new Size(cellWidth, double.PositiveInfinity));
            rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);
            if (++inRow == columns)
            {
                _rowHeights.Add(rowHeight);
                rowHeight = 0;
                inRow = 0;
            }
        }
        // A partly filled last row still gets an entry.
        if (inRow > 0) _rowHeights.Add(rowHeight);

        // Report the full available width together with the summed row heights.
        double totalHeight = 0;
        for (int i = 0; i < _rowHeights.Count; i++)
        {
            totalHeight += _rowHeights[i];
            // Gutter goes only between rows, never after the last one.
            if (i < _rowHeights.Count - 1) totalHeight += Gutter;
        }
        return new Size(availableWidth, totalHeight);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        int count = InternalChildren.Count;
        if (count == 0) return finalSize;

        double availableWidth = finalSize.Width;
        int columns = Math.Max(1, (int)Math.Round((availableWidth + Gutter) / (ItemWidth + Gutter)));
        double cellWidth = (availableWidth - (columns - 1) * Gutter) / columns;

        double y = 0;
        for (int index = 0, row = 0; row < _rowHeights.Count && index < count; row++)
        {
            double rowHeight = _rowHeights[row];
            for (int column = 0; column < columns && index < count; column++, index++)
            {
                InternalChildren[index].Arrange(new Rect(column * (cellWidth + Gutter), y, cellWidth, rowHeight));
            }
            y += rowHeight + Gutter;
        }

        return finalSize;
    }

    /// <summary>
    /// Cleared at the start of every measure, so rows from earlier passes never pile up.
    /// </summary>
    private readonly List<double> _rowHeights = new();
}
