/*
 * Activates a license key online and, on success, stores a local license record bound to this
 * machine. ActivateAsync trims the key, computes the machine fingerprint, posts both as JSON and
 * reads the reply body as a single status word. A success status with ACTIVATED or OK writes a
 * non-trial record through LicenseStorageService. Every other outcome, including timeouts and
 * exceptions, becomes a failed LicenseActivationResult with a message rather than an exception.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using RegistroManutenzioniPC.Models;

namespace RegistroManutenzioniPC.Services
{
    public static class LicenseApiService
    {
        /// <summary>
        /// A single client is shared by all calls. The 15-second timeout bounds each request, and
        /// exceeding it surfaces as TaskCanceledException.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(15)
        };

        private const string ActivateUrl = "https://license-server.example/api/license/activate";

        public static async Task<LicenseActivationResult> ActivateAsync(string licenseKey)
        {
            try
            {
                licenseKey = (licenseKey ?? "").Trim();
                if (string.IsNullOrWhiteSpace(licenseKey))
                    return LicenseActivationResult.Fail("Chiave licenza vuota.");

                var machineId = MachineFingerprintService.GetMachineFingerprint();

                var payload = new
                {
                    license_key = licenseKey,
                    machine_id = machineId
                };

                var json = JsonSerializer.Serialize(payload);
                using var content = new StringContent(json, Encoding.UTF8, "application/json");

                using var response = await _http.PostAsync(ActivateUrl, content);
                var raw = await response.Content.ReadAsStringAsync();
                // Strips whitespace and surrounding quotes and upper-cases the body, so a JSON
                // string reply such as "ok" compares equal to OK.
                var result = raw.Trim().Trim('"').ToUpperInvariant();

                // A success status carrying any other word still fails, and that word is shown to
                // the user.
                if (response.IsSuccessStatusCode)
                {
                    if (result == "ACTIVATED" || result == "OK")
                    {
                        // The expiry is set locally to ten years from now and is not read from the
                        // server reply. Both timestamps use the round-trip "O" format that
                        // LicenseGuard parses.
                        var lic = new LicenseInfo
                        {
                            LicenseKey = licenseKey,
                            MachineFingerprint = machineId,
                            ActivatedAtUtc = DateTime.UtcNow.ToString("O"),
                            ExpiresAtUtc = DateTime.UtcNow.AddYears(10).ToString("O"),
                            IsTrial = false
                        };

                        LicenseStorageService.Save(lic);
                        return LicenseActivationResult.Ok();
                    }

                    return LicenseActivationResult.Fail("Risposta server: " + result);
                }

                // Non-success statuses map the known words to messages. Any unknown word is echoed
                // from the normalized body.
                return result switch
                {
                    "INVALID_REQUEST" => LicenseActivationResult.Fail("Richiesta non valida."),
                    "LICENSE_NOT_FOUND" => LicenseActivationResult.Fail("Licenza non trovata."),
                    "LICENSE_DISABLED" => LicenseActivationResult.Fail("Licenza disabilitata."),
                    "ALREADY_USED" => LicenseActivationResult.Fail("Licenza già usata su un altro PC."),
                    _ => LicenseActivationResult.Fail("Errore: " + result)
                };
            }
            catch (TaskCanceledException)
            {
                // Reached when the 15-second client timeout expires. It is caught before the
                // general handler so it gets its own message.
                return LicenseActivationResult.Fail("Timeout server.");
            }
            catch (Exception ex)
            {
                return LicenseActivationResult.Fail("Errore: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Carries the outcome of an activation. Message stays empty on success, and Fail substitutes a
    /// default text when given null.
    /// </summary>
    public sealed class LicenseActivationResult
    {
        public bool IsSuccess { get; private set; }
        public string Message { get; private set; } = "";

        public static LicenseActivationResult Ok()
            => new LicenseActivationResult { IsSuccess = true };

        public static LicenseActivationResult Fail(string message)
            => new LicenseActivationResult { IsSuccess = false, Message = message ?? "Errore." };
    }
}
