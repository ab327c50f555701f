/*
 * Carries the outcome of a file dialog and offers a modal-dialog entry point. FileDialogResult
 * holds either one file, as a path and content bytes, or a table of byte arrays keyed by string.
 * Each constructor fills the unused shape with empty values so that no property starts null.
 * ModalDialog.Show returns false for any owner and callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.AspNetCore.Components;

namespace WpfLayout
{
    /// <summary>
    /// Record equality compares the byte array and dictionary by reference, so two results with
    /// equal contents in separate arrays are unequal.
    /// </summary>
    public record FileDialogResult
    {
        public FileDialogMode Mode { get; }

        public string FilePath { get; set; }

        public byte[] ContentBytes { get; set; }

        public Dictionary<string, byte[]> FileContentBytesTable { get; set; }

        public FileDialogResult(FileDialogMode mode, string filePath) :
            this(mode, filePath, Array.Empty<byte>())
        {
        }

        public FileDialogResult(FileDialogMode mode, string filePath, byte[] contentBytes)
        {
            this.Mode = mode;
            this.FilePath = filePath;
            this.ContentBytes = contentBytes;
            this.FileContentBytesTable = new Dictionary<string, byte[]>();
        }

        /// <summary>
        /// The given table is stored as the same dictionary reference, so later changes by the
        /// caller show through.
        /// </summary>
        public FileDialogResult(FileDialogMode mode, Dictionary<string, byte[]> fileContentBytesTable)
        {
            this.Mode = mode;
            this.FilePath = string.Empty;
            this.ContentBytes = Array.Empty<byte>();
            this.FileContentBytesTable = fileContentBytesTable;
        }
    }

    public static class ModalDialog
    {
        public static bool Show<T>(ComponentBase owner, Action<T> getStatus)
                where T : ComponentBase, new()
        {
            return false;
        }
    }
}
