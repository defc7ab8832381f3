/*
 * Hashes passwords and answers simple file questions for the shared code. Hash draws a fresh
 * random salt, runs PBKDF2 and packs the iteration count, salt and hash into one string.
 * ValidateHash hands the check to HashValidator.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Evtetro.WMS.Sync.Services;

namespace Evtetro.WMS.Desktop
{
    /// <summary>Password hashes in the "iterations:salt:hash" form, and files in the app's own folder.</summary>
    public class FileServiceShared : IFileServiceShared
    {
        private const int SaltBytes = 24;
        private const int HashBytes = 24;

        public string Hash(string value, int iterationCount)
        {
            // A new 24-byte salt on each call means hashing the same value twice gives two
            // different strings.
            byte[] salt = RandomNumberGenerator.GetBytes(SaltBytes);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(value, salt, iterationCount, HashAlgorithmName.SHA1, HashBytes);
            // For example, 10000 iterations give "10000:" followed by two 32-character Base64
            // parts, since 24 bytes encode to 32 characters.
            return string.Format("{0}:{1}:{2}", iterationCount, Convert.ToBase64String(salt), Convert.ToBase64String(hash));
        }

        public bool ValidateHash(string value, string goodHash)
        {
            return HashValidator.ValidateHash(value, goodHash);
        }

        public string PrependPersonalFolder(string entry)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), entry);
        }

        public bool FileExists(string file)
        {
            return File.Exists(file);
        }

        public bool FileDelete(string file)
        {
            // Returns false when there is nothing to delete.
            if (!File.Exists(file))
                return false;
            File.Delete(file);
            return true;
        }

        public bool FileHasSize(string file)
        {
            // A missing file and a zero-length file both give false.
            return File.Exists(file) && new FileInfo(file).Length > 0;
        }
    }
}
