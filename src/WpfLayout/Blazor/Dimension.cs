/*
 * Holds six size constraints fixed at construction. Every constructor argument is optional, so a
 * caller names only the limits it sets, as in new Dimension(width: 120, maxHeight: 300).
 */
namespace WpfLayout.Blazor
{
    /// <summary>
    /// Immutable set of an element's size constraints; NaN leaves a constraint unset.
    /// </summary>
    public class Dimension
    {
        public Dimension(double width = double.NaN, double height = double.NaN,
            double minWidth = double.NaN, double minHeight = double.NaN,
            double maxWidth = double.NaN, double maxHeight = double.NaN)
        {
            Width = width;
            Height = height;
            MinWidth = minWidth;
            MinHeight = minHeight;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        public double Width { get; }
        public double Height { get; }
        public double MinWidth { get; }
        public double MinHeight { get; }
        public double MaxWidth { get; }
        public double MaxHeight { get; }

        /// <summary>
        /// Default has every constraint unset and is one shared instance, which the type's
        /// immutability allows.
        /// </summary>
        public static readonly Dimension Default = new();
    }
}
