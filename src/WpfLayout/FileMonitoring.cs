/*
 * Raises the static FileAdded event for each file created in a single watched folder. Install
 * replaces any earlier watcher with a FileSystemWatcher for the given folder and filter. Its
 * Created events pass the full path to NotifyFileAdded, which raises FileAdded with a null sender
 * and null source. Uninstall stops, detaches and disposes the watcher.
 */
using System.IO;
using System.Windows;

namespace WpfLayout
{
    public static class FileMonitoring
    {
        static public event FileAddedEventHandler FileAdded;

        static void NotifyFileAdded(string filePath)
        {
            // FileSystemWatcher raises Created on a thread-pool thread, so subscribers run off the
            // UI thread.
            FileAdded?.Invoke(null, new FileAddedEventArgs(null, filePath));
        }

        static void OnFileAdded(object sender, FileSystemEventArgs args)
        {
            NotifyFileAdded(args.FullPath);
        }

        /// <summary>
        /// Holds at most one watcher; null whenever none is installed.
        /// </summary>
        static FileSystemWatcher Watcher;

        /// <summary>
        /// Watches the folder for new files that match the filter; a second install replaces the
        /// first.
        /// </summary>
        public static void Install(string folderPath, string filter)
        {
            Uninstall();
            Watcher = new FileSystemWatcher(folderPath, filter);
            Watcher.Created += OnFileAdded;
            Watcher.EnableRaisingEvents = true;
        }

        public static void Uninstall()
        {
            if (Watcher != null)
            {
                Watcher.EnableRaisingEvents = false;
                Watcher.Created -= OnFileAdded;
                Watcher.Dispose();
                Watcher = null;
            }
        }
    }
}
