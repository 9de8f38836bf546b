/*
 * Backs up and restores the application database, keeps the chosen backup folder and the
 * auto-backup flag in a settings file, and shows the license status. The constructor builds a
 * BackupService for the database path and a BackupSettingsService for the settings path, then
 * loads one BackupSettings object. Every handler changes that object and saves it at once, so the
 * file stays in step with the controls. RefreshBackupUi copies the object into the folder text and
 * the checkbox. Each handler catches any exception and reports it in a message box rather than
 * letting it propagate.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using RegistroManutenzioniPC.Services;

namespace RegistroManutenzioniPC.Views
{
    public partial class LicenseBackupWindow : Window
    {
        /// <summary>
        /// Opened through the shell by LnkAcquistaLicenza_MouseLeftButtonUp, so the system's
        /// default handler for the address decides which program shows it.
        /// </summary>
        private const string PurchaseUrl = "https://buy.stripe.com/YOUR_PAYMENT_LINK_2";

        private readonly BackupService _backupService;
        private readonly BackupSettingsService _backupSettingsService;
        /// <summary>
        /// The single in-memory copy of the saved settings. Handlers change it and then call Save,
        /// so the file holds the last change made in this window.
        /// </summary>
        private BackupSettings _settings;

        public LicenseBackupWindow(
            string licenseKey,
            string licenseStatus,
            string fingerprint,
            string databasePath,
            string settingsPath)
        {
            InitializeComponent();

            _backupService = new BackupService(databasePath);
            _backupSettingsService = new BackupSettingsService(settingsPath);
            // Settings must be assigned before RefreshBackupUi runs, because that method reads
            // _settings.
            _settings = _backupSettingsService.Load();

            // A null, empty or whitespace status is shown as a dash.
            TxtLicenseStatus.Text = string.IsNullOrWhiteSpace(licenseStatus) ? "-" : licenseStatus;

            RefreshBackupUi();
        }

        /// <summary>
        /// Pushes _settings into the controls and shows a dash when no folder is set. It is called
        /// after loading and after a new folder is picked.
        /// </summary>
        private void RefreshBackupUi()
        {
            TxtBackupFolder.Text = string.IsNullOrWhiteSpace(_settings.BackupFolder)
                ? "-"
                : _settings.BackupFolder;

            ChkAutoBackup.IsChecked = _settings.AutoBackup;
        }

        private void OnChooseFolder(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new OpenFolderDialog
                {
                    Title = "Seleziona la cartella di backup"
                };

                // Only a non-blank saved folder is used as the starting location. Otherwise the
                // dialog opens at its own default.
                if (!string.IsNullOrWhiteSpace(_settings.BackupFolder))
                {
                    dlg.InitialDirectory = _settings.BackupFolder;
                }

                // ShowDialog returns a nullable bool, and cancelling or closing the dialog does
                // not give true. In that case the settings stay untouched and nothing is saved.
                if (dlg.ShowDialog() == true)
                {
                    _settings.BackupFolder = dlg.FolderName;
                    _backupSettingsService.Save(_settings);
                    RefreshBackupUi();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Errore selezione cartella:\n" + ex.Message,
                    "Errore",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void OnAutoBackupChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is nullable and only an explicit true counts, so an indeterminate
                // checkbox is saved as false.
                _settings.AutoBackup = ChkAutoBackup.IsChecked == true;
                _backupSettingsService.Save(_settings);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Errore salvataggio impostazioni:\n" + ex.Message,
                    "Errore",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void OnRunBackup(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in this order: the database exists, a folder is chosen, and that
                // folder exists. Each failure shows its own message and returns before anything is
                // written.
                if (!_backupService.DatabaseExists())
                {
                    MessageBox.Show(
                        "Database non trovato.",
                        "Errore",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrWhiteSpace(_settings.BackupFolder))
                {
                    MessageBox.Show(
                        "Seleziona prima una cartella di backup.",
                        "Backup",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                if (!_backupService.BackupFolderExists(_settings.BackupFolder))
                {
                    MessageBox.Show(
                        "La cartella di backup selezionata non esiste.",
                        "Backup",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // The backup is given the current date and time, while LastBackup below records
                // only today's date, converted by ToStorageDate.
                var backupPath = _backupService.ExecuteBackup(_settings.BackupFolder, DateTime.Now);

                _settings.LastBackup = _backupService.ToStorageDate(DateTime.Today);
                // Settings are saved only after ExecuteBackup returns. If the backup throws,
                // LastBackup keeps its previous value and the error message is shown instead.
                _backupSettingsService.Save(_settings);

                MessageBox.Show(
                    "Backup completato:\n" + backupPath,
                    "Backup",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Errore backup:\n" + ex.Message,
                    "Errore",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void OnImportBackup(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any answer other than Yes returns before ImportBackup runs, because an import
                // replaces the current database.
                var confirm = MessageBox.Show(
                    "Caricando un backup il database attuale verrà sostituito.\n\nVuoi continuare?",
                    "Carica backup",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (confirm != MessageBoxResult.Yes)
                {
                    return;
                }

                // The window closes only if the import succeeds. If it throws, the window stays
                // open and shows the error. The message after a successful import asks the user to
                // restart to see the loaded data.
                _backupService.ImportBackup();

                MessageBox.Show(
                    "Backup caricato.\nChiudi e riapri il gestionale per vedere i dati aggiornati.",
                    "Carica backup",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Errore caricamento backup:\n" + ex.Message,
                    "Errore",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void LnkAcquistaLicenza_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // UseShellExecute lets the shell open the address instead of treating it as an
                // executable path. A failure to launch is shown, not thrown.
                Process.Start(new ProcessStartInfo
                {
                    FileName = PurchaseUrl,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Errore apertura link:\n" + ex.Message,
                    "Errore",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
