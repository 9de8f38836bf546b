/*
 * Reads and edits the ControlliManutenzione table, the list of named checks whose Ordine column
 * fixes their display order and whose Attivo flag, stored as 0 or 1, hides a check without
 * deleting it. Each method opens its own connection from Database.GetConnection and disposes it on
 * return, so calls share no state but the database file. Sposta builds on GetTutti: it reads the
 * full ordered list, then swaps the Ordine values of two neighbours with two UPDATE statements. A
 * new check goes one past the highest Ordine.
 */
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using RegistroManutenzioniPC.Models;

namespace RegistroManutenzioniPC.Data
{
    public static class ControlliRepository
    {
        /// <summary>
        /// Returns only rows with Attivo = 1, in ascending Ordine, and an empty list when there are
        /// none.
        /// </summary>
        public static List<ControlloManutenzione> GetAttivi()
        {
            var lista = new List<ControlloManutenzione>();

            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT Id, Nome, Ordine, Attivo FROM ControlliManutenzione WHERE Attivo = 1 ORDER BY Ordine";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                lista.Add(new ControlloManutenzione
                {
                    Id = reader.GetInt32(0),
                    Nome = reader.GetString(1),
                    Ordine = reader.GetInt32(2),
                    Attivo = reader.GetInt32(3) == 1
                });
            }

            return lista;
        }
        /// <summary>
        /// Uses the same mapping as GetAttivi but includes disabled rows, so indexes here match the
        /// full order that Sposta works on.
        /// </summary>
        public static List<ControlloManutenzione> GetTutti()
        {
            var lista = new List<ControlloManutenzione>();

            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT Id, Nome, Ordine, Attivo FROM ControlliManutenzione ORDER BY Ordine";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                lista.Add(new ControlloManutenzione
                {
                    Id = reader.GetInt32(0),
                    Nome = reader.GetString(1),
                    Ordine = reader.GetInt32(2),
                    Attivo = reader.GetInt32(3) == 1
                });
            }

            return lista;
        }
        public static void Aggiungi(string nome)
        {
            using var connection = Database.GetConnection();
            connection.Open();

            var ordCmd = connection.CreateCommand();
            // IFNULL covers the empty table, where MAX gives NULL, so the first check gets 1; with
            // a highest Ordine of 4 the new one gets 5. SQLite returns the integer as a 64-bit
            // value, hence the long cast.
            ordCmd.CommandText = "SELECT IFNULL(MAX(Ordine),0)+1 FROM ControlliManutenzione";

            long ordine = (long)ordCmd.ExecuteScalar()!;

            var cmd = connection.CreateCommand();
            cmd.CommandText = @"INSERT INTO ControlliManutenzione (Nome, Ordine, Attivo)
                                VALUES ($nome, $ordine, 1)";

            cmd.Parameters.AddWithValue("$nome", nome);
            cmd.Parameters.AddWithValue("$ordine", ordine);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Deleting leaves a gap in Ordine; Sposta swaps stored values rather than renumbering, so
        /// gaps stay as they are.
        /// </summary>
        public static void Elimina(int id)
        {
            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = "DELETE FROM ControlliManutenzione WHERE Id=$id";
            cmd.Parameters.AddWithValue("$id", id);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// direzione is an offset in the ordered list, -1 for up and +1 for down; an unknown id or
        /// a move past either end returns without writing. Example: with orders 1, 2, 5, moving the
        /// third item up gives it 2 and gives the second item 5.
        /// </summary>
        public static void Sposta(int id, int direzione)
        {
            var tutti = GetTutti();
            int indice = tutti.FindIndex(x => x.Id == id);
            int altro = indice + direzione;

            if (indice < 0 || altro < 0 || altro >= tutti.Count)
                return;

            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = "UPDATE ControlliManutenzione SET Ordine=$ordine WHERE Id=$id";
            cmd.Parameters.AddWithValue("$ordine", tutti[altro].Ordine);
            cmd.Parameters.AddWithValue("$id", id);

            cmd.ExecuteNonQuery();

            cmd.Parameters["$ordine"].Value = tutti[indice].Ordine;
            cmd.Parameters["$id"].Value = tutti[altro].Id;

            cmd.ExecuteNonQuery();
        }

        public static void ImpostaAttivo(int id, bool attivo)
        {
            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = "UPDATE ControlliManutenzione SET Attivo=$attivo WHERE Id=$id";
            cmd.Parameters.AddWithValue("$attivo", attivo ? 1 : 0);
            cmd.Parameters.AddWithValue("$id", id);

            cmd.ExecuteNonQuery();
        }
    }

}
