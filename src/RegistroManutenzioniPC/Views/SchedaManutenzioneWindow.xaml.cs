/*
 * Dialog for filling in one maintenance sheet for a piece of equipment. The constructor fills the
 * header and loads the active checks into an observable collection, each item wired to
 * ControlloChanged. That handler keeps OK and NOT OK mutually exclusive and refreshes the overall
 * result text. Saving validates the hours, copies any chosen attachments into a per-equipment
 * folder, maps the four standard checks by name to their own record fields, folds the other checks
 * into the notes, stores the record and closes with DialogResult true. OreAggiornate carries the
 * entered hours back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using RegistroManutenzioniPC.Data;
using RegistroManutenzioniPC.Models;

namespace RegistroManutenzioniPC.Views
{
    public partial class SchedaManutenzioneWindow : Window
    {
        private readonly Mezzo _mezzo;
        private readonly string _operatore;
        private readonly string _data;

        /// <summary>
        /// Starts at the equipment's current hours and changes only when the hours entered on save
        /// parse as valid.
        /// </summary>
        public int OreAggiornate { get; private set; }

        private readonly ObservableCollection<ControlloCompilato> _controlli =
            new ObservableCollection<ControlloCompilato>();

        public SchedaManutenzioneWindow(Mezzo mezzo, string operatore, string data)
        {
            InitializeComponent();

            // Caps the window size to the desktop work area so the window cannot open larger than
            // the usable screen.
            var wa = SystemParameters.WorkArea;
            MaxWidth = wa.Width;
            MaxHeight = wa.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            _mezzo = mezzo;
            _operatore = operatore ?? "";
            // A blank date falls back to today formatted as dd/MM/yyyy; any other text is kept as
            // given, without validation.
            _data = string.IsNullOrWhiteSpace(data) ? DateTime.Now.ToString("dd/MM/yyyy") : data;
            OreAggiornate = _mezzo.OreAttuali;

            TxtNomeAttrezzatura.Text = BuildTitoloAttrezzatura(_mezzo);
            TxtOperatore.Text = string.IsNullOrWhiteSpace(_operatore) ? "Non impostato" : _operatore;
            TxtData.Text = _data;
            TxtOreAttuali.Text = _mezzo.OreAttuali.ToString();

            CaricaControlli();
            AggiornaEsitoGenerale();
        }

        private void CaricaControlli()
        {
            _controlli.Clear();

            var attivi = ControlliRepository.GetAttivi();
            foreach (var c in attivi)
            {
                // Each item starts with neither flag set, so the overall result reads as partial
                // until the user fills it in.
                var item = new ControlloCompilato
                {
                    Id = c.Id,
                    Nome = c.Nome ?? "",
                    Ok = false,
                    NonOk = false,
                    Note = ""
                };

                // This subscription drives mutual exclusion and the live result update whenever a
                // box is ticked.
                item.PropertyChanged += ControlloChanged;
                _controlli.Add(item);
            }

            ItemsControlli.ItemsSource = _controlli;
            TxtNessunControllo.Visibility = _controlli.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ControlloChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not ControlloCompilato item) return;

            // Only a flag turning true clears its opposite. Turning a flag off leaves the other
            // unchanged, so an item can end up with neither set.
            if (e.PropertyName == nameof(ControlloCompilato.Ok) && item.Ok)
                item.NonOk = false;

            if (e.PropertyName == nameof(ControlloCompilato.NonOk) && item.NonOk)
                item.Ok = false;

            AggiornaEsitoGenerale();
        }

        /// <summary>
        /// Any NOT OK outranks everything else. With three checks marked OK, NOT OK and blank, the
        /// text reads NOT OK present; with OK, OK and blank it reads partial.
        /// </summary>
        private void AggiornaEsitoGenerale()
        {
            if (_controlli.Count == 0)
            {
                TxtEsitoGenerale.Text = "Nessun controllo attivo";
                return;
            }

            bool alMenoUnoKo = _controlli.Any(x => x.NonOk);
            if (alMenoUnoKo)
            {
                TxtEsitoGenerale.Text = "Presenza di controlli NON OK";
                return;
            }

            bool tutti = _controlli.All(x => x.Ok);
            if (tutti)
            {
                TxtEsitoGenerale.Text = "Tutti i controlli risultano OK";
                return;
            }

            TxtEsitoGenerale.Text = "Compilazione parziale";
        }

        private void BtnOkTutto_Click(object sender, RoutedEventArgs e)
        {
            // Marks every check OK. The per-item handlers may refresh the summary along the way,
            // and it is refreshed once more at the end.
            foreach (var item in _controlli)
            {
                item.Ok = true;
                item.NonOk = false;
            }

            AggiornaEsitoGenerale();
        }

        private void BtnFoto_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Seleziona foto",
                Filter = "Immagini (*.jpg;*.jpeg;*.png;*.bmp)|*.jpg;*.jpeg;*.png;*.bmp|Tutti i file (*.*)|*.*",
                CheckFileExists = true
            };

            if (dlg.ShowDialog() == true)
            {
                TxtFotoPath.Text = dlg.FileName;
            }
        }

        private void BtnScan_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Seleziona scansione o file",
                Filter = "PDF o immagini (*.pdf;*.jpg;*.jpeg;*.png)|*.pdf;*.jpg;*.jpeg;*.png|Tutti i file (*.*)|*.*",
                CheckFileExists = true
            };

            if (dlg.ShowDialog() == true)
            {
                TxtScanPath.Text = dlg.FileName;
            }
        }

        private void BtnAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnSalva_Click(object sender, RoutedEventArgs e)
        {
            // Hours must be a non-negative integer; "12.5" or "-3" stops the save with a message.
            if (!int.TryParse(TxtOreAttuali.Text, out int ore) || ore < 0)
            {
                MessageBox.Show("Inserisci un valore valido nelle ore attuali attrezzatura.");
                return;
            }

            // This is set before the attachments are copied, so it already holds the new hours if
            // a copy then fails and the dialog stays open.
            OreAggiornate = ore;

            string fotoFinale, scanFinale;
            try
            {
                // The scan is copied only after the photo copy succeeds. An error in either one
                // stops the save and shows the message.
                fotoFinale = CopiaAllegatoSePresente(TxtFotoPath.Text, "foto");
                scanFinale = CopiaAllegatoSePresente(TxtScanPath.Text, "scansione");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Errore copia allegato:\n" + ex.Message);
                return;
            }

            // These names must match the ones passed to GetEsito and GetNote below. The match
            // trims and ignores case, so " lubrificazione " counts as standard.
            string[] standard = { "Controllo visivo", "Controllo funzionalità", "Integrità e funzionalità sistemi di sicurezza", "Lubrificazione" };
            var altri = _controlli
                .Where(x => !standard.Contains((x.Nome ?? "").Trim(), StringComparer.OrdinalIgnoreCase))
                .ToList();

            var tipoIntervento = (TxtNoteIntervento.Text ?? "").Trim();
            // Non-standard checks go after the notes, under a separator, one line each in the form
            // name: Esito, plus " - note" when a note exists.
            if (altri.Count > 0)
            {
                var righe = new List<string> { tipoIntervento, "--- CONTROLLI ---" };
                righe.AddRange(altri.Select(x =>
                    $"{x.Nome}: {x.Esito}" + (string.IsNullOrWhiteSpace(x.Note) ? "" : " - " + x.Note.Trim())));
                // Trim drops the leading line break when the notes are empty, so the text then
                // starts with the separator.
                tipoIntervento = string.Join(Environment.NewLine, righe).Trim();
            }

            // The standard checks are looked up by name. A standard check that is not among the
            // active ones stores an empty result and an empty note.
            var registro = new RegistroManutenzione
            {
                MezzoId = _mezzo.Id,
                NomeMezzo = _mezzo.Nome,
                ModelloMezzo = _mezzo.Modello,
                TargaMezzo = _mezzo.Targa,
                Operatore = _operatore,
                DataRegistrazione = _data,
                TipoInterventoNote = tipoIntervento,

                ControlloVisivoEsito = GetEsito("Controllo visivo"),
                ControlloVisivoNote = GetNote("Controllo visivo"),

                ControlloFunzionalitaEsito = GetEsito("Controllo funzionalità"),
                ControlloFunzionalitaNote = GetNote("Controllo funzionalità"),

                SistemiSicurezzaEsito = GetEsito("Integrità e funzionalità sistemi di sicurezza"),
                SistemiSicurezzaNote = GetNote("Integrità e funzionalità sistemi di sicurezza"),

                LubrificazioneEsito = GetEsito("Lubrificazione"),
                LubrificazioneNote = GetNote("Lubrificazione"),

                FotoPath = fotoFinale,
                AllegatoScansionePath = scanFinale,
                CreatoIl = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")
            };

            RegistriRepository.Salva(registro);

            MessageBox.Show("Scheda salvata correttamente.");
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Returns an empty string when no path is given or the file no longer exists. Otherwise it
        /// copies the file into allegati/mezzo_{Id} under the application base directory, named
        /// prefix_yyyyMMdd_HHmmssfff plus the original extension, and returns the new path.
        /// </summary>
        private string CopiaAllegatoSePresente(string? sorgentePath, string prefisso)
        {
            var src = (sorgentePath ?? "").Trim();

            if (string.IsNullOrWhiteSpace(src))
                return "";

            if (!File.Exists(src))
                return "";

            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string storageDir = Path.Combine(baseDir, "allegati", $"mezzo_{_mezzo.Id}");
            Directory.CreateDirectory(storageDir);

            var ext = Path.GetExtension(src);
            var nomeFile = $"{prefisso}_{DateTime.Now:yyyyMMdd_HHmmssfff}{ext}";
            var destPath = Path.Combine(storageDir, nomeFile);

            File.Copy(src, destPath, true);
            return destPath;
        }

        private string GetEsito(string nome)
        {
            // If two active checks share a name after trimming and ignoring case, the first one
            // found is used.
            var item = _controlli.FirstOrDefault(x =>
                string.Equals(x.Nome?.Trim(), nome, StringComparison.OrdinalIgnoreCase));

            if (item == null) return "";
            if (item.Ok) return "SI";
            // An item with neither flag set yields an empty result, the same as a check that is
            // missing.
            if (item.NonOk) return "NO";
            return "";
        }

        private string GetNote(string nome)
        {
            var item = _controlli.FirstOrDefault(x =>
                string.Equals(x.Nome?.Trim(), nome, StringComparison.OrdinalIgnoreCase));

            return item?.Note?.Trim() ?? "";
        }

        private static string BuildTitoloAttrezzatura(Mezzo m)
        {
            string nome = m.Nome ?? "";
            string modello = m.Modello ?? "";
            string targa = m.Targa ?? "";

            // Joins the non-blank parts with " - ". With both model and plate set the title is
            // "name - model - plate"; with only a plate it is "name - plate".
            if (!string.IsNullOrWhiteSpace(modello) && !string.IsNullOrWhiteSpace(targa))
                return $"{nome} - {modello} - {targa}";

            if (!string.IsNullOrWhiteSpace(modello))
                return $"{nome} - {modello}";

            if (!string.IsNullOrWhiteSpace(targa))
                return $"{nome} - {targa}";

            return nome;
        }
    }
}
