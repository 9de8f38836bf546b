/*
 * Carries one maintenance record with the same fields as a RegistriManutenzione row, plus
 * NoteIntervento, a view of the intervention text without any appended controls section.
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
    public class RegistroManutenzione
    {
        public int Id { get; set; }
        public int MezzoId { get; set; }

        public string NomeMezzo { get; set; } = "";
        public string ModelloMezzo { get; set; } = "";
        public string TargaMezzo { get; set; } = "";

        public string Operatore { get; set; } = "";
        public string DataRegistrazione { get; set; } = "";

        public string TipoInterventoNote { get; set; } = "";

        /// <summary>
        /// Each of the four checks has an outcome and a note stored as free text, and nothing here
        /// limits the outcome values.
        /// </summary>
        public string ControlloVisivoEsito { get; set; } = "";
        public string ControlloVisivoNote { get; set; } = "";

        public string ControlloFunzionalitaEsito { get; set; } = "";
        public string ControlloFunzionalitaNote { get; set; } = "";

        public string SistemiSicurezzaEsito { get; set; } = "";
        public string SistemiSicurezzaNote { get; set; } = "";

        public string LubrificazioneEsito { get; set; } = "";
        public string LubrificazioneNote { get; set; } = "";

        public string FotoPath { get; set; } = "";
        public string AllegatoScansionePath { get; set; } = "";

        public string CreatoIl { get; set; } = "";


        // ================= COMODITÀ =================
        // Testo intervento "pulito": esclude l'eventuale sezione dei controlli accodata al testo
        public string NoteIntervento
        {
            get
            {
                var tipo = TipoInterventoNote ?? "";

                var marker = "--- CONTROLLI ---";
                // Example: "Cambio olio\n--- CONTROLLI ---\nvisivo OK" is cut before the marker
                // and trimmed to "Cambio olio"; text without the marker is only trimmed. Only the
                // first occurrence counts.
                var idx = tipo.IndexOf(marker);

                if (idx >= 0)
                    tipo = tipo.Substring(0, idx);

                return tipo.Trim();
            }
            set
            {
                // The setter replaces the whole of TipoInterventoNote, so a controls section
                // present before is lost unless the new value contains it; null becomes an empty
                // string.
                TipoInterventoNote = value ?? "";
            }
        }
    }
}
