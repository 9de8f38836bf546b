/*
 * Holds one vehicle row as read from and written to Mezzi, and derives a short text for the days
 * left before ProssimaScadenza.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Printing;
using Microsoft.Win32;


using RegistroManutenzioniPC.Models;
using RegistroManutenzioniPC.Data;

namespace RegistroManutenzioniPC.Models
{
    public class Mezzo
    {
        public int Id { get; set; }
        public string Nome { get; set; } = "";
        public string Modello { get; set; } = "";
        public string Targa { get; set; } = "";
        public int OreAttuali { get; set; }
        public string Note { get; set; } = "";

        public int FrequenzaGiorni { get; set; } = 0;

        public string DataUltimaManutenzione { get; set; } = "";
        public string ProssimaScadenza { get; set; } = "";

        /// <summary>
        /// Counts whole days from today to the deadline, ignoring time of day; an empty or
        /// unparsable deadline gives "-". Example: a deadline three days ago gives -3 and "Scaduta
        /// da 3 gg", today gives "Scade oggi", and five days ahead gives "5 gg".
        /// </summary>
        public string GiorniRimanenti
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ProssimaScadenza))
                    return "-";

                if (!DateTime.TryParse(ProssimaScadenza, out DateTime scad))
                    return "-";

                int giorni = (scad.Date - DateTime.Today).Days;

                if (giorni < 0)
                    return $"Scaduta da {Math.Abs(giorni)} gg";

                if (giorni == 0)
                    return "Scade oggi";

                return $"{giorni} gg";
            }
        }
    }
}
