/*
 * Exercises the maintenance-check list against a fresh database that starts with four seeded
 * checks in a fixed order. Each test changes the list through ControlliRepository, then reads
 * names back through the helpers and compares both the full list and the active-only list.
 */
using System.Linq;
using RegistroManutenzioniPC.Data;
using Xunit;

namespace RegistroManutenzioniPC.Tests
{
    public class ControlliTests : DatabaseTemporaneo
    {
        private static string[] Tutti() => ControlliRepository.GetTutti().Select(c => c.Nome).ToArray();
        private static string[] Attivi() => ControlliRepository.GetAttivi().Select(c => c.Nome).ToArray();
        /// <summary>
        /// Looks the name up again on every call, so the id matches the current rows; Single throws
        /// if the name is missing or appears twice.
        /// </summary>
        private static int Id(string nome) => ControlliRepository.GetTutti().Single(c => c.Nome == nome).Id;

        [Fact]
        public void Aggiungi_MetteIlNuovoInFondo_Elimina()
        {
            ControlliRepository.Elimina(Id("Controllo funzionalità"));
            ControlliRepository.Aggiungi("Pneumatici");

            var attesi = new[] { "Controllo visivo", "Integrità e funzionalità sistemi di sicurezza", "Lubrificazione", "Pneumatici" };
            Assert.Equal(attesi, Tutti());
            Assert.Equal(attesi, Attivi());
            // Only four checks are present, so an Ordine of 5 shows that positions are not
            // compacted after a deletion.
            Assert.Equal(5, ControlliRepository.GetTutti().Last().Ordine);
        }

        [Fact]
        public void Sposta_ScambiaLOrdineColVicino_NonOltreGliEstremi()
        {
            // Trace: the seeded order is visivo, funzionalità, sicurezza, lubrificazione; moving
            // lubrificazione up swaps it with sicurezza, then moving visivo down swaps it with
            // funzionalità.
            ControlliRepository.Sposta(Id("Lubrificazione"), -1);
            ControlliRepository.Sposta(Id("Controllo visivo"), 1);

            var attesi = new[] { "Controllo funzionalità", "Controllo visivo", "Lubrificazione", "Integrità e funzionalità sistemi di sicurezza" };
            Assert.Equal(attesi, Tutti());
            Assert.Equal(attesi, Attivi());

            // Moving the first item up and the last item down must leave the order unchanged.
            ControlliRepository.Sposta(Id("Controllo funzionalità"), -1);
            ControlliRepository.Sposta(Id("Integrità e funzionalità sistemi di sicurezza"), 1);

            Assert.Equal(attesi, Tutti());
        }

        [Fact]
        public void ImpostaAttivo_TogliERimetteIlControlloTraGliAttivi()
        {
            ControlliRepository.ImpostaAttivo(Id("Controllo visivo"), false);

            Assert.DoesNotContain("Controllo visivo", Attivi());
            Assert.Contains("Controllo visivo", Tutti());
            // Index 0 is still the disabled check, so deactivating a check keeps its position in
            // the full list.
            Assert.False(ControlliRepository.GetTutti()[0].Attivo);

            ControlliRepository.ImpostaAttivo(Id("Controllo visivo"), true);

            Assert.Equal(Tutti(), Attivi());
        }
    }
}
