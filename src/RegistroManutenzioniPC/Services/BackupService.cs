/*
 * Copies a single database file to and from backup folders, and handles the date bookkeeping that
 * decides when the next automatic copy is due. ExecuteBackup validates the folder and the source
 * file, then builds a day-stamped destination through BuildBackupFullPath and BuildBackupFileName.
 * ImportBackup goes the other way and overwrites the live database with a file the user picks.
 * ParseLastBackup and ToStorageDate share the yyyy-MM-dd text format, so a date written by one
 * reads back through the other and can be passed to IsBackupDue.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace RegistroManutenzioniPC.Services
{
    public class BackupService
    {
        /// <summary>
        /// Path of the live database, used both as the source of backups and as the target of
        /// imports.
        /// </summary>
        private readonly string _databasePath;

        public BackupService(string databasePath)
        {
            _databasePath = databasePath;
        }

        public bool DatabaseExists()
        {
            return File.Exists(_databasePath);
        }

        public bool BackupFolderExists(string backupFolder)
        {
            return !string.IsNullOrWhiteSpace(backupFolder) && Directory.Exists(backupFolder);
        }

        public string BuildBackupFileName(DateTime? date = null)
        {
            var d = date ?? DateTime.Now;
            // The name carries only the day, so two backups taken on the same day map to the same
            // file name.
            return $"backup_{d:yyyy-MM-dd}.db";
        }

        public string BuildBackupFullPath(string backupFolder, DateTime? date = null)
        {
            var fileName = BuildBackupFileName(date);
            return Path.Combine(backupFolder, fileName);
        }

        /// <summary>
        /// Checks run in order: blank folder, then missing folder, then missing database. Each case
        /// throws a different exception type, so callers can tell them apart. On success it returns
        /// the full path that was written.
        /// </summary>
        public string ExecuteBackup(string backupFolder, DateTime? date = null)
        {
            if (string.IsNullOrWhiteSpace(backupFolder))
                throw new InvalidOperationException("Cartella backup non impostata.");

            if (!Directory.Exists(backupFolder))
                throw new DirectoryNotFoundException("La cartella di backup non esiste.");

            if (!File.Exists(_databasePath))
                throw new FileNotFoundException("Database non trovato.", _databasePath);

            var destinazione = BuildBackupFullPath(backupFolder, date);
            // Overwrite is on, so a second backup on the same day replaces the earlier file
            // instead of throwing.
            File.Copy(_databasePath, destinazione, true);

            return destinazione;
        }

        public void ImportBackup()
        {
            var dialog = new OpenFileDialog
            {
                Title = "Seleziona backup",
                Filter = "Database (*.db)|*.db",
                CheckFileExists = true
            };

            if (dialog.ShowDialog() != true)
                return;

            var source = dialog.FileName;

            if (!File.Exists(source))
            {
                System.Windows.MessageBox.Show("File non valido.");
                return;
            }

            try
            {
                // The chosen file overwrites the live database in place. Copy errors are shown in
                // a message box and not rethrown, so the caller gets no signal either way.
                File.Copy(source, _databasePath, true);
                System.Windows.MessageBox.Show("Backup caricato con successo.\nRiavvia il gestionale.");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Errore durante il caricamento backup:\n" + ex.Message);
            }
        }

        public bool IsBackupDue(DateTime? lastBackupDate, int intervalDays = 7)
        {
            if (!lastBackupDate.HasValue)
                return true;

            // Only calendar days are compared. If the last backup was on the 1st and the interval
            // is 7, the 7th gives 6 days (not due) and the 8th gives 7 (due). A missing date is
            // always due.
            return (DateTime.Today - lastBackupDate.Value.Date).TotalDays >= intervalDays;
        }

        public DateTime? ParseLastBackup(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            if (DateTime.TryParseExact(
                value,
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out DateTime d))
            {
                // Any text not exactly in yyyy-MM-dd returns null, so IsBackupDue treats a
                // malformed stored value like a backup that never happened.
                return d.Date;
            }

            return null;
        }

        public string ToStorageDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
