/*
 * Lists every maintenance register in a grid and lets the user open, delete or print the selected
 * one, or print a blank form. CaricaRegistri loads the full list from RegistriRepository into
 * _tutti and rebinds the grid. It runs at construction and after each deletion. The constructor
 * attaches the button handlers in code. Every action on a single register goes through
 * GetRegistroSelezionato, which returns null when there is no usable selection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using RegistroManutenzioniPC.Data;
using RegistroManutenzioniPC.Models;
using RegistroManutenzioniPC.Services;

namespace RegistroManutenzioniPC.Views
{
    public partial class RegistriWindow : Window
    {
        /// <summary>
        /// Snapshot bound to the grid. Each reload replaces it rather than changing it.
        /// </summary>
        private List<RegistroManutenzione> _tutti = new();

        public RegistriWindow()
        {
            InitializeComponent();

            BtnApriRegistro.Click += BtnApriRegistro_Click;
            BtnEliminaRegistro.Click += BtnEliminaRegistro_Click;
            BtnStampaRegistro.Click += BtnStampaRegistro_Click;
            BtnStampaSchedaVuota.Click += BtnStampaSchedaVuota_Click;

            CaricaRegistri();
        }

        private void CaricaRegistri()
        {
            _tutti = RegistriRepository.Tutti();

            // Clearing ItemsSource first makes the grid rebind even if the same list instance is
            // assigned again.
            GridRegistri.ItemsSource = null;
            GridRegistri.ItemsSource = _tutti;
        }

        private RegistroManutenzione? GetRegistroSelezionato()
        {
            // The as cast gives null both when nothing is selected and when the selected item is
            // not a RegistroManutenzione.
            return GridRegistri.SelectedItem as RegistroManutenzione;
        }

        private void ApriRegistroSelezionato()
        {
            var registro = GetRegistroSelezionato();

            if (registro == null)
            {
                MessageBox.Show("Seleziona prima un registro.");
                return;
            }

            // The detail dialog is owned by this window, and ShowDialog blocks until it closes.
            // The list is not reloaded afterwards.
            var w = new DettaglioRegistroWindow(registro)
            {
                Owner = this
            };

            w.ShowDialog();
        }

        private void BtnApriRegistro_Click(object sender, RoutedEventArgs e)
        {
            ApriRegistroSelezionato();
        }

        private void GridRegistri_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no selection returns silently. This skips the "select first"
            // warning that ApriRegistroSelezionato would otherwise show.
            if (GetRegistroSelezionato() == null)
            {
                return;
            }

            ApriRegistroSelezionato();
        }

        private void BtnEliminaRegistro_Click(object sender, RoutedEventArgs e)
        {
            var registro = GetRegistroSelezionato();

            if (registro == null)
            {
                MessageBox.Show("Seleziona prima un registro.");
                return;
            }

            var ok = MessageBox.Show(
                $"Eliminare il registro n. {registro.Id}?",
                "Conferma eliminazione",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (ok != MessageBoxResult.Yes)
            {
                return;
            }

            // Deletes by Id only after a Yes answer, then reloads so the removed row leaves the
            // grid.
            RegistriRepository.Elimina(registro.Id);
            CaricaRegistri();
        }

        private void BtnStampaRegistro_Click(object sender, RoutedEventArgs e)
        {
            var registro = GetRegistroSelezionato();

            if (registro == null)
            {
                MessageBox.Show("Seleziona prima un registro.");
                return;
            }

            RegistroPrintService.StampaRegistro(registro);
        }

        private void BtnStampaSchedaVuota_Click(object sender, RoutedEventArgs e)
        {
            // Needs no selection, so this button works on an empty grid as well.
            RegistroPrintService.StampaSchedaVuota();
        }
    }
}
