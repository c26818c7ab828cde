/*
 * Rewrites each file of a folder in place with encryption, one file at a time. When a file fails,
 * the failure is logged and the remaining files are still processed.
 */
using System.IO;
using NorveNex.Models.Messaging;
using NorveNex.Models.Security;
using Serilog;

namespace NorveNex.Models.Applications
{
    /// <summary>
    /// One-time moves of files that older versions kept unencrypted: attachments and medication images
    /// are rewritten encrypted in place.
    /// </summary>
    public static class MigrationUtilities
    {
        public static void EncryptAllAttachments()
        {
            EncryptFolder(Attachment.ATTACHMENT_DIRECTORY, FileHandler.FileLocation.Temp);
        }

        public static void EncryptAllRxImages()
        {
            EncryptFolder("MedicationImages/", FileHandler.FileLocation.Cache);
        }

        static void EncryptFolder(string folder, FileHandler.FileLocation location)
        {
            foreach (var fileName in FileHandler.GetFileNamesInFolder(folder, location))
            {
                try
                {
                    // Path.GetFileName keeps only the name, so the path is rebuilt relative to the
                    // folder, which must end with "/": "MedicationImages/" and "a.png" give
                    // "MedicationImages/a.png". The file is then loaded and saved back to the same
                    // path and location.
                    var path = folder + Path.GetFileName(fileName);
                    FileHandler.SaveAndEncrypt(path, FileHandler.Load(path, location), location);
                }
                catch (System.Exception e)
                {
                    Log.Error(e, "Encrypting {File} failed", fileName);
                }
            }
        }
    }
}
