/*
 * Gives each deriving test class a newly created database, deleted and reinitialized in the
 * constructor that xUnit runs before every test, plus a helper that runs a counting query.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using RegistroManutenzioniPC.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RegistroManutenzioniPC.Tests
{
    // Il programma tiene manutenzioni.db nella cartella di output: ogni test parte da un file nuovo.
    public abstract class DatabaseTemporaneo
    {
        /// <summary>
        /// Every test shares this single path, which is why the assembly disables parallel test
        /// runs.
        /// </summary>
        protected static readonly string DbPath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "manutenzioni.db");

        protected DatabaseTemporaneo()
        {
            CancellaDatabase();
            Database.Initialize();
        }

        protected static void CancellaDatabase()
        {
            // Pooled connections can keep the file open, so the pools are cleared first or the
            // delete can fail.
            SqliteConnection.ClearAllPools();
            File.Delete(DbPath);
        }

        protected static long Conta(string sql)
        {
            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            // The cast to long fits SQLite, which returns COUNT as a 64-bit integer.
            return (long)cmd.ExecuteScalar()!;
        }
    }
}
