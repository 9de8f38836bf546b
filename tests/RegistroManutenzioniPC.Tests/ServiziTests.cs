/*
 * Tests the backup, backup-settings, tutorial-state and licence services. BackupTests reuses the
 * fresh database and gets a temporary folder per test, which Dispose removes after each test.
 * Settings and tutorial state are saved to JSON files and fall back to defaults when the file is
 * missing or unreadable. The licence tests run with no licence file present.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using RegistroManutenzioniPC.Services;
using Xunit;

namespace RegistroManutenzioniPC.Tests
{
    public class BackupTests : DatabaseTemporaneo, IDisposable
    {
        /// <summary>
        /// Each test instance gets its own new folder, and Dispose deletes it along with its
        /// contents.
        /// </summary>
        private readonly string _cartella = Directory.CreateTempSubdirectory("velrodor_").FullName;

        public void Dispose() => Directory.Delete(_cartella, true);

        [Fact]
        public void ExecuteBackup_CopiaIlDatabaseNellaCartella()
        {
            var percorso = new BackupService(DbPath).ExecuteBackup(_cartella, new DateTime(2026, 3, 5));

            // The file name is backup_ plus the given date as yyyy-MM-dd plus .db, and the copy
            // must match the database byte for byte.
            Assert.Equal(Path.Combine(_cartella, "backup_2026-03-05.db"), percorso);
            Assert.Equal(File.ReadAllBytes(DbPath), File.ReadAllBytes(percorso));
        }

        [Fact]
        public void ExecuteBackup_Rifiuta()
        {
            var service = new BackupService(DbPath);

            Assert.Equal("Cartella backup non impostata.",
                Assert.Throws<InvalidOperationException>(() => service.ExecuteBackup(" ")).Message);
            Assert.Throws<DirectoryNotFoundException>(() => service.ExecuteBackup(Path.Combine(_cartella, "manca")));
            Assert.Throws<FileNotFoundException>(() => new BackupService(Path.Combine(_cartella, "manca.db")).ExecuteBackup(_cartella));
            // None of the three rejected calls may leave a file behind.
            Assert.Empty(Directory.GetFiles(_cartella));
        }

        [Fact]
        public void IsBackupDue_E_ParseLastBackup()
        {
            var service = new BackupService(DbPath);

            // The limit is seven days: a missing last backup or one seven days old is due, while
            // one six days old is not.
            Assert.True(service.IsBackupDue(null));
            Assert.True(service.IsBackupDue(DateTime.Today.AddDays(-7)));
            Assert.False(service.IsBackupDue(DateTime.Today.AddDays(-6)));

            Assert.Equal(new DateTime(2026, 3, 5), service.ParseLastBackup("2026-03-05"));
            Assert.Null(service.ParseLastBackup(""));
            // Only the yyyy-MM-dd form parses; empty text and day-first dates give null.
            Assert.Null(service.ParseLastBackup("05/03/2026"));
        }

        [Fact]
        public void BackupSettingsService_SalvaECarica_PredefinitiSeManca_OGuasto()
        {
            // The "sotto" subfolder does not exist yet, so Save has to create it before writing.
            var percorso = Path.Combine(_cartella, "sotto", "backup_settings.json");
            var service = new BackupSettingsService(percorso);

            Assert.False(service.Load().AutoBackup);

            service.Save(new BackupSettings { AutoBackup = true, BackupFolder = _cartella, LastBackup = "2026-03-05" });
            var letto = service.Load();
            Assert.Equal((true, _cartella, "2026-03-05"), (letto.AutoBackup, letto.BackupFolder, letto.LastBackup));

            File.WriteAllText(percorso, "{ non json");
            // Malformed JSON gives default settings, whose folder is an empty string.
            Assert.Equal("", service.Load().BackupFolder);
        }
    }

    /// <summary>
    /// Needs no database, so it does not derive from DatabaseTemporaneo; the file is deleted before
    /// and after each test so runs stay independent.
    /// </summary>
    public class TutorialTests : IDisposable
    {
        private static readonly string Percorso = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tutorial.json");

        public TutorialTests() => File.Delete(Percorso);

        public void Dispose() => File.Delete(Percorso);

        [Fact]
        public void Load_StatoNuovoSeMancaOGuasto_AltrimentiQuelloSalvato()
        {
            Assert.False(TutorialService.Load().Asked);

            TutorialService.Save(new TutorialState { Asked = true, Enabled = true, Step = 2 });
            var stato = TutorialService.Load();
            Assert.Equal((true, true, 2), (stato.Asked, stato.Enabled, stato.Step));

            File.WriteAllText(Percorso, "guasto");
            // Corrupt content loads as a new state, the same as a missing file.
            Assert.False(TutorialService.Load().Asked);
        }
    }

    public class LicenzaTests
    {
        [Fact]
        public void SenzaFileDiLicenza_LicenzaNonValida()
        {
            // Relies on there being no licence file where the guard looks.
            Assert.False(LicenseGuard.HasValidLocalLicense(out var errore));
            Assert.Equal("Licenza non presente.", errore);
        }

        [Fact]
        public async Task ActivateAsync_ChiaveVuota_Fallisce()
        {
            var result = await LicenseApiService.ActivateAsync("");

            Assert.False(result.IsSuccess);
            Assert.Equal("Chiave licenza vuota.", result.Message);
        }
    }
}
