/*
 * Drives the main screen of the maintenance register. On construction it checks a seven-day trial
 * stamp, restores the operator name and loads all equipment into a cache. From that cache it
 * derives the filtered grid, the due-soon notifications and the tutorial overlays, then offers a
 * weekly backup. Each action that changes data (adding, deleting, completing maintenance) reloads
 * the cache through CaricaMezzi and then recomputes notifications and tutorial state, because both
 * read the cache. The operator name is written to a text file before the add, maintenance,
 * registers and checks windows open, and again when the window closes.
 */
using Microsoft.Data.Sqlite;
using RegistroManutenzioniPC.Data;
using RegistroManutenzioniPC.Models;
using RegistroManutenzioniPC.Services;
using RegistroManutenzioniPC.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RegistroManutenzioniPC
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Opened through shell execution, which launches the default browser, both from the
        /// expired-trial prompt and from the home purchase button.
        /// </summary>
        private const string PurchaseUrl = "https://buy.stripe.com/YOUR_PAYMENT_LINK_ID";

        /// <summary>
        /// All four files sit next to the executable, so each install keeps its own operator, trial
        /// stamp, backup settings and database.
        /// </summary>
        private readonly string _operatorePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "operatore.txt");
        private readonly string _trialPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "trial.txt");
        private readonly string _settingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backup_settings.json");
        private readonly string _databasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "manutenzioni.db");

        /// <summary>
        /// Every equipment record from the last CaricaMezzi call; the grid filter, notifications
        /// and tutorial checks read this instead of querying the repository again.
        /// </summary>
        private List<Mezzo> _mezzi = new();
        /// <summary>
        /// Most methods reload this from TutorialService before use; ApriSchedaManutenzione reads
        /// it as last loaded.
        /// </summary>
        private TutorialState _tutorialState = new TutorialState();

        public MainWindow()
        {
            InitializeComponent();

            // CaricaMezzi must run before AggiornaNotifiche and InizializzaTutorial, since both
            // read _mezzi; with an empty cache the first-run tutorial would be switched on even
            // when equipment already exists.
            CheckTrial();
            CaricaOperatore();
            TxtDataCorrente.Text = DateTime.Now.ToString("dd/MM/yyyy");
            BtnApriNotifica.Click += BtnApriNotifica_Click;
            CaricaMezzi();
            AggiornaNotifiche();
            InizializzaTutorial();
            CheckAutoBackupOnStartup();
        }

        private void CheckTrial()
        {
            // First run: stamps today's date as the trial start and skips the expiry check.
            if (!File.Exists(_trialPath))
            {
                File.WriteAllText(_trialPath, DateTime.Now.ToString("yyyy-MM-dd"));
                return;
            }

            // The stamp parses as midnight, and the expiry is midnight plus 7 days. A stamp
            // written on day 0 therefore triggers the prompt from the first moment of day 7
            // onward.
            var startDate = DateTime.Parse(File.ReadAllText(_trialPath));
            var expiry = startDate.AddDays(7);

            if (DateTime.Now > expiry)
            {
                var result = MessageBox.Show(
                    "La prova gratuita è terminata.\n\nVuoi attivare la versione completa?",
                    "Trial scaduto",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);

                if (result == MessageBoxResult.Yes)
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = PurchaseUrl,
                        UseShellExecute = true
                    });
                }

                // Shutdown is requested whether or not the purchase page was opened.
                Application.Current.Shutdown();
                return;
            }
        }

        /// <summary>
        /// Offers a backup only if auto-backup is on, a folder is set and exists, the database file
        /// exists, and IsBackupDue reports it due at a 7-day interval. Any exception while loading
        /// settings or copying is shown as a warning and does not stop startup.
        /// </summary>
        private void CheckAutoBackupOnStartup()
        {
            try
            {
                var settingsService = new BackupSettingsService(_settingsPath);
                var backupService = new BackupService(_databasePath);
                var settings = settingsService.Load();

                if (!settings.AutoBackup)
                    return;

                if (string.IsNullOrWhiteSpace(settings.BackupFolder))
                    return;

                if (!backupService.BackupFolderExists(settings.BackupFolder))
                    return;

                if (!backupService.DatabaseExists())
                    return;

                var lastBackup = backupService.ParseLastBackup(settings.LastBackup);

                if (!backupService.IsBackupDue(lastBackup, 7))
                    return;

                var result = MessageBox.Show(
                    "Sono passati almeno 7 giorni dall'ultimo backup.\n\nVuoi eseguire il backup adesso?",
                    "Backup automatico",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result != MessageBoxResult.Yes)
                    return;

                // Settings are saved only after the copy returns, so a failed copy leaves
                // LastBackup unchanged and the prompt reappears next startup.
                string path = backupService.ExecuteBackup(settings.BackupFolder, DateTime.Now);
                // Stores today's date rather than the moment of the copy, so the next interval is
                // counted from the date alone.
                settings.LastBackup = backupService.ToStorageDate(DateTime.Today);
                settingsService.Save(settings);

                MessageBox.Show(
                    "Backup completato:\n" + path,
                    "Backup",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Errore controllo backup automatico:\n" + ex.Message,
                    "Errore",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        private void CaricaOperatore()
        {
            if (File.Exists(_operatorePath))
            {
                TxtOperatore.Text = File.ReadAllText(_operatorePath).Trim();
            }
        }

        private void SalvaOperatore()
        {
            // Overwrites the file each time with the trimmed text; an empty box leaves an empty
            // file, which CaricaOperatore restores as an empty name.
            File.WriteAllText(_operatorePath, (TxtOperatore.Text ?? "").Trim());
        }

        private void CaricaMezzi()
        {
            // Reloads from the repository and then reapplies the current search text, so a refresh
            // keeps the user's filter.
            _mezzi = MezziRepository.Tutti();
            ApplicaFiltroRicerca();
        }

        private void ApplicaFiltroRicerca()
        {
            // The null-conditional treats a search box that is still null as an empty query.
            string ricerca = (TxtRicercaAttrezzatura?.Text ?? "").Trim();

            IEnumerable<Mezzo> filtrati = _mezzi;

            if (!string.IsNullOrWhiteSpace(ricerca))
            {
                // Case-insensitive substring match: a record is kept if any of name, model, plate
                // or notes contains the text, with null fields treated as empty. Searching "ab"
                // keeps a record whose Targa is "AB123".
                string testo = ricerca.ToLowerInvariant();

                filtrati = _mezzi.Where(m =>
                    (m.Nome ?? "").ToLowerInvariant().Contains(testo) ||
                    (m.Modello ?? "").ToLowerInvariant().Contains(testo) ||
                    (m.Targa ?? "").ToLowerInvariant().Contains(testo) ||
                    (m.Note ?? "").ToLowerInvariant().Contains(testo)
                );
            }

            // Resetting to null before assigning a fresh list makes the grid rebuild its rows; the
            // previous selection is cleared, which changes what AggiornaTutorialUI shows.
            GridMezzi.ItemsSource = null;
            GridMezzi.ItemsSource = filtrati.ToList();
        }

        private void TxtRicercaAttrezzatura_TextChanged(object sender, TextChangedEventArgs e)
        {
            ApplicaFiltroRicerca();
        }

        private void BtnPulisciRicerca_Click(object sender, RoutedEventArgs e)
        {
            TxtRicercaAttrezzatura.Text = "";
            ApplicaFiltroRicerca();
        }

        /// <summary>
        /// Lists each record whose next due date parses and is at most 7 days from today, overdue
        /// ones included. Due in 7 days gives 7.0 and is listed; due in 8 days is not; due
        /// yesterday gives -1 and is listed. Records with an empty or unparseable date are never
        /// listed.
        /// </summary>
        private void AggiornaNotifiche()
        {
            DateTime oggi = DateTime.Today;
            List<Mezzo> scadute = new List<Mezzo>();

            foreach (var mezzo in _mezzi)
            {
                if (!string.IsNullOrWhiteSpace(mezzo.ProssimaScadenza) &&
                    DateTime.TryParse(mezzo.ProssimaScadenza, out DateTime scadenza))
                {
                    TimeSpan diff = scadenza - oggi;
                    if (diff.TotalDays <= 7)
                    {
                        scadute.Add(mezzo);
                    }
                }
            }

            ListNotifiche.ItemsSource = null;
            ListNotifiche.ItemsSource = scadute;
            LblTotNotifiche.Text = scadute.Count.ToString();
        }

        /// <summary>
        /// Only on the first launch that finds Asked false: the tutorial is enabled at step 1 when
        /// there is no equipment yet. Saving Asked prevents this decision from being made again.
        /// </summary>
        private void InizializzaTutorial()
        {
            _tutorialState = TutorialService.Load();

            if (!_tutorialState.Asked)
            {
                _tutorialState.Asked = true;
                _tutorialState.Enabled = _mezzi.Count == 0;
                _tutorialState.Step = _tutorialState.Enabled ? 1 : 0;
                TutorialService.Save(_tutorialState);
            }

            AggiornaTutorialUI();
        }

        /// <summary>
        /// Step 1 overlays show only while the list is empty. Step 2 overlays highlight the grid
        /// until a row is selected, then switch to the maintenance controls. Reloading the state
        /// each time keeps the overlays matched to what other methods saved.
        /// </summary>
        private void AggiornaTutorialUI()
        {
            _tutorialState = TutorialService.Load();
            bool mostraStep1 = _tutorialState.Enabled && _tutorialState.Step == 1 && _mezzi.Count == 0;
            bool mostraStep2 = _tutorialState.Enabled && _tutorialState.Step == 2 && _mezzi.Count > 0;
            bool rigaSelezionata = GridMezzi.SelectedItem is Mezzo;

            TutorialAddHighlight.Visibility = mostraStep1 ? Visibility.Visible : Visibility.Collapsed;
            TutorialAddHint.Visibility = mostraStep1 ? Visibility.Visible : Visibility.Collapsed;

            TutorialGridHighlight.Visibility = mostraStep2 && !rigaSelezionata ? Visibility.Visible : Visibility.Collapsed;
            TutorialGridHint.Visibility = mostraStep2 && !rigaSelezionata ? Visibility.Visible : Visibility.Collapsed;

            TutorialMaintenanceHighlight.Visibility = mostraStep2 && rigaSelezionata ? Visibility.Visible : Visibility.Collapsed;
            TutorialMaintenanceHint.Visibility = mostraStep2 && rigaSelezionata ? Visibility.Visible : Visibility.Collapsed;
        }

        private void AvanzaTutorialDopoPrimaAttrezzatura()
        {
            _tutorialState = TutorialService.Load();
            // Advances only from step 1, so adding more equipment later leaves the tutorial
            // untouched.
            if (!_tutorialState.Enabled || _tutorialState.Step != 1) return;

            _tutorialState.Step = 2;
            TutorialService.Save(_tutorialState);
            AggiornaTutorialUI();
        }

        private void CompletaTutorial()
        {
            _tutorialState = TutorialService.Load();
            if (!_tutorialState.Enabled) return;

            _tutorialState.Enabled = false;
            _tutorialState.Step = 0;
            TutorialService.Save(_tutorialState);
            AggiornaTutorialUI();
            MessageBox.Show("Perfetto, ora puoi usare Velrodor liberamente.", "Velrodor", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ApriSchedaManutenzione(Mezzo mezzo)
        {
            SalvaOperatore();

            // Captured before the dialog opens, so finishing this maintenance completes the
            // tutorial only if step 2 was active when the sheet was opened.
            bool attivaProgressoTutorial = _tutorialState.Enabled && _tutorialState.Step == 2;
            var finestra = new SchedaManutenzioneWindow(mezzo, TxtOperatore.Text.Trim(), TxtDataCorrente.Text.Trim())
            {
                Owner = this
            };

            bool? result = finestra.ShowDialog();

            if (result == true)
            {
                // Passes today's date as yyyy-MM-dd and the hours from the sheet to the
                // repository. The list and notifications are then reloaded so the updated due date
                // appears.
                MezziRepository.AggiornaScadenzaDopoManutenzione(
                    mezzo.Id,
                    DateTime.Today.ToString("yyyy-MM-dd"),
                    finestra.OreAggiornate);

                CaricaMezzi();
                AggiornaNotifiche();

                if (attivaProgressoTutorial)
                {
                    CompletaTutorial();
                }
                else
                {
                    AggiornaTutorialUI();
                }
            }
        }

        private void BtnAggiungiAttrezzatura_Click(object sender, RoutedEventArgs e)
        {
            SalvaOperatore();

            var finestra = new AggiungiAttrezzaturaWindow
            {
                Owner = this
            };

            bool? result = finestra.ShowDialog();
            if (result == true)
            {
                CaricaMezzi();
                AggiornaNotifiche();
                AvanzaTutorialDopoPrimaAttrezzatura();
            }
        }

        private void BtnVaiRegistri_Click(object sender, RoutedEventArgs e)
        {
            SalvaOperatore();

            var finestra = new RegistriWindow
            {
                Owner = this
            };

            finestra.ShowDialog();
        }

        private void BtnGestioneControlli_Click(object sender, RoutedEventArgs e)
        {
            SalvaOperatore();

            var finestra = new GestioneControlliWindow
            {
                Owner = this
            };

            finestra.ShowDialog();
        }

        /// <summary>
        /// After a confirmed delete the overlays are refreshed, because an emptied list brings the
        /// step 1 hint back.
        /// </summary>
        private void BtnEliminaMezzo_Click(object sender, RoutedEventArgs e)
        {
            if (GridMezzi.SelectedItem is not Mezzo mezzo)
            {
                MessageBox.Show("Seleziona prima un'attrezzatura.");
                return;
            }

            var result = MessageBox.Show(
                "Eliminare l'attrezzatura " + mezzo.Nome + "?",
                "Conferma",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result != MessageBoxResult.Yes)
                return;

            MezziRepository.Elimina(mezzo.Id);
            CaricaMezzi();
            AggiornaNotifiche();
            AggiornaTutorialUI();
        }

        private void BtnEffettuaManutenzione_Click(object sender, RoutedEventArgs e)
        {
            if (GridMezzi.SelectedItem is not Mezzo mezzo)
            {
                MessageBox.Show("Seleziona prima un'attrezzatura.");
                return;
            }

            ApriSchedaManutenzione(mezzo);
        }

        private void BtnApriNotifica_Click(object sender, RoutedEventArgs e)
        {
            if (ListNotifiche.SelectedItem is not Mezzo mezzo)
            {
                MessageBox.Show("Seleziona prima una notifica.");
                return;
            }

            // Selecting the grid row first lets the tutorial overlay switch to its selected-row
            // state before the sheet opens. Both lists hold the same objects from _mezzi, so the
            // selection matches by reference.
            GridMezzi.SelectedItem = mezzo;
            GridMezzi.ScrollIntoView(mezzo);
            AggiornaTutorialUI();

            ApriSchedaManutenzione(mezzo);
        }

        /// <summary>
        /// Same path as the open button, but a double-click with nothing selected is silently
        /// ignored.
        /// </summary>
        private void ListNotifiche_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ListNotifiche.SelectedItem is not Mezzo mezzo)
                return;

            GridMezzi.SelectedItem = mezzo;
            GridMezzi.ScrollIntoView(mezzo);
            AggiornaTutorialUI();

            ApriSchedaManutenzione(mezzo);
        }

        private void GridMezzi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AggiornaTutorialUI();
        }

        private void BtnLicenzaBackup_Click(object sender, RoutedEventArgs e)
        {
            // Status stays "Non attiva" unless a stored license has a parseable expiry. A trial
            // shows whole days left rounded up and clamped at 0, so 2.1 days left shows 3. A
            // non-trial license shows "Attiva" whatever its expiry.
            string machineFingerprint = MachineFingerprintService.GetMachineFingerprint();
            string statoLicenza = "Non attiva";

            var licenza = LicenseStorageService.Load();
            if (licenza != null && DateTime.TryParse(licenza.ExpiresAtUtc, null,
                System.Globalization.DateTimeStyles.RoundtripKind, out var expiry))
            {
                // RoundtripKind keeps the stored UTC marker, so subtracting UtcNow compares like
                // with like.
                int giorni = (int)Math.Ceiling((expiry - DateTime.UtcNow).TotalDays);
                if (giorni < 0) giorni = 0;
                statoLicenza = licenza.IsTrial ? $"Trial - {giorni} giorni rimanenti" : "Attiva";
            }

            var finestra = new LicenseBackupWindow("", statoLicenza, machineFingerprint, _databasePath, _settingsPath)
            {
                Owner = this
            };
            finestra.ShowDialog();
        }

        private void BtnAcquistaLicenzaHome_Click(object sender, RoutedEventArgs e)
        {
            // A failure to launch the browser is shown as an error instead of propagating.
            try
            {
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

        /// <summary>
        /// Saves the operator name once more so edits made after the last dialog are kept.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            SalvaOperatore();
            base.OnClosed(e);
        }
    }
}
