/*
 * Routed event data carrying the full path of an added file plus the original source.
 */
using System.Windows;

namespace WpfLayout
{
    public class FileAddedEventArgs : RoutedEventArgs
    {
        public FileAddedEventArgs(object originalSource, string filePath) :
            base(originalSource)
        {
            this.FilePath = filePath;
        }

        public string FilePath
        {
            get;
        }
    }
}
