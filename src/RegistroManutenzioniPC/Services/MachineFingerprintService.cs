/*
 * Derives a machine identifier as the lowercase hex SHA-256 of three parts joined by '|': the
 * registry MachineGuid, the computer name and the OS version string. The result is always 64
 * characters. It changes whenever any of the three parts changes, for example after renaming the
 * computer.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace RegistroManutenzioniPC.Services
{
    public static class MachineFingerprintService
    {
        public static string GetMachineFingerprint()
        {
            var machineGuid = GetMachineGuid();
            var machineName = Environment.MachineName ?? "";
            var osVersion = Environment.OSVersion.VersionString ?? "";

            var raw = $"{machineGuid}|{machineName}|{osVersion}";
            return ComputeSha256(raw);
        }

        private static string GetMachineGuid()
        {
            try
            {
                // The 64-bit registry view is tried first, then the 32-bit one. An exception or a
                // blank value moves on to the next source.
                using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using var key = root.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                var value = key?.GetValue("MachineGuid")?.ToString();
                if (!string.IsNullOrWhiteSpace(value))
                    return value;
            }
            catch
            {
            }

            try
            {
                using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                using var key = root.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                var value = key?.GetValue("MachineGuid")?.ToString();
                if (!string.IsNullOrWhiteSpace(value))
                    return value;
            }
            catch
            {
            }

            // With this fallback, machines differ only by name and OS version.
            return "UNKNOWN_MACHINE_GUID";
        }

        private static string ComputeSha256(string input)
        {
            using var sha = SHA256.Create();
            var bytes = Encoding.UTF8.GetBytes(input);
            var hash = sha.ComputeHash(bytes);

            var sb = new StringBuilder();
            // "x2" writes two lowercase hex digits per byte, so 32 hash bytes become 64
            // characters.
            foreach (var b in hash)
                sb.Append(b.ToString("x2"));

            return sb.ToString();
        }
    }
}
