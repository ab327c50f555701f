using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// Turns WPF row or column lengths ("*", "2*", "Auto", "120") with their minimum and maximum
    /// into CSS grid tracks, one per definition, in definition order.
    /// </summary>
    public class GridTemplateConverter : IEnumerable<string>
    {
        private readonly List<string> Tracks = new List<string>();

        public void AddData(string length, double min, double max)
        {
            Tracks.Add(ToTrack(length.Trim(), min, max));
        }

        public string GetMeasure(int index) => Tracks[index];

        /// <summary>
        /// Fixes the track to a pixel size, as a splitter drag does.
        /// </summary>
        public void SetMeasure(int index, double value)
        {
            Tracks[index] = Pixels(value);
        }

        public IEnumerator<string> GetEnumerator() => Tracks.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// "*" and "2*" become fr tracks (a minimum gives minmax(min, fr)); "Auto" becomes auto, or
        /// minmax of its bounds; a number becomes pixels, kept between its bounds.
        /// </summary>
        private static string ToTrack(string length, double min, double max)
        {
            if (length.EndsWith('*'))
            {
                string factor = length.Length > 1 ? length.Substring(0, length.Length - 1) : "1";
                string fr = double.Parse(factor, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "fr";
                return double.IsNaN(min) ? fr : $"minmax({Pixels(min)}, {fr})";
            }

            if (string.Equals(length, "Auto", StringComparison.OrdinalIgnoreCase))
            {
                if (double.IsNaN(min) && double.IsNaN(max))
                    return "auto";
                return $"minmax({(double.IsNaN(min) ? "auto" : Pixels(min))}, {(double.IsNaN(max) ? "auto" : Pixels(max))})";
            }

            double value = double.Parse(length, CultureInfo.InvariantCulture);
            if (!double.IsNaN(max) && value > max)
                value = max;
            if (!double.IsNaN(min) && value < min)
                value = min;
            return Pixels(value);
        }

        private static string Pixels(double value) => value.ToString(CultureInfo.InvariantCulture) + "px";
    }
}
