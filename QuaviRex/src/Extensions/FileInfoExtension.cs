/*
 * Strips the extension FileInfo reports from the name, so "report.tar.gz" becomes "report.tar". A
 * name without an extension is returned whole.
 */
using System.IO;

namespace QuaviRex.Extensions
{
    public static class FileInfoExtension
    {
        public static string GetFileNameNoExtension(this FileInfo fileInfo)
        {
            string sFileNameNoExtension = fileInfo.Name;
            if (!string.IsNullOrWhiteSpace(fileInfo.Extension))
            {
                sFileNameNoExtension = sFileNameNoExtension.Substring(0, sFileNameNoExtension.Length - fileInfo.Extension.Length);
            }
            return sFileNameNoExtension;
        }
    }
}
