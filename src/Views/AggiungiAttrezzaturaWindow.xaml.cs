/*
 * Collects a new equipment record from the form, validates it and inserts it through the
 * repository. DialogResult is true only after a successful insert, which tells the caller to
 * reload.
 */
using RegistroManutenzioniPC.Data;
using RegistroManutenzioniPC.Models;
using System;
using System.Windows;

namespace RegistroManutenzioniPC.Views
{
    public partial class AggiungiAttrezzaturaWindow : Window
    {
        public AggiungiAttrezzaturaWindow()
        {
            InitializeComponent();
            BtnAnnulla.Click += BtnAnnulla_Click;
            BtnSalva.Click += BtnSalva_Click;
        }

        private void BtnAnnulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnSalva_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtNome.Text))
            {
                MessageBox.Show("Inserisci il nome dell'attrezzatura.");
                return;
            }

            // Blank hours or frequency fields count as 0; only non-blank text that is not an
            // integer is rejected, and negative values are accepted.
            int ore = 0;
            if (!string.IsNullOrWhiteSpace(TxtOre.Text) && !int.TryParse(TxtOre.Text, out ore))
            {
                MessageBox.Show("Le ore devono essere un numero valido.");
                return;
            }

            int frequenzaGiorni = 0;
            if (!string.IsNullOrWhiteSpace(TxtFrequenzaGiorni.Text) && !int.TryParse(TxtFrequenzaGiorni.Text, out frequenzaGiorni))
            {
                MessageBox.Show("La frequenza deve essere un numero valido.");
                return;
            }

            var mezzo = new Mezzo
            {
                Nome = TxtNome.Text.Trim(),
                Modello = TxtModello.Text.Trim(),
                Targa = TxtTarga.Text.Trim(),
                OreAttuali = ore,
                Note = TxtNote.Text.Trim(),
                FrequenzaGiorni = frequenzaGiorni
            };

            // The record counts as serviced today, so its next due date is today plus the
            // frequency. A frequency of 30 puts it 30 days ahead, while 0 makes it due today, so
            // it appears in notifications at once.
            mezzo.DataUltimaManutenzione = DateTime.Now.ToString("yyyy-MM-dd");
            mezzo.ProssimaScadenza = DateTime.Now.AddDays(frequenzaGiorni).ToString("yyyy-MM-dd");

            MezziRepository.Aggiungi(mezzo);

            DialogResult = true;
            Close();
        }
    }
}
