/*
 * The known-folder lookup returns an empty string for any folder ID, and LocalLowId is a GUID
 * constant.
 */
using System;
using System.Runtime.InteropServices;

namespace WpfLayout
{
    public static class NativeMethods
    {
        public static string GetKnownFolderPath(Guid knownFolderId)
        {
            return string.Empty;
        }

        public static readonly Guid LocalLowId = new("A520A1A4-1780-4FF6-BD18-167343C5AF16");
    }
}
