/*
 * Checks Database.Initialize on a new file and on a file holding an older Mezzi table that lacks
 * the newer columns.
 */
using System.Linq;
using RegistroManutenzioniPC.Data;
using Xunit;

namespace RegistroManutenzioniPC.Tests
{
    public class DatabaseTests : DatabaseTemporaneo
    {
        [Fact]
        public void Initialize_CreaLeTabelleESeminaIQuattroControlliUnaSolaVolta()
        {
            // This second call, after the one in the base constructor, must not duplicate the
            // tables or the seeded checks.
            Database.Initialize();

            Assert.Equal(5, Conta(@"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name IN
                ('Mezzi', 'Manutenzioni', 'Interventi', 'RegistriManutenzione', 'ControlliManutenzione')"));
            Assert.Equal(
                new[] { "Controllo visivo", "Controllo funzionalità", "Integrità e funzionalità sistemi di sicurezza", "Lubrificazione" },
                ControlliRepository.GetTutti().Select(c => c.Nome));
        }

        [Fact]
        public void Initialize_AggiungeLeColonneMancantiAUnaVecchiaTabellaMezzi()
        {
            // Removes the database the constructor just built, so Initialize meets the hand-made
            // old schema instead.
            CancellaDatabase();
            using (var connection = Database.GetConnection())
            {
                connection.Open();
                var cmd = connection.CreateCommand();
                cmd.CommandText = @"
CREATE TABLE Mezzi (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Nome TEXT NOT NULL DEFAULT '',
    Modello TEXT NOT NULL DEFAULT '',
    Targa TEXT NOT NULL DEFAULT '',
    OreAttuali INTEGER NOT NULL DEFAULT 0,
    Note TEXT NOT NULL DEFAULT ''
);
INSERT INTO Mezzi (Nome, OreAttuali) VALUES ('Muletto', 40);";
                cmd.ExecuteNonQuery();
            }

            Database.Initialize();

            // The existing row must survive the upgrade with its original values.
            var mezzo = Assert.Single(MezziRepository.Tutti());
            Assert.Equal("Muletto", mezzo.Nome);
            Assert.Equal(40, mezzo.OreAttuali);
            // Columns that Initialize adds read back as 0 and as empty strings for the row that
            // was already there.
            Assert.Equal(0, mezzo.FrequenzaGiorni);
            Assert.Equal("", mezzo.DataUltimaManutenzione);
            Assert.Equal("", mezzo.ProssimaScadenza);
        }
    }
}
