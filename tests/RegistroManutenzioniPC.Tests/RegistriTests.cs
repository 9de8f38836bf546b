/*
 * Tests how maintenance records are saved and read back through RegistriRepository, and which
 * fields an update may change. It also checks two computed model members: the intervention note
 * with its checks section removed, and the pass and fail flags of a filled-in check, which exclude
 * each other. Each record stores its own copy of the vehicle's name, model and plate.
 */
using RegistroManutenzioniPC.Data;
using RegistroManutenzioniPC.Models;
using Xunit;

namespace RegistroManutenzioniPC.Tests
{
    public class RegistriTests : DatabaseTemporaneo
    {
        /// <summary>
        /// Builds a complete record; MezzoId 7 matches no stored vehicle, since these tests create
        /// none, and Salva still accepts it.
        /// </summary>
        private static RegistroManutenzione Registro() => new RegistroManutenzione
        {
            MezzoId = 7,
            NomeMezzo = "Muletto",
            ModelloMezzo = "M1",
            TargaMezzo = "AB123",
            Operatore = "Rossi",
            DataRegistrazione = "10/01/2026",
            TipoInterventoNote = "Tagliando",
            ControlloVisivoEsito = "SI",
            ControlloFunzionalitaEsito = "NO",
            ControlloFunzionalitaNote = "freno",
            LubrificazioneEsito = "SI",
            FotoPath = "foto.jpg",
            CreatoIl = "10/01/2026 08:00:00"
        };

        [Fact]
        public void Salva_Tutti_Elimina()
        {
            RegistriRepository.Salva(Registro());
            RegistriRepository.Salva(new RegistroManutenzione { NomeMezzo = "Gru" });

            var tutti = RegistriRepository.Tutti();
            // The record saved second comes back first, so index 1 below is the complete one.
            Assert.Equal(new[] { "Gru", "Muletto" }, tutti.ConvertAll(r => r.NomeMezzo));
            var r = tutti[1];
            Assert.Equal((7, "M1", "AB123", "Rossi", "10/01/2026", "Tagliando"),
                (r.MezzoId, r.ModelloMezzo, r.TargaMezzo, r.Operatore, r.DataRegistrazione, r.TipoInterventoNote));
            // SistemiSicurezzaEsito was never set and reads back as an empty string.
            Assert.Equal(("SI", "NO", "freno", "", "SI", "foto.jpg", "10/01/2026 08:00:00"),
                (r.ControlloVisivoEsito, r.ControlloFunzionalitaEsito, r.ControlloFunzionalitaNote, r.SistemiSicurezzaEsito,
                 r.LubrificazioneEsito, r.FotoPath, r.CreatoIl));

            RegistriRepository.Elimina(r.Id);

            Assert.Equal("Gru", Assert.Single(RegistriRepository.Tutti()).NomeMezzo);
        }

        [Fact]
        public void Aggiorna_CambiaSoloICampiModificabili()
        {
            RegistriRepository.Salva(Registro());
            var r = RegistriRepository.Tutti()[0];

            r.NomeMezzo = "Altro";
            r.Operatore = "Bianchi";
            r.DataRegistrazione = "01/01/2000";
            r.TipoInterventoNote = "Riparazione";
            r.ControlloFunzionalitaEsito = "SI";
            r.SistemiSicurezzaEsito = "N/A";
            r.LubrificazioneNote = "grasso";
            r.AllegatoScansionePath = "scheda.pdf";
            RegistriRepository.Aggiorna(r);

            var letto = RegistriRepository.Tutti()[0];
            // The vehicle name, operator and registration date keep their saved values despite the
            // edits above.
            Assert.Equal(("Muletto", "Rossi", "10/01/2026"), (letto.NomeMezzo, letto.Operatore, letto.DataRegistrazione));
            // The notes, outcomes and attachment path are the fields that Aggiorna does write.
            Assert.Equal(("Riparazione", "SI", "N/A", "grasso", "scheda.pdf"),
                (letto.TipoInterventoNote, letto.ControlloFunzionalitaEsito, letto.SistemiSicurezzaEsito,
                 letto.LubrificazioneNote, letto.AllegatoScansionePath));
        }

        [Theory]
        [InlineData("Tagliando\n--- CONTROLLI ---\nFreni: NO - usurati", "Tagliando")]
        [InlineData(" Tagliando ", "Tagliando")]
        public void NoteIntervento_EscludeLaSezioneControlli(string testo, string atteso)
        {
            // Keeps only the text before the "--- CONTROLLI ---" marker, trimmed of surrounding
            // spaces.
            Assert.Equal(atteso, new RegistroManutenzione { TipoInterventoNote = testo }.NoteIntervento);
        }

        [Fact]
        public void ControlloCompilato_OkENonOkSiEscludono_Esito()
        {
            var c = new ControlloCompilato();
            // With neither flag set the outcome is empty; Ok gives "SI" and NonOk gives "NO".
            Assert.Equal("", c.Esito);

            c.Ok = true;
            Assert.Equal("SI", c.Esito);

            // Setting one flag to true clears the other, so the two are never true together.
            c.NonOk = true;
            Assert.False(c.Ok);
            Assert.Equal("NO", c.Esito);

            c.Ok = true;
            Assert.False(c.NonOk);
        }
    }
}
