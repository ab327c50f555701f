using System.Globalization;

namespace System.Windows.Media
{
    /// <summary>
    /// A paint. Its ToString() is a CSS colour, written straight into color and background rules.
    /// Brushes compare by reference, so the cached instances in Brushes mark default values.
    /// </summary>
    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; }

        /// <summary>
        /// A colour name or a # form, as Color.FromString reads it.
        /// </summary>
        public static SolidColorBrush FromString(string value) => new SolidColorBrush(Color.FromString(value));

        public override string ToString() => Color.ToString();
    }

    public readonly struct Color
    {
        private Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color(a, r, g, b);

        /// <summary>
        /// Reads a colour name ("Red"), "#RGB", "#RRGGBB" or, as WPF writes alpha first,
        /// "#AARRGGBB".
        /// </summary>
        public static Color FromString(string value)
        {
            string text = value.Trim();
            if (text.StartsWith('#'))
            {
                string hex = text.Substring(1);
                if (hex.Length == 3)
                    hex = string.Concat(hex[0], hex[0], hex[1], hex[1], hex[2], hex[2]);
                if (hex.Length == 6)
                    hex = "FF" + hex;
                if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint argb))
                    throw new FormatException($"Invalid colour '{value}'.");
                return new Color((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }

            var named = System.Drawing.Color.FromName(text);
            if (!named.IsKnownColor)
                throw new FormatException($"Invalid colour '{value}'.");
            return new Color(named.A, named.R, named.G, named.B);
        }

        /// <summary>
        /// CSS form: "#RRGGBB" when opaque, else "rgba(r, g, b, alpha)".
        /// </summary>
        public override string ToString()
        {
            if (A == 255)
                return $"#{R:X2}{G:X2}{B:X2}";
            return $"rgba({R}, {G}, {B}, {(A / 255.0).ToString("0.###", CultureInfo.InvariantCulture)})";
        }
    }

    /// <summary>
    /// Single cached instances: code tests them by reference to leave default colours out of CSS.
    /// </summary>
    public static class Brushes
    {
        public static SolidColorBrush Transparent { get; } = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
        public static SolidColorBrush Black { get; } = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
        public static SolidColorBrush ListBoxBorder { get; } = new SolidColorBrush(Color.FromArgb(255, 130, 135, 144));
    }
}
