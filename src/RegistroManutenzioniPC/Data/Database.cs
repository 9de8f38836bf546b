/*
 * Owns the location of the SQLite file and the schema. GetConnection hands out a new, unopened
 * connection to manutenzioni.db in the application's base directory, and every repository opens
 * and disposes its own. Initialize must run before the repositories are used: it creates the five
 * tables if absent, adds three Mezzi columns that an existing table may lack, then seeds the
 * default checks. Each step checks before it writes, so repeated calls add only what is missing.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace RegistroManutenzioniPC.Data
{
    public static class Database
    {
        /// <summary>
        /// Tied to the executable's folder, not the working directory, so the same file is found
        /// however the program is launched.
        /// </summary>
        private static readonly string dbPath = Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory,
            "manutenzioni.db"
        );

        public static SqliteConnection GetConnection()
        {
            return new SqliteConnection($"Data Source={dbPath}");
        }

        // ================= INIT DB =================
        public static void Initialize()
        {
            using var connection = GetConnection();
            connection.Open();

            using var cmd = connection.CreateCommand();

            // All columns are NOT NULL with defaults, which the repositories rely on when they
            // read text with GetString. Readers that use SELECT * depend on the column order
            // written here.
            cmd.CommandText = @"
CREATE TABLE IF NOT EXISTS Mezzi (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Nome TEXT NOT NULL DEFAULT '',
    Modello TEXT NOT NULL DEFAULT '',
    Targa TEXT NOT NULL DEFAULT '',
    OreAttuali INTEGER NOT NULL DEFAULT 0,
    Note TEXT NOT NULL DEFAULT '',
    FrequenzaGiorni INTEGER NOT NULL DEFAULT 0,
    DataUltimaManutenzione TEXT NOT NULL DEFAULT '',
    ProssimaScadenza TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS Manutenzioni (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    MezzoId INTEGER NOT NULL DEFAULT 0,
    Tipo TEXT NOT NULL DEFAULT '',
    FrequenzaOre INTEGER NOT NULL DEFAULT 0,
    FrequenzaGiorni INTEGER NOT NULL DEFAULT 0,
    UltimaEsecuzione TEXT NOT NULL DEFAULT '',
    ProssimaScadenza TEXT NOT NULL DEFAULT '',
    Note TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS Interventi (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    MezzoId INTEGER NOT NULL DEFAULT 0,
    Tipo TEXT NOT NULL DEFAULT '',
    Data TEXT NOT NULL DEFAULT '',
    OreMezzo INTEGER NOT NULL DEFAULT 0,
    Costo REAL NOT NULL DEFAULT 0,
    Operatore TEXT NOT NULL DEFAULT '',
    Note TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS RegistriManutenzione (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    MezzoId INTEGER NOT NULL DEFAULT 0,
    NomeMezzo TEXT NOT NULL DEFAULT '',
    ModelloMezzo TEXT NOT NULL DEFAULT '',
    TargaMezzo TEXT NOT NULL DEFAULT '',
    Operatore TEXT NOT NULL DEFAULT '',
    DataRegistrazione TEXT NOT NULL DEFAULT '',
    TipoInterventoNote TEXT NOT NULL DEFAULT '',

    ControlloVisivoEsito TEXT NOT NULL DEFAULT '',
    ControlloVisivoNote TEXT NOT NULL DEFAULT '',

    ControlloFunzionalitaEsito TEXT NOT NULL DEFAULT '',
    ControlloFunzionalitaNote TEXT NOT NULL DEFAULT '',

    SistemiSicurezzaEsito TEXT NOT NULL DEFAULT '',
    SistemiSicurezzaNote TEXT NOT NULL DEFAULT '',

    LubrificazioneEsito TEXT NOT NULL DEFAULT '',
    LubrificazioneNote TEXT NOT NULL DEFAULT '',

    FotoPath TEXT NOT NULL DEFAULT '',
    AllegatoScansionePath TEXT NOT NULL DEFAULT '',
    CreatoIl TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ControlliManutenzione (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Nome TEXT NOT NULL DEFAULT '',
    Ordine INTEGER NOT NULL DEFAULT 0,
    Attivo INTEGER NOT NULL DEFAULT 1
);
";

            // Runs the five CREATE statements in one call; IF NOT EXISTS never changes a table
            // that already exists, which is why the Mezzi columns below are checked and added one
            // by one.
            cmd.ExecuteNonQuery();

            // ===== Nuove colonne Mezzi =====
            EnsureColumn(connection, "Mezzi", "FrequenzaGiorni", "INTEGER NOT NULL DEFAULT 0");
            EnsureColumn(connection, "Mezzi", "DataUltimaManutenzione", "TEXT NOT NULL DEFAULT ''");
            EnsureColumn(connection, "Mezzi", "ProssimaScadenza", "TEXT NOT NULL DEFAULT ''");
            // Runs after the tables exist, since it counts rows in ControlliManutenzione.
            SeedControlliManutenzione(connection);
        }

        // ================= UTILS =================
        private static void EnsureColumn(SqliteConnection connection, string tableName, string columnName, string columnDefinition)
        {
            using var cmd = connection.CreateCommand();
            cmd.CommandText = $"PRAGMA table_info({tableName});";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var existingName = reader["name"]?.ToString() ?? "";
                if (existingName.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                    return;
            }

            using var alterCmd = connection.CreateCommand();
            // SQLite only accepts ADD COLUMN with NOT NULL when a non-null DEFAULT is given, so
            // each definition passed in carries one, and existing rows take that default.
            alterCmd.CommandText = $@"ALTER TABLE {tableName} ADD COLUMN {columnName} {columnDefinition};";
            alterCmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Seeds only into an empty table, so if every check is deleted, the four defaults return
        /// at the next Initialize.
        /// </summary>
        private static void SeedControlliManutenzione(SqliteConnection connection)
        {
            using var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM ControlliManutenzione";

            // The ?? 0L guards a null scalar before the cast; COUNT itself yields a 64-bit
            // integer.
            long count = (long)(cmd.ExecuteScalar() ?? 0L);

            if (count > 0)
                return;

            InserisciControllo(connection, "Controllo visivo", 1);
            InserisciControllo(connection, "Controllo funzionalità", 2);
            InserisciControllo(connection, "Integrità e funzionalità sistemi di sicurezza", 3);
            InserisciControllo(connection, "Lubrificazione", 4);
        }

        /// <summary>
        /// Uses the caller's open connection rather than opening its own.
        /// </summary>
        private static void InserisciControllo(
     SqliteConnection connection,
     string nome,
     int ordine)
        {
            using var cmd = connection.CreateCommand();
            cmd.CommandText = @"
INSERT INTO ControlliManutenzione (Nome, Ordine, Attivo)
VALUES ($nome, $ordine, 1)";

            cmd.Parameters.AddWithValue("$nome", nome);
            cmd.Parameters.AddWithValue("$ordine", ordine);

            cmd.ExecuteNonQuery();
        }
    }
}
