/*
 * Image helpers that work on strings. An icon file name comes back unchanged, the empty-bitmap
 * call and the default image both give an empty string, and saving to the clipboard does nothing.
 */
using System.Collections.Generic;
using System.Windows;

namespace WpfLayout
{
    public static class ImageConversion
    {
        public static string IconFileToImageSource(string iconFile)
        {
            return iconFile;
        }

        public static string EmptyBitmapToImageSource(string iconFile, int x, int y, int width, int height)
        {
            return string.Empty;
        }

        public static string DefaultImage { get; } = string.Empty;

        public static void SaveImageToClipboard(List<FrameworkElement> elementList)
        {
        }
    }
}
