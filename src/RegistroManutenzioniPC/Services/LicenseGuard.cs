/*
 * Decides whether the locally stored license may be used, and creates local license records.
 * HasValidLocalLicense checks in order that a record exists, that its fingerprint matches this
 * machine, that the expiry parses and that it has not passed. It returns the message of the first
 * check that fails. ActivateLocalTrial and SavePurchasedLicense both write through
 * LicenseStorageService with the current fingerprint, which ties the record to the machine that
 * saved it.
 */
using System;
using RegistroManutenzioniPC.Models;

namespace RegistroManutenzioniPC.Services
{
    public static class LicenseGuard
    {
        public static bool HasValidLocalLicense(out string errorMessage)
        {
            errorMessage = "";

            var lic = LicenseStorageService.Load();
            if (lic == null)
            {
                errorMessage = "Licenza non presente.";
                return false;
            }

            var fp = MachineFingerprintService.GetMachineFingerprint();

            // The comparison ignores case. A record copied from another machine fails here, as
            // does one saved before the computer name or OS version string changed.
            if (!string.Equals(lic.MachineFingerprint, fp, StringComparison.OrdinalIgnoreCase))
            {
                errorMessage = "Licenza non valida per questo PC.";
                return false;
            }

            // RoundtripKind keeps the UTC kind of the "O" strings written by the save methods, so
            // the comparison below is UTC against UTC.
            if (!DateTime.TryParse(lic.ExpiresAtUtc, null, System.Globalization.DateTimeStyles.RoundtripKind, out var expiresAt))
            {
                errorMessage = "Scadenza licenza non valida.";
                return false;
            }

            if (DateTime.UtcNow > expiresAt)
            {
                // Trial and paid records get the same expiry check; only the message differs.
                errorMessage = lic.IsTrial ? "Periodo di prova scaduto." : "Licenza scaduta.";
                return false;
            }

            return true;
        }

        public static void ActivateLocalTrial(int days = 7)
        {
            var now = DateTime.UtcNow;

            // The trial key is "TRIAL-" followed by a 32-digit GUID without dashes, all
            // upper-cased, so each trial gets a distinct key.
            var lic = new LicenseInfo
            {
                LicenseKey = $"TRIAL-{Guid.NewGuid():N}".ToUpperInvariant(),
                MachineFingerprint = MachineFingerprintService.GetMachineFingerprint(),
                ActivatedAtUtc = now.ToString("O"),
                ExpiresAtUtc = now.AddDays(days).ToString("O"),
                IsTrial = true
            };

            LicenseStorageService.Save(lic);
        }

        public static void SavePurchasedLicense(string licenseKey, DateTime expiresAtUtc)
        {
            var lic = new LicenseInfo
            {
                LicenseKey = licenseKey?.Trim() ?? "",
                MachineFingerprint = MachineFingerprintService.GetMachineFingerprint(),
                ActivatedAtUtc = DateTime.UtcNow.ToString("O"),
                ExpiresAtUtc = expiresAtUtc.ToString("O"),
                IsTrial = false
            };

            LicenseStorageService.Save(lic);
        }
    }
}
