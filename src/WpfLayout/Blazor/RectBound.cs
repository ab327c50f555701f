namespace WpfLayout.Blazor
{
    /// <summary>
    /// An element's box as the script's getBounds returns it; Invalid, with NaN sides, stands for
    /// no measurement.
    /// </summary>
    public class RectBound
    {
        public double x { get; set; }
        public double y { get; set; }
        public double width { get; set; }
        public double height { get; set; }

        public static readonly RectBound Invalid = new() { x = double.NaN, y = double.NaN, width = double.NaN, height = double.NaN };
    }

    /// <summary>
    /// The screen size as the script's getScreenSize returns it; Invalid has NaN sides.
    /// </summary>
    public class ScreenSize
    {
        public double width { get; set; }
        public double height { get; set; }

        public static readonly ScreenSize Invalid = new() { width = double.NaN, height = double.NaN };
    }
}
