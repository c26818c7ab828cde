/*
 * Classifies attachment paths by a case-insensitive match on their extension, and works out where
 * a decrypted copy is written by inserting a suffix before the extension. The two checks share no
 * state, and no call order is needed.
 */
using System;
using NorveNex.Models.Security;
namespace NorveNex.UI.Utilities
{
    public class AttachmentUtilities
    {
        /// <summary>
        /// A null or empty path returns false, while "SCAN.JPEG" matches ".jpeg" and returns true.
        /// </summary>
        public static bool IsImage(string path)
        {
            var imageExtensions = new string[] { ".png", ".jpg", ".bmp", ".gif", ".jpeg" };
            foreach (var item in imageExtensions)
            {
                if (!string.IsNullOrEmpty(path) && path.EndsWith(item, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The out value takes the list's lowercase form, so "Notes.TXT" gives ".txt", and it is
        /// null when nothing matches.
        /// </summary>
        public static bool IsSupportedFileType(string path, out string supportedExtension)
        {
            var supportedExtensions = new string[] { ".png", ".jpg", ".bmp", ".gif", ".jpeg", ".pdf", ".txt" };
            foreach (var item in supportedExtensions)
            {
                if (!string.IsNullOrEmpty(path) && path.EndsWith(item, StringComparison.OrdinalIgnoreCase))
                {
                    supportedExtension = item;
                    return true;
                }
            }
            supportedExtension = null;
            return false;
        }

        // Store decrypted file
        public static string DecryptAndStore(string filePath, string pathAddition, out String decryptedFilePath)
        {
            // Read the data from the file to be decrypted
            var decryptedBytes = FileHandler.LoadAbsolutePathAndDecrypt(filePath);

            // Get the file path with the added string
            var withoutExtensionName = filePath.Substring(0, filePath.Length - System.IO.Path.GetExtension(filePath).Length);
            // For "docs/report.pdf" and "_dec" this gives "docs/report_dec.pdf", and a path with
            // no extension just gets the suffix appended.
            var fileName = withoutExtensionName + pathAddition + System.IO.Path.GetExtension(filePath);
            decryptedFilePath = fileName;

            // Save the data in the new path
            FileHandler.SaveAbsolutePath(fileName, decryptedBytes);

            return fileName;
        }
    }
}
