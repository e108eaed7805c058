using System.Linq;

namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// File extensions (lower case, without the dot) that can be attached or loaded.
    /// </summary>
    public static class FileExtensionUtils
    {
        /// <summary>
        /// Documents that can be attached.
        /// </summary>
        public static readonly string[] SupportedFileExtensions = { "pdf", "doc", "docx", "xls", "xlsx", "xlsm", "ppt", "pptx", "txt" };

        /// <summary>
        /// Well data files the log readers take (LAS, CSV and deviation files).
        /// </summary>
        public static readonly string[] SupportedDataExtensions = { "las", "csv", "dev" };

        /// <summary>
        /// Images that can be attached.
        /// </summary>
        public static readonly string[] SupportedImageExtensions = { "png", "jpg", "jpeg" };

        /// <summary>
        /// True when the file name ends with a supported data extension (case ignored).
        /// </summary>
        public static bool HasApprovedDataExtension(this string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return false;
            var lower = fileName.ToLowerInvariant();
            return SupportedDataExtensions.Any(ext => lower.EndsWith("." + ext));
        }

        /// <summary>
        /// True when the extension (with or without the dot) is a supported image extension (case ignored).
        /// </summary>
        public static bool HasImageExtension(this string extension)
        {
            if (string.IsNullOrEmpty(extension)) return false;
            var lower = extension.ToLowerInvariant().TrimStart('.');
            return SupportedImageExtensions.Contains(lower);
        }
    }
}
