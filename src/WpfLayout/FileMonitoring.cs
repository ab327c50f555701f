using System.IO;
using System.Windows;

namespace WpfLayout
{
    public static class FileMonitoring
    {
        static public event FileAddedEventHandler FileAdded;

        static void NotifyFileAdded(string filePath)
        {
            // Raised with a null sender and a null original source, so handlers get only FilePath.
            // With no handlers attached, nothing happens.
            FileAdded?.Invoke(null, new FileAddedEventArgs(null, filePath));
        }

        static void OnFileAdded(object sender, FileSystemEventArgs args)
        {
            NotifyFileAdded(args.FullPath);
        }

        public static void Install(string folderPath, string filter)
        {
        }

        public static void Uninstall()
        {
        }
    }
}
