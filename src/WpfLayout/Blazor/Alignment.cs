/*
 * Immutable pair of horizontal and vertical alignment, fixed by the constructor; DefaultStretch is
 * a shared instance that stretches both ways.
 */
namespace WpfLayout.Blazor
{
    public class Alignment
    {
        public Alignment(HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }

        public HorizontalAlignment Horizontal { get; }
        public VerticalAlignment Vertical { get; }

        public static readonly Alignment DefaultStretch = new(HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
    }
}
