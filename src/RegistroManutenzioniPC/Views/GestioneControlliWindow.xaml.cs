/*
 * Lists the maintenance checks from ControlliRepository and lets the user add, delete, reorder and
 * enable or disable them. Each action first changes the repository, then CaricaControlli refills
 * the bound collection from a fresh read sorted by Ordine and then by Nome, so the list always
 * shows the stored state. The row buttons and check boxes find their check through their
 * DataContext.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using RegistroManutenzioniPC.Data;
using RegistroManutenzioniPC.Models;

namespace RegistroManutenzioniPC.Views
{
    public partial class GestioneControlliWindow : Window
    {
        /// <summary>
        /// This collection is bound once as ItemsSource and then cleared and refilled in place, so
        /// the binding never has to be replaced.
        /// </summary>
        private readonly ObservableCollection<ControlloManutenzione> _controlli = new();

        public GestioneControlliWindow()
        {
            InitializeComponent();

            // Caps the window at the work area, which is the screen minus the taskbar, so it
            // cannot grow past the visible desktop.
            var area = SystemParameters.WorkArea;
            MaxWidth = area.Width;
            MaxHeight = area.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            ItemsControlli.ItemsSource = _controlli;
            CaricaControlli();
        }

        private void CaricaControlli()
        {
            _controlli.Clear();

            // When two checks share the same Ordine, they are sorted by Nome.
            var controlli = ControlliRepository
                .GetTutti()
                .OrderBy(x => x.Ordine)
                .ThenBy(x => x.Nome)
                .ToList();

            foreach (var controllo in controlli)
            {
                _controlli.Add(controllo);
            }

            TxtTotaleControlli.Text = _controlli.Count.ToString();
        }

        private void BtnAggiungi_Click(object sender, RoutedEventArgs e)
        {
            var nome = (TxtNuovoControllo.Text ?? "").Trim();

            if (string.IsNullOrWhiteSpace(nome))
            {
                MessageBox.Show("Inserisci il nome del controllo.");
                return;
            }

            // The duplicate check compares only against the loaded list. Stored names are trimmed,
            // and both sides are lowercased with the current culture, so "  Freni" and "freni"
            // count as duplicates.
            var esiste = _controlli.Any(x =>
                (x.Nome ?? "").Trim().ToLower() == nome.ToLower());

            if (esiste)
            {
                MessageBox.Show("Esiste già un controllo con questo nome.");
                return;
            }

            // The repository receives the trimmed name, and the text box is cleared only after
            // that.
            ControlliRepository.Aggiungi(nome);

            TxtNuovoControllo.Text = "";
            CaricaControlli();
            TxtNuovoControllo.Focus();
        }

        private void BtnElimina_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not System.Windows.Controls.Button btn)
                return;

            // Each row's button carries its check as DataContext. Any other DataContext is
            // ignored.
            var controllo = btn.DataContext as ControlloManutenzione;
            if (controllo == null)
                return;

            var result = MessageBox.Show(
                $"Vuoi eliminare il controllo \"{controllo.Nome}\"?",
                "Conferma eliminazione",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result != MessageBoxResult.Yes)
                return;

            ControlliRepository.Elimina(controllo.Id);

            CaricaControlli();
        }

        private void BtnSu_Click(object sender, RoutedEventArgs e)
        {
            SpostaControllo(sender, -1);
        }

        private void BtnGiu_Click(object sender, RoutedEventArgs e)
        {
            SpostaControllo(sender, 1);
        }

        /// <summary>
        /// BtnSu passes -1 and BtnGiu passes 1. The repository applies the move, and the reload
        /// shows the new order.
        /// </summary>
        private void SpostaControllo(object sender, int direzione)
        {
            if (sender is not System.Windows.Controls.Button btn)
                return;

            var controllo = btn.DataContext as ControlloManutenzione;
            if (controllo == null)
                return;

            ControlliRepository.Sposta(controllo.Id, direzione);
            CaricaControlli();
        }

        private void ChkAttivo_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not System.Windows.Controls.CheckBox chk)
                return;

            var controllo = chk.DataContext as ControlloManutenzione;
            if (controllo == null)
                return;

            // An indeterminate check box (IsChecked null) counts as not active.
            ControlliRepository.ImpostaAttivo(controllo.Id, chk.IsChecked == true);
            CaricaControlli();
        }

        private void BtnChiudi_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
