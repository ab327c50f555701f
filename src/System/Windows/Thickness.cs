namespace System.Windows
{
    /// <summary>
    /// Describes the thickness of a frame around a rectangle, one length a side.
    /// </summary>
    public struct Thickness
    {
        public Thickness()
        {
            Left = 0.0;
            Top = 0.0;
            Right = 0.0;
            Bottom = 0.0;
        }

        public Thickness(double uniformLength)
        {
            Left = uniformLength;
            Top = uniformLength;
            Right = uniformLength;
            Bottom = uniformLength;
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        /// <summary>
        /// All four sides 0: an unset thickness, for which no CSS is written.
        /// </summary>
        public bool IsDefault => Left == 0.0 && Top == 0.0 && Right == 0.0 && Bottom == 0.0;

        public bool HasLeftThickness => Left != 0.0;
        public bool HasTopThickness => Top != 0.0;
        public bool HasRightThickness => Right != 0.0;
        public bool HasBottomThickness => Bottom != 0.0;

        /// <summary>
        /// Adds side by side: (2,2,2,2) + (5,10,5,5) gives (7,12,7,7).
        /// </summary>
        public static Thickness operator +(Thickness thickness1, Thickness thickness2)
        {
            return new Thickness(thickness1.Left + thickness2.Left, thickness1.Top + thickness2.Top,
                thickness1.Right + thickness2.Right, thickness1.Bottom + thickness2.Bottom);
        }
    }
}
