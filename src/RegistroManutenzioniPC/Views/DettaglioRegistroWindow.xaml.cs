/*
 * Shows one maintenance record in a window that switches between a read view made of labels and an
 * edit view made of text boxes, combo boxes and file-picker panels. The constructor fills both
 * views from the record through CaricaDati, which always ends in read mode. BtnModifica switches
 * to edit mode. BtnSalva copies the editors back into the record, saves it through
 * RegistriRepository.Aggiorna, then reloads both views, which returns the window to read mode. The
 * _isEditMode flag is shared with the mouse handlers that open the attached photo or scan, and
 * they do nothing while editing.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using RegistroManutenzioniPC.Data;
using RegistroManutenzioniPC.Models;
using RegistroManutenzioniPC.Services;

namespace RegistroManutenzioniPC.Views
{
    public partial class DettaglioRegistroWindow : Window
    {
        /// <summary>
        /// The record being shown. Salva writes the edited values into this object before saving
        /// it, and printing reads it directly.
        /// </summary>
        private readonly RegistroManutenzione _registro;
        /// <summary>
        /// Set by ImpostaEditMode. ApriFoto and ApriScansione read it to ignore clicks while the
        /// editors are visible.
        /// </summary>
        private bool _isEditMode;

        public DettaglioRegistroWindow(RegistroManutenzione registro)
        {
            InitializeComponent();
            _registro = registro;
            // CaricaDati must run after InitializeComponent, because it writes to the named
            // controls that InitializeComponent creates.
            CaricaDati();

            BtnChiudi.Click += (_, _) => Close();
            BtnModifica.Click += BtnModifica_Click;
            BtnSalva.Click += BtnSalva_Click;
            // Printing uses _registro, not the editors. ImpostaEditMode disables this button while
            // editing, so unsaved text in the editors never reaches a print.
            BtnStampa.Click += (_, _) => RegistroPrintService.StampaRegistro(_registro);
        }

        private void CaricaDati()
        {
            // The header, date and operator appear only as labels and have no editors, so Salva
            // never changes them.
            LblTitolo.Text = $"{_registro.NomeMezzo} - {_registro.ModelloMezzo}";
            LblSottotitolo.Text = $"Targa / Matricola: {_registro.TargaMezzo}";
            LblData.Text = _registro.DataRegistrazione;
            LblOperatore.Text = _registro.Operatore;

            // Each field fills two controls: a label for read mode, where a blank value becomes
            // "-", and an editor for edit mode that holds the raw value, where null becomes an
            // empty string.
            LblTipoIntervento.Text = ValoreOrDash(_registro.TipoInterventoNote);
            TxtTipoIntervento.Text = _registro.TipoInterventoNote ?? "";

            LblControlloVisivoEsito.Text = "Esito: " + ValoreOrDash(_registro.ControlloVisivoEsito);
            LblControlloVisivoNote.Text = "Note: " + ValoreOrDash(_registro.ControlloVisivoNote);
            // The stored outcome is matched against the combo items, ignoring case and surrounding
            // spaces. A blank or unknown value leaves the combo with no selection.
            SelezionaCombo(CmbControlloVisivoEsito, _registro.ControlloVisivoEsito);
            TxtControlloVisivoNote.Text = _registro.ControlloVisivoNote ?? "";

            LblControlloFunzionalitaEsito.Text = "Esito: " + ValoreOrDash(_registro.ControlloFunzionalitaEsito);
            LblControlloFunzionalitaNote.Text = "Note: " + ValoreOrDash(_registro.ControlloFunzionalitaNote);
            SelezionaCombo(CmbControlloFunzionalitaEsito, _registro.ControlloFunzionalitaEsito);
            TxtControlloFunzionalitaNote.Text = _registro.ControlloFunzionalitaNote ?? "";

            LblSistemiSicurezzaEsito.Text = "Esito: " + ValoreOrDash(_registro.SistemiSicurezzaEsito);
            LblSistemiSicurezzaNote.Text = "Note: " + ValoreOrDash(_registro.SistemiSicurezzaNote);
            SelezionaCombo(CmbSistemiSicurezzaEsito, _registro.SistemiSicurezzaEsito);
            TxtSistemiSicurezzaNote.Text = _registro.SistemiSicurezzaNote ?? "";

            LblLubrificazioneEsito.Text = "Esito: " + ValoreOrDash(_registro.LubrificazioneEsito);
            LblLubrificazioneNote.Text = "Note: " + ValoreOrDash(_registro.LubrificazioneNote);
            SelezionaCombo(CmbLubrificazioneEsito, _registro.LubrificazioneEsito);
            TxtLubrificazioneNote.Text = _registro.LubrificazioneNote ?? "";

            // When the path is blank, the label shows placeholder text instead of an empty line.
            LblFotoPath.Text = string.IsNullOrWhiteSpace(_registro.FotoPath) ? "Nessuna foto allegata" : _registro.FotoPath;
            TxtFotoPath.Text = _registro.FotoPath ?? "";

            LblScansionePath.Text = string.IsNullOrWhiteSpace(_registro.AllegatoScansionePath) ? "Nessuna scansione allegata" : _registro.AllegatoScansionePath;
            TxtScansionePath.Text = _registro.AllegatoScansionePath ?? "";

            // This ends in read mode, so the reload that follows a save also leaves edit mode.
            ImpostaEditMode(false);
        }

        private void BtnModifica_Click(object sender, RoutedEventArgs e)
        {
            ImpostaEditMode(true);
        }

        /// <summary>
        /// No validation happens here. Empty text boxes are stored as empty strings, and a combo
        /// with no selection is stored as an empty string through GetComboValue.
        /// </summary>
        private void BtnSalva_Click(object sender, RoutedEventArgs e)
        {
            _registro.TipoInterventoNote = (TxtTipoIntervento.Text ?? "").Trim();
            _registro.ControlloVisivoEsito = GetComboValue(CmbControlloVisivoEsito);
            _registro.ControlloVisivoNote = (TxtControlloVisivoNote.Text ?? "").Trim();
            _registro.ControlloFunzionalitaEsito = GetComboValue(CmbControlloFunzionalitaEsito);
            _registro.ControlloFunzionalitaNote = (TxtControlloFunzionalitaNote.Text ?? "").Trim();
            _registro.SistemiSicurezzaEsito = GetComboValue(CmbSistemiSicurezzaEsito);
            _registro.SistemiSicurezzaNote = (TxtSistemiSicurezzaNote.Text ?? "").Trim();
            _registro.LubrificazioneEsito = GetComboValue(CmbLubrificazioneEsito);
            _registro.LubrificazioneNote = (TxtLubrificazioneNote.Text ?? "").Trim();
            _registro.FotoPath = (TxtFotoPath.Text ?? "").Trim();
            _registro.AllegatoScansionePath = (TxtScansionePath.Text ?? "").Trim();

            // CaricaDati then reads from _registro, not from the repository, so the labels show
            // the trimmed values just written.
            RegistriRepository.Aggiorna(_registro);
            CaricaDati();
            MessageBox.Show("Registro aggiornato con successo.", "Salvataggio", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Each label is shown exactly when its editor is hidden, and the reverse. Collapsed also
        /// frees the layout space. Modifica and Salva swap the same way, so only one of them is
        /// ever visible.
        /// </summary>
        private void ImpostaEditMode(bool enabled)
        {
            _isEditMode = enabled;

            LblTipoIntervento.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            TxtTipoIntervento.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;

            LblControlloVisivoEsito.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            LblControlloVisivoNote.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            CmbControlloVisivoEsito.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            TxtControlloVisivoNote.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;

            LblControlloFunzionalitaEsito.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            LblControlloFunzionalitaNote.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            CmbControlloFunzionalitaEsito.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            TxtControlloFunzionalitaNote.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;

            LblSistemiSicurezzaEsito.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            LblSistemiSicurezzaNote.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            CmbSistemiSicurezzaEsito.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            TxtSistemiSicurezzaNote.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;

            LblLubrificazioneEsito.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            LblLubrificazioneNote.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            CmbLubrificazioneEsito.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            TxtLubrificazioneNote.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;

            LblFotoPath.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            LblScansionePath.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            PnlFotoEdit.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            PnlScansioneEdit.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;

            BtnModifica.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            BtnSalva.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            BtnStampa.IsEnabled = !enabled;
        }

        /// <summary>
        /// Whitespace-only text also counts as blank, so "  " is shown as "-".
        /// </summary>
        private static string ValoreOrDash(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? "-" : value;
        }

        /// <summary>
        /// Only ComboBoxItem entries are read, and their Content is trimmed, so an item "OK " gives
        /// "OK". Any other kind of selected item, or no selection, gives "".
        /// </summary>
        private static string GetComboValue(System.Windows.Controls.ComboBox combo)
        {
            if (combo.SelectedItem is System.Windows.Controls.ComboBoxItem item)
                return item.Content?.ToString()?.Trim() ?? "";

            return "";
        }

        /// <summary>
        /// Both sides are trimmed and upper-cased with the invariant culture, so a stored " ok"
        /// selects an item "OK". The first match wins.
        /// </summary>
        private static void SelezionaCombo(System.Windows.Controls.ComboBox combo, string value)
        {
            var target = (value ?? "").Trim().ToUpperInvariant();

            foreach (var obj in combo.Items)
            {
                if (obj is not System.Windows.Controls.ComboBoxItem item)
                    continue;

                var content = item.Content?.ToString()?.Trim().ToUpperInvariant() ?? "";
                if (content == target)
                {
                    combo.SelectedItem = item;
                    return;
                }
            }

            // Clearing the selection when nothing matches keeps an older selection from surviving
            // a reload. A later save would then store "".
            combo.SelectedIndex = -1;
        }

        private void BtnSfogliaFoto_Click(object sender, RoutedEventArgs e)
        {
            // This only fills the text box. The record itself changes only when Salva runs.
            // CheckFileExists makes the dialog refuse names of files that do not exist.
            var dialog = new OpenFileDialog
            {
                Title = "Seleziona foto",
                Filter = "Immagini (*.jpg;*.jpeg;*.png;*.bmp)|*.jpg;*.jpeg;*.png;*.bmp|Tutti i file (*.*)|*.*",
                CheckFileExists = true
            };

            if (dialog.ShowDialog() == true)
            {
                TxtFotoPath.Text = dialog.FileName;
            }
        }

        private void BtnSfogliaScansione_Click(object sender, RoutedEventArgs e)
        {
            // Works like the photo picker, but its filter also allows PDF files.
            var dialog = new OpenFileDialog
            {
                Title = "Seleziona scansione",
                Filter = "PDF o immagini (*.pdf;*.jpg;*.jpeg;*.png)|*.pdf;*.jpg;*.jpeg;*.png|Tutti i file (*.*)|*.*",
                CheckFileExists = true
            };

            if (dialog.ShowDialog() == true)
            {
                TxtScansionePath.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Opens the saved photo path, not the text box contents, with the default application the
        /// shell associates with that file type. Clicks in edit mode and blank paths are ignored
        /// silently.
        /// </summary>
        private void ApriFoto(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_isEditMode)
                return;

            if (string.IsNullOrWhiteSpace(_registro.FotoPath))
                return;

            // Checking first lets a missing file show a short message instead of a failed launch.
            if (!System.IO.File.Exists(_registro.FotoPath))
            {
                MessageBox.Show("File foto non trovato.");
                return;
            }

            // UseShellExecute = true is needed to open a document through its file association.
            // Without it, the path would be started as if it were an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = _registro.FotoPath,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Same steps as ApriFoto, applied to the scan path.
        /// </summary>
        private void ApriScansione(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_isEditMode)
                return;

            if (string.IsNullOrWhiteSpace(_registro.AllegatoScansionePath))
                return;

            if (!System.IO.File.Exists(_registro.AllegatoScansionePath))
            {
                MessageBox.Show("File scansione non trovato.");
                return;
            }

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = _registro.AllegatoScansionePath,
                UseShellExecute = true
            });
        }
    }
}
