using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.AspNetCore.Components;

namespace WpfLayout
{
    /// <summary>
    /// Carries the result of a file dialog: either one path with its bytes, or a table of several
    /// files with their bytes. Mode is fixed at construction; the other members stay settable.
    /// </summary>
    public record FileDialogResult
    {
        /// <summary>
        /// Copy constructor used by `with` expressions. The arrays and the dictionary are copied by
        /// reference, so both records share them.
        /// </summary>
        protected FileDialogResult(FileDialogResult original)
        {
            this.mode = original.mode;
            this.FilePath = original.FilePath;
            this.ContentBytes = original.ContentBytes;
            this.FileContentBytesTable = original.FileContentBytesTable;
        }

        private readonly FileDialogMode mode;
        public FileDialogMode Mode
        {
            get
            {
                return this.mode;
            }
        }

        private string filePath;
        public string FilePath
        {
            set
            {
                this.filePath = value;
            }

            get
            {
                return this.filePath;
            }
        }

        private byte[] contentBytes;
        public byte[] ContentBytes
        {
            set
            {
                this.contentBytes = value;
            }

            get
            {
                return this.contentBytes;
            }
        }

        private Dictionary<string, byte[]> fileContentBytesTable;
        public Dictionary<string, byte[]> FileContentBytesTable
        {
            set
            {
                this.fileContentBytesTable = value;
            }

            get
            {
                return this.fileContentBytesTable;
            }
        }

        /// <summary>
        /// Gives an empty content array and an empty table, never null.
        /// </summary>
        public FileDialogResult(FileDialogMode mode, string filePath) :
            this(mode, filePath, Array.Empty<byte>())
        {
        }

        public FileDialogResult(FileDialogMode mode, string filePath, byte[] contentBytes)
        {
            this.mode = mode;
            this.FilePath = filePath;
            this.ContentBytes = contentBytes;
            this.FileContentBytesTable = new Dictionary<string, byte[]>();
        }

        /// <summary>
        /// Stores the given table as it is. FilePath and ContentBytes become empty, not null.
        /// </summary>
        public FileDialogResult(FileDialogMode mode, Dictionary<string, byte[]> fileContentBytesTable)
        {
            this.mode = mode;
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
