/*
 * Static helpers that turn WPF-style layout, font and scroll values into inline CSS fragments,
 * plus shared default brushes, sequential element ids and parsing of comma-separated integers.
 * Each *String method returns either one or more "property: value; " declarations ending in a
 * space or an empty string, so callers can join the results into a single style attribute without
 * adding separators. FontToStyle combines what the separate font helpers do, but it handles size
 * and colour differently.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;

namespace WpfLayout.Blazor
{
    public static class ControlTools
    {
        /// <summary>
        /// These brushes are created once in static initializers and the same instances are
        /// returned to every caller; all of them use full alpha, 255.
        /// </summary>
        public static SolidColorBrush DefaultGray { get; } = new SolidColorBrush(
            Color.FromArgb(
                a: 255,
                r: 192,
                g: 192,
                b: 192
            ));
        public static SolidColorBrush DefaultDarkGray { get; } = new SolidColorBrush(
            Color.FromArgb(
                a: 255,
                r: 128,
                g: 128,
                b: 128
            ));
        public static SolidColorBrush DefaultHover { get; } = new SolidColorBrush(
            Color.FromArgb(
                a: 255,
                r: 222,
                g: 239,
                b: 255
            ));
        public static SolidColorBrush DefaultPressed { get; } = new SolidColorBrush(
            Color.FromArgb(
                a: 255,
                r: 191,
                g: 223,
                b: 255
            ));
        public static SolidColorBrush DefaultItemBorder { get; } = new SolidColorBrush(
            Color.FromArgb(
                a: 255,
                r: 109,
                g: 160,
                b: 250
            ));

        public static SolidColorBrush DefaultListViewHeader { get; } = new SolidColorBrush(
            Color.FromArgb(
                a: 255,
                r: 248,
                g: 248,
                b: 248
            ));
        /// <summary>
        /// FontSizeString uses this size when it is given 0.
        /// </summary>
        public static int DefaultFontSize { get; } = 16;


        /// <summary>
        /// FontToStyle writes these values into the CSS font-style and font-weight declarations.
        /// </summary>
        public static string ItalicFont { get; } = "italic";
        public static string ObliqueFont { get; } = "oblique";
        public static string BoldFont { get; } = "bold"; // for example: "bold" is good too, could also be 800

        public static string UnsetValue { get; } = string.Empty;
        public static string DefaultConverterParameter { get; } = string.Empty;



        /// <summary>
        /// Each counter starts at 0 and is incremented before formatting, so the first id is
        /// "CheckBoxId_1", then "CheckBoxId_2". The counter is static, so ids stay distinct across
        /// all callers.
        /// </summary>
        private static int NextCheckBoxId = 0;
        public static string CreateCheckBoxId() {
            NextCheckBoxId++;
            return($"CheckBoxId_{NextCheckBoxId}");
        }

        private static int NextRadioButtonId = 0;
        public static string CreateRadioButtonId() {
            NextRadioButtonId++;
            return($"RadioButtonId_{NextRadioButtonId}");
        }

        /// <summary>
        /// Ids from this counter take the form "ComboBoxIdId_1", "ComboBoxIdId_2", and so on.
        /// </summary>
        private static int NextComboBoxId = 0;
        public static string CreateComboBoxId()
        {
            NextComboBoxId++;
            return ($"ComboBoxIdId_{NextComboBoxId}");
        }

        /// <summary>
        /// Corner radius and thickness both expect four comma-separated integers and delegate to
        /// TryParseIntArray with length 4.
        /// </summary>
        public static bool TryParseCornerRadius(string s, out int[] value)
        {
            return (TryParseIntArray(s, 4, out value));
        }

        public static bool TryParseThickness(string s, out int[] value)
        {
            return (TryParseIntArray(s, 4, out value));
        }

        /// <summary>
        /// Splits on commas and fills a zeroed array of the requested length. "1,2" with length 4
        /// gives [1,2,0,0] and returns true, and "1,2,3,4,5" gives [1,2,3,4] and returns true.
        /// "1,x,3" gives [1,0,3,0] and returns false. An empty string gives one empty item, which
        /// fails to parse, so the result is false with all zeros.
        /// </summary>
        public static bool TryParseIntArray(string s, int length, out int[] value)
        {
            var items = s.Split(',');
            value = new int[length];
            // Once an item fails, result stays false. Parsing goes on, so the valid items are
            // still stored.
            bool result = true;
            for (int i = 0; (i < items.Length) && (i < value.Length); i++)
            {
                if (int.TryParse(items[i], out int j))
                {
                    value[i] = j;
                }
                else {
                    result = false;
                }
            }
            return result;
        }


        /// <summary>
        /// true if all font values are the default values for a menu item.
        /// </summary>
        public static bool IsDefaultStyle(string fontFamily, string fontStyle, string fontWeight, int fontSize, Brush foreground)
        {
            // Brushes.Black is compared with ==, which checks reference identity, so a separate
            // black brush object does not count as the default.
            return(
                   fontFamily.Length == 0
                   && fontStyle.Length == 0
                   && fontWeight.Length == 0
                   && fontSize == 0
                   && foreground == Brushes.Black
            );
        }

        /// <summary>
        /// Turn a set of font properties into a CSS style.
        /// </summary>
        public static string FontToStyle(string fontFamily, string fontStyle, string fontWeight, int fontSize, Brush foreground)
        {
            // Only the exact, case-sensitive strings "Italic", "Oblique" and "Bold" produce
            // output, and other values are skipped. For example, ("Arial", "Italic", "Bold", 12,
            // Brushes.Black) gives "font-family: Arial; font-style: italic; font-weight: bold;
            // font-size: 12px; ". Unlike FontSizeString, a size of 0 writes no size. The colour
            // declaration uses the brush's ToString text.
            string style = string.Empty;
            if (fontFamily.Length > 0)
            {
                style += "font-family: " + fontFamily + "; ";
            }
            if (fontStyle == "Italic")
            {
                style += "font-style: " + ItalicFont + "; ";
            }
            else if (fontStyle == "Oblique")
            {
                style += "font-style: " + ObliqueFont + "; ";
            }
            if (fontWeight == "Bold")
            {
                style += "font-weight: " + BoldFont + "; ";
            }
            if (fontSize > 0)
            {
                style += $"font-size: {fontSize}px; ";
            }
            if (foreground != Brushes.Black)
            {
                style += $"color: {foreground}; ";
            }
            return style;
        }

        /// <summary>
        /// NaN falls back to full opacity, "1.0". Other values are formatted with the invariant
        /// culture so the decimal separator is always ".", for example 0.5 gives "0.5".
        /// </summary>
        public static string OpacityString(double d)
        {
            if (!double.IsNaN(d))
            {
                return d.ToString(CultureInfo.InvariantCulture);
            }
            return ("1.0");
        }
        public static string DoubleString(double d)
        {
            return d.ToString(CultureInfo.InvariantCulture);
        }

        public static string BorderThicknessString(Thickness borderThickness, Brush borderBrush)
        {
            string style = string.Empty;
            // When IsDefault is set, no border is written at all. Otherwise all four widths are
            // written, including zero ones, with a solid style and the brush's text as the colour.
            // For example, sides 1,2,1,2 give border-left-width 1px, border-top-width 2px, and so
            // on.
            if (borderThickness.IsDefault)
            {
                style = string.Empty;
            }
            else
            {
                style += $"border-color: {borderBrush}; border-style: solid; border-left-width: {borderThickness.Left}px; border-top-width: {borderThickness.Top}px; border-right-width: {borderThickness.Right}px; border-bottom-width: {borderThickness.Bottom}px; ";
            }
            return style;
        }

        public static string CornerRadiusString(CornerRadius cornerRadius)
        {
            if (!cornerRadius.IsDefault)
            {
                // The CSS border-radius shorthand goes clockwise from top-left, so bottom-right
                // comes before bottom-left.
                return ($"border-radius: {cornerRadius.TopLeft}px {cornerRadius.TopRight}px {cornerRadius.BottomRight}px {cornerRadius.BottomLeft}px; ");
            }
            return (string.Empty);
        }

        public static string PaddingString(Thickness padding)
        {
            string style = string.Empty;
            if (!padding.IsDefault)
            {
                // Unlike BorderThicknessString, each side is written only when its Has…Thickness
                // flag is set, so a padding with only Left set gives just "padding-left: …px; ".
                style += (padding.HasLeftThickness) ? $"padding-left: {padding.Left}px; " : (string.Empty);
                style += (padding.HasTopThickness) ? $"padding-top: {padding.Top}px; " : (string.Empty);
                style += (padding.HasRightThickness) ? $"padding-right: {padding.Right}px; " : (string.Empty);
                style += (padding.HasBottomThickness) ? $"padding-bottom: {padding.Bottom}px; " : (string.Empty);
            }
            return style;
        }

        public static string FontFamilyString(string fontFamily)
        {
            // An empty family writes nothing, so the inherited font applies.
            if (fontFamily.Length > 0)
            {
                return ("font-family: " + fontFamily + "; ");
            }
            return (string.Empty);
        }

        public static string FontStyleString(string fontStyle)
        {
            if (fontStyle == "Italic")
            {
                return ("font-style: italic; ");
            }
            else if (fontStyle == "Oblique")
            {
                return ("font-style: oblique; ");
            }
            return (string.Empty);
        }

        public static string FontWeightString(string fontWeight)
        {
            if (fontWeight == "Bold")
            {
                return ("font-weight: bold; ");
            }
            return (string.Empty);
        }

        public static string FontSizeString(int fontSize)
        {
            // A size of 0 means unset and falls back to DefaultFontSize, so this always writes a
            // declaration: 0 gives "font-size: 16px; ", and 12 gives "font-size: 12px; ".
            int size = (fontSize == 0) ? DefaultFontSize : fontSize;
            return ($"font-size: {size}px; ");
        }

        public static string TextDecorationsString(string textDecorations)
        {
            // Only the exact string "Strikethrough" gives output; any other decoration value
            // writes nothing.
            if (textDecorations == "Strikethrough")
            {
                return ($"text-decoration: line-through; ");
            }
            return(string.Empty);
        }

        /// <summary>
        /// The horizontal and vertical versions differ only in the axis suffix passed on, which
        /// gives overflow-x or overflow-y.
        /// </summary>
        public static string HorizontalScrollString(ScrollBarVisibility horizontalScrollBarVisibility)
        {
            return(ScrollString(horizontalScrollBarVisibility, "x"));
        }

        public static string VerticalScrollString(ScrollBarVisibility verticalScrollBarVisibility)
        {
            return (ScrollString(verticalScrollBarVisibility, "y"));
        }

        private static string ScrollString(ScrollBarVisibility scrollBarVisibility, string direction)
        {
            string scrollVisibility;
            // Disabled and Hidden both map to "hidden". Any value outside the four named cases
            // returns an empty string instead of a declaration.
            switch (scrollBarVisibility)
            {
                case ScrollBarVisibility.Disabled:
                    scrollVisibility = "hidden";
                    break;
                case ScrollBarVisibility.Auto:
                    scrollVisibility = "auto";
                    break;
                case ScrollBarVisibility.Hidden:
                    scrollVisibility = "hidden";
                    break;
                case ScrollBarVisibility.Visible:
                    scrollVisibility = "auto"; // don't know of any browser rendering setting "visible" other than auto
                    break;
                default:
                    return (string.Empty);
            }
            return ($"overflow-{direction}: {scrollVisibility}; ");

        }

    }
}
