/*
 * Plain data holder for license state: key, machine fingerprint, activation and expiry times kept
 * as strings, and a trial flag.
 */
namespace RegistroManutenzioniPC.Models
{
    public class LicenseInfo
    {
        public string LicenseKey { get; set; } = "";
        public string MachineFingerprint { get; set; } = "";
        public string ActivatedAtUtc { get; set; } = "";
        public string ExpiresAtUtc { get; set; } = "";
        public bool IsTrial { get; set; }
    }
}
