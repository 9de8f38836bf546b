/*
 * Stores vehicles in the Mezzi table and keeps their maintenance deadline in step. Aggiungi,
 * Tutti, GetById and Elimina are plain row operations, each on its own connection.
 * AggiornaScadenzaDopoManutenzione first calls GetById to learn the vehicle's FrequenzaGiorni,
 * then writes the new hours, last-maintenance date and recomputed ProssimaScadenza in one UPDATE.
 * Dates are kept as text, and the computed deadline is written as yyyy-MM-dd.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using RegistroManutenzioniPC.Models;

namespace RegistroManutenzioniPC.Data
{
    public class MezziRepository
    {
        /// <summary>
        /// Inserts every field but Id, which SQLite assigns; ProssimaScadenza is stored as given,
        /// not computed here.
        /// </summary>
        public static void Aggiungi(Mezzo mezzo)
        {
            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = @"
INSERT INTO Mezzi
(Nome, Modello, Targa, OreAttuali, Note, FrequenzaGiorni, DataUltimaManutenzione, ProssimaScadenza)
VALUES
($nome, $modello, $targa, $ore, $note, $frequenzaGiorni, $dataUltima, $prossimaScadenza)";

            cmd.Parameters.AddWithValue("$nome", mezzo.Nome);
            cmd.Parameters.AddWithValue("$modello", mezzo.Modello);
            cmd.Parameters.AddWithValue("$targa", mezzo.Targa);
            cmd.Parameters.AddWithValue("$ore", mezzo.OreAttuali);
            cmd.Parameters.AddWithValue("$note", mezzo.Note);
            cmd.Parameters.AddWithValue("$frequenzaGiorni", mezzo.FrequenzaGiorni);
            cmd.Parameters.AddWithValue("$dataUltima", mezzo.DataUltimaManutenzione);
            cmd.Parameters.AddWithValue("$prossimaScadenza", mezzo.ProssimaScadenza);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Lists vehicles newest first by Id; the reader ordinals follow the column list in the
        /// SELECT.
        /// </summary>
        public static List<Mezzo> Tutti()
        {
            var lista = new List<Mezzo>();

            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = @"
SELECT
    Id,
    Nome,
    Modello,
    Targa,
    OreAttuali,
    Note,
    FrequenzaGiorni,
    DataUltimaManutenzione,
    ProssimaScadenza
FROM Mezzi
ORDER BY Id DESC";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                lista.Add(new Mezzo
                {
                    Id = reader.GetInt32(0),
                    Nome = reader.GetString(1),
                    Modello = reader.GetString(2),
                    Targa = reader.GetString(3),
                    OreAttuali = reader.GetInt32(4),
                    Note = reader.GetString(5),
                    FrequenzaGiorni = reader.GetInt32(6),
                    DataUltimaManutenzione = reader.GetString(7),
                    ProssimaScadenza = reader.GetString(8)
                });
            }

            return lista;
        }

        /// <summary>
        /// Returns null when no row has the id; LIMIT 1 stops after the first match.
        /// </summary>
        public static Mezzo? GetById(int id)
        {
            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = @"
SELECT
    Id,
    Nome,
    Modello,
    Targa,
    OreAttuali,
    Note,
    FrequenzaGiorni,
    DataUltimaManutenzione,
    ProssimaScadenza
FROM Mezzi
WHERE Id = $id
LIMIT 1";

            cmd.Parameters.AddWithValue("$id", id);

            using var reader = cmd.ExecuteReader();
            if (!reader.Read())
                return null;

            return new Mezzo
            {
                Id = reader.GetInt32(0),
                Nome = reader.GetString(1),
                Modello = reader.GetString(2),
                Targa = reader.GetString(3),
                OreAttuali = reader.GetInt32(4),
                Note = reader.GetString(5),
                FrequenzaGiorni = reader.GetInt32(6),
                DataUltimaManutenzione = reader.GetString(7),
                ProssimaScadenza = reader.GetString(8)
            };
        }

        /// <summary>
        /// Deletes only the vehicle row; rows in other tables that carry its id as MezzoId are not
        /// touched here.
        /// </summary>
        public static void Elimina(int id)
        {
            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = "DELETE FROM Mezzi WHERE Id = $id";
            cmd.Parameters.AddWithValue("$id", id);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Does nothing for an unknown vehicle. The deadline is left empty when FrequenzaGiorni is
        /// 0 or less or when the date does not parse, and that empty value overwrites any previous
        /// deadline.
        /// </summary>
        public static void AggiornaScadenzaDopoManutenzione(int idMezzo, string dataUltimaManutenzione, int oreAttuali)
        {
            var mezzo = GetById(idMezzo);
            if (mezzo == null)
                return;

            string prossimaScadenza = "";

            // DateTime.TryParse reads the text with the current culture's rules, so the stored
            // date format must parse under that culture.
            if (mezzo.FrequenzaGiorni > 0 &&
                DateTime.TryParse(dataUltimaManutenzione, out DateTime data))
            {
                // Example: with FrequenzaGiorni 30 the deadline is the parsed date plus 30 days.
                // The yyyy-MM-dd format drops the time part, and Mezzo.GiorniRimanenti later
                // parses this text back.
                prossimaScadenza = data.AddDays(mezzo.FrequenzaGiorni).ToString("yyyy-MM-dd");
            }

            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = @"
UPDATE Mezzi
SET OreAttuali = $oreAttuali,
    DataUltimaManutenzione = $dataUltima,
    ProssimaScadenza = $prossimaScadenza
WHERE Id = $id";

            // OreAttuali is overwritten with the value passed in, with no check against the stored
            // hours.
            cmd.Parameters.AddWithValue("$oreAttuali", oreAttuali);
            cmd.Parameters.AddWithValue("$dataUltima", dataUltimaManutenzione);
            cmd.Parameters.AddWithValue("$prossimaScadenza", prossimaScadenza);
            cmd.Parameters.AddWithValue("$id", idMezzo);

            cmd.ExecuteNonQuery();
        }
    }
}
