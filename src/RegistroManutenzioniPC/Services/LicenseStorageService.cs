/*
 * Keeps one license record in license.dat under the user's local application data folder, stored
 * as JSON encrypted with Windows DPAPI. Save overwrites the file. Load returns null when the file
 * is missing and also when reading, decrypting or parsing fails, so callers cannot tell an absent
 * license from an unreadable one. Delete also swallows its errors.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using RegistroManutenzioniPC.Models;

namespace RegistroManutenzioniPC.Services
{
    public static class LicenseStorageService
    {
        private static readonly string AppFolder =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RegistroManutenzioniPC");

        private static readonly string LicenseFilePath =
            Path.Combine(AppFolder, "license.dat");

        public static void Save(LicenseInfo license)
        {
            Directory.CreateDirectory(AppFolder);

            string json = JsonSerializer.Serialize(license);

            byte[] plainBytes = Encoding.UTF8.GetBytes(json);
            // CurrentUser scope ties decryption to the same Windows user account; for another user
            // Unprotect throws and Load returns null.
            byte[] protectedBytes = ProtectedData.Protect(plainBytes, null, DataProtectionScope.CurrentUser);

            File.WriteAllBytes(LicenseFilePath, protectedBytes);
        }

        public static LicenseInfo? Load()
        {
            try
            {
                if (!File.Exists(LicenseFilePath))
                    return null;

                byte[] protectedBytes = File.ReadAllBytes(LicenseFilePath);
                byte[] plainBytes = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);

                string json = Encoding.UTF8.GetString(plainBytes);
                // Deserialize returns null for the JSON literal null, which callers see the same
                // as a missing file.
                return JsonSerializer.Deserialize<LicenseInfo>(json);
            }
            catch
            {
                return null;
            }
        }

        public static void Delete()
        {
            try
            {
                if (File.Exists(LicenseFilePath))
                    File.Delete(LicenseFilePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports only that the file exists; the file may still fail to load.
        /// </summary>
        public static bool Exists()
        {
            return File.Exists(LicenseFilePath);
        }
    }
}
