using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Xamarin.Essentials;

namespace NorveNex.Models.Security
{
    public class FileHandler
    {
        public static char[] slashes = { '/', '\\' };

        public enum FileLocation
        {
            Documents,
            Cache,
            Temp
        }

        /// <summary>
        /// Saves the provided file to a (not completely qualified) location.
        /// All of this extra processing is done because if we don't do it
        /// we run into issues with the file not being created if the
        /// supplied folder structure doesn't already exist.
        /// </summary>
        public static void Save(string filePath, byte[] information, FileLocation location)
        {
            var fileStructure = DetermineFolderPath(DetermineRootPath(location), filePath);

            string folderPath = fileStructure.folderPath;
            string fullPath = Path.Combine(fileStructure.folderPath, fileStructure.fileName);

            Directory.CreateDirectory(folderPath);
            File.WriteAllBytes(fullPath, information);
        }

        /// <summary>
        /// Saves the provided information to the provided path, with no alteration.
        /// </summary>
        public static void SaveAbsolutePath(string filePath, byte[]information)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllBytes(filePath, information);
        }

        public static byte[] Load(string filePath, FileLocation location)
        {
            var fileStructure = DetermineFolderPath(DetermineRootPath(location), filePath);

            var fullPath = Path.Combine(fileStructure.folderPath, fileStructure.fileName);

            return LoadAbsolutePath(fullPath);
        }

        public static byte[] LoadAbsolutePath(string fullPath)
        {
            return File.ReadAllBytes(fullPath);
        }

        public static List<string> GetFileNamesInFolder(string folderPath, FileLocation location)
        {
            var rootFolder = Path.Combine(DetermineRootPath(location), folderPath);

            var fileNames = new List<string>();

            foreach(var temp in Directory.GetFiles(rootFolder))
            {
                //Determine if the root folder has a slash at the end
                if (rootFolder.EndsWith(Path.DirectorySeparatorChar.ToString() ?? "", StringComparison.Ordinal))
                    fileNames.Add(temp.Substring(rootFolder.Length));
                else fileNames.Add(temp.Substring(rootFolder.Length + 1));
            }

            return fileNames;
        }

        public static void DeleteFile(string filePath, FileLocation location)
        {
            var fileStructure = DetermineFolderPath(DetermineRootPath(location), filePath);
            var fullFileStructure = Path.Combine(fileStructure.folderPath, fileStructure.fileName);

            File.Delete(fullFileStructure);
        }

        public static void DeleteAbsolutePath(string filePath)
        {
            File.Delete(filePath);
        }

        public static void DeleteFolder(string folderPath, FileLocation location, bool deleteAll)
        {
            var fileStructure = DetermineFolderPath(DetermineRootPath(location), folderPath);
            var fullFolderPath = Path.Combine(fileStructure.folderPath, fileStructure.fileName);

            Directory.Delete(fullFolderPath, deleteAll);
        }

        static string DetermineRootPath(FileLocation location)
        {

            string returnValue;

            switch (location)
            {
                case FileLocation.Documents:
                    returnValue = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    break;
                case FileLocation.Cache:
                    returnValue = FileSystem.CacheDirectory;
                    break;
                default:
                    returnValue = Path.GetTempPath();
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Splits the filepath into the folder bit and the filename.
        /// </summary>
        /// <param name="rootPath">What folder is everything stored in?</param>
        /// <param name="filePath">The full path that was given as the input file</param>
        /// <returns>The folder, fileName tuple</returns>
        static (string folderPath, string fileName) DetermineFolderPath(string rootPath, string filePath)
        {
            var seperationArray = filePath.Split(slashes);

            var fileStructure = new ArrayList();

            for (int i = 0; i < seperationArray.Length; i++)
            {
                if (!string.IsNullOrEmpty(seperationArray[i]))
                    fileStructure.Add(seperationArray[i]);
            }

            //Determine the PATH, minus the very final string, which is the filename.
            var folderPath = rootPath;

            for (int i = 0; i < fileStructure.Count - 1; i++)
            {
                folderPath = Path.Combine(folderPath, (string)fileStructure[i]);
            }

            return (folderPath,(string) fileStructure[fileStructure.Count -1]);
        }

        public static string GetFullPathForFile(string filePath, FileLocation location)
        {
            var fileStructure = DetermineFolderPath(DetermineRootPath(location), filePath);

            return Path.Combine(fileStructure.folderPath, fileStructure.fileName);
        }

        public static bool FileExists(string filePath, FileLocation location)
        {
            return File.Exists(GetFullPathForFile(filePath, location));
        }

        #region Encryption
        public static void SaveAndEncrypt(string filePath, byte[] information, FileLocation location)
        {
            var encryptedInformation = EncryptionManager.Encrypt(information);
            Save(filePath, encryptedInformation, location);
        }

        public static byte[] LoadAndDecrypt(string filePath, FileLocation location)
        {
            return EncryptionManager.Decrypt(Load(filePath, location));
        }

        /// <summary>
        /// Loads from an absolute path and decrypts the data.
        /// </summary>
        public static byte[] LoadAbsolutePathAndDecrypt(string fullPath)
        {
            return EncryptionManager.Decrypt(LoadAbsolutePath(fullPath));
        }

        #endregion
    }
}
