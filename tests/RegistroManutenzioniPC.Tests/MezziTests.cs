/*
 * Covers adding, listing, fetching and deleting vehicles through MezziRepository, the update
 * written after a maintenance, and the countdown text a Mezzo derives from its next due date.
 */
using System;
using RegistroManutenzioniPC.Data;
using RegistroManutenzioniPC.Models;
using Xunit;

namespace RegistroManutenzioniPC.Tests
{
    public class MezziTests : DatabaseTemporaneo
    {
        [Fact]
        public void Aggiungi_Tutti_GetById_Elimina()
        {
            MezziRepository.Aggiungi(new Mezzo { Nome = "Muletto", Modello = "M1", Targa = "AB123", OreAttuali = 10, FrequenzaGiorni = 30 });
            MezziRepository.Aggiungi(new Mezzo { Nome = "Gru", Note = "cantiere" });

            var tutti = MezziRepository.Tutti();
            // Gru is added second but listed first, so the list is not in insertion order; index 1
            // below is the Muletto.
            Assert.Equal(new[] { "Gru", "Muletto" }, tutti.ConvertAll(m => m.Nome));

            var muletto = MezziRepository.GetById(tutti[1].Id)!;
            Assert.Equal(("M1", "AB123", 10, 30), (muletto.Modello, muletto.Targa, muletto.OreAttuali, muletto.FrequenzaGiorni));

            MezziRepository.Elimina(muletto.Id);

            Assert.Null(MezziRepository.GetById(muletto.Id));
            Assert.Equal("Gru", Assert.Single(MezziRepository.Tutti()).Nome);
        }

        [Theory]
        [InlineData(30, "2026-02-09")]
        [InlineData(0, "")]
        public void AggiornaScadenzaDopoManutenzione_SalvaOreUltimaDataEProssimaScadenza(int frequenzaGiorni, string attesa)
        {
            // A due date is preset so the zero-frequency case shows that the date is cleared, not
            // kept.
            MezziRepository.Aggiungi(new Mezzo { Nome = "Muletto", OreAttuali = 10, FrequenzaGiorni = frequenzaGiorni, ProssimaScadenza = "2026-01-01" });
            int id = MezziRepository.Tutti()[0].Id;

            MezziRepository.AggiornaScadenzaDopoManutenzione(id, "2026-01-10", 125);

            var mezzo = MezziRepository.GetById(id)!;
            Assert.Equal(125, mezzo.OreAttuali);
            Assert.Equal("2026-01-10", mezzo.DataUltimaManutenzione);
            // With a 30-day frequency the next due date is the maintenance date plus 30 days; with
            // 0 it becomes empty.
            Assert.Equal(attesa, mezzo.ProssimaScadenza);
        }

        [Theory]
        [InlineData(-3, "Scaduta da 3 gg")]
        [InlineData(0, "Scade oggi")]
        [InlineData(5, "5 gg")]
        [InlineData(null, "-")]
        public void GiorniRimanenti(int? giorni, string atteso)
        {
            // Dates are written as yyyy-MM-dd relative to today, and null stands for no due date
            // at all.
            var mezzo = new Mezzo
            {
                ProssimaScadenza = giorni.HasValue ? DateTime.Today.AddDays(giorni.Value).ToString("yyyy-MM-dd") : ""
            };

            // A negative offset reads as overdue by that many days, zero as due today, a positive
            // offset as days left, and an empty date as a dash.
            Assert.Equal(atteso, mezzo.GiorniRimanenti);
        }
    }
}
