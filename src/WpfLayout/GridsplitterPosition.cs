/*
 * Sizes on both sides of a grid splitter, both NaN until assigned.
 */
using System;

namespace WpfLayout
{
    public class GridsplitterPosition
    {
        public double Before { get; set; } = Double.NaN;
        public double After { get; set; } = Double.NaN;
    }
}
