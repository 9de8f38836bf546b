/*
 * Persists maintenance records in RegistriManutenzione, one row per record with the vehicle's
 * name, model and plate copied into it, so later edits to Mezzi leave saved records unchanged.
 * Salva inserts a full record. Aggiorna rewrites only the intervention text, the four outcome/note
 * pairs and the two file paths. Tutti lists records newest first and Elimina removes one by id,
 * each call on its own connection. Tutti reads columns by position, so it is bound to the column
 * order in Database.Initialize.
 */
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using RegistroManutenzioniPC.Models;

namespace RegistroManutenzioniPC.Data
{
    public class RegistriRepository
    {
        /// <summary>
        /// Id is not written because SQLite assigns it. CreatoIl and DataRegistrazione are stored
        /// exactly as the caller formats them.
        /// </summary>
        public static void Salva(RegistroManutenzione r)
        {
            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            // The column list and the VALUES list are matched by position, so a new field must go
            // into both at the same place, plus a parameter below.
            cmd.CommandText = @"
INSERT INTO RegistriManutenzione
(
MezzoId,
NomeMezzo,
ModelloMezzo,
TargaMezzo,
Operatore,
DataRegistrazione,
TipoInterventoNote,
ControlloVisivoEsito,
ControlloVisivoNote,
ControlloFunzionalitaEsito,
ControlloFunzionalitaNote,
SistemiSicurezzaEsito,
SistemiSicurezzaNote,
LubrificazioneEsito,
LubrificazioneNote,
FotoPath,
AllegatoScansionePath,
CreatoIl
)
VALUES
(
$mezzoId,
$nome,
$modello,
$targa,
$operatore,
$data,
$tipo,
$cvEsito,
$cvNote,
$cfEsito,
$cfNote,
$ssEsito,
$ssNote,
$lubEsito,
$lubNote,
$foto,
$scan,
$creato
)";

            cmd.Parameters.AddWithValue("$mezzoId", r.MezzoId);
            cmd.Parameters.AddWithValue("$nome", r.NomeMezzo);
            cmd.Parameters.AddWithValue("$modello", r.ModelloMezzo);
            cmd.Parameters.AddWithValue("$targa", r.TargaMezzo);
            cmd.Parameters.AddWithValue("$operatore", r.Operatore);
            cmd.Parameters.AddWithValue("$data", r.DataRegistrazione);
            cmd.Parameters.AddWithValue("$tipo", r.TipoInterventoNote);
            cmd.Parameters.AddWithValue("$cvEsito", r.ControlloVisivoEsito);
            cmd.Parameters.AddWithValue("$cvNote", r.ControlloVisivoNote);
            cmd.Parameters.AddWithValue("$cfEsito", r.ControlloFunzionalitaEsito);
            cmd.Parameters.AddWithValue("$cfNote", r.ControlloFunzionalitaNote);
            cmd.Parameters.AddWithValue("$ssEsito", r.SistemiSicurezzaEsito);
            cmd.Parameters.AddWithValue("$ssNote", r.SistemiSicurezzaNote);
            cmd.Parameters.AddWithValue("$lubEsito", r.LubrificazioneEsito);
            cmd.Parameters.AddWithValue("$lubNote", r.LubrificazioneNote);
            cmd.Parameters.AddWithValue("$foto", r.FotoPath);
            cmd.Parameters.AddWithValue("$scan", r.AllegatoScansionePath);
            cmd.Parameters.AddWithValue("$creato", r.CreatoIl);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Leaves MezzoId, the vehicle snapshot, Operatore, DataRegistrazione and CreatoIl as first
        /// saved. An id that matches no row updates nothing and raises no error.
        /// </summary>
        public static void Aggiorna(RegistroManutenzione r)
        {
            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = @"
UPDATE RegistriManutenzione SET
TipoInterventoNote = $tipo,
ControlloVisivoEsito = $cvEsito,
ControlloVisivoNote = $cvNote,
ControlloFunzionalitaEsito = $cfEsito,
ControlloFunzionalitaNote = $cfNote,
SistemiSicurezzaEsito = $ssEsito,
SistemiSicurezzaNote = $ssNote,
LubrificazioneEsito = $lubEsito,
LubrificazioneNote = $lubNote,
FotoPath = $foto,
AllegatoScansionePath = $scan
WHERE Id = $id";

            // $id is bound first here, but SQLite matches named parameters by name, so the order
            // of these calls does not matter.
            cmd.Parameters.AddWithValue("$id", r.Id);
            cmd.Parameters.AddWithValue("$tipo", r.TipoInterventoNote);
            cmd.Parameters.AddWithValue("$cvEsito", r.ControlloVisivoEsito);
            cmd.Parameters.AddWithValue("$cvNote", r.ControlloVisivoNote);
            cmd.Parameters.AddWithValue("$cfEsito", r.ControlloFunzionalitaEsito);
            cmd.Parameters.AddWithValue("$cfNote", r.ControlloFunzionalitaNote);
            cmd.Parameters.AddWithValue("$ssEsito", r.SistemiSicurezzaEsito);
            cmd.Parameters.AddWithValue("$ssNote", r.SistemiSicurezzaNote);
            cmd.Parameters.AddWithValue("$lubEsito", r.LubrificazioneEsito);
            cmd.Parameters.AddWithValue("$lubNote", r.LubrificazioneNote);
            cmd.Parameters.AddWithValue("$foto", r.FotoPath);
            cmd.Parameters.AddWithValue("$scan", r.AllegatoScansionePath);

            cmd.ExecuteNonQuery();
        }

        public static List<RegistroManutenzione> Tutti()
        {
            var lista = new List<RegistroManutenzione>();

            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            // SELECT * returns the columns in table order: Id at 0, MezzoId at 1, the vehicle
            // snapshot at 2 to 4, and CreatoIl at 18. A column added later with ALTER TABLE would
            // come after these 19 and leave the ordinals below valid.
            cmd.CommandText = "SELECT * FROM RegistriManutenzione ORDER BY Id DESC";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                lista.Add(new RegistroManutenzione
                {
                    Id = reader.GetInt32(0),
                    MezzoId = reader.GetInt32(1),
                    NomeMezzo = reader.GetString(2),
                    ModelloMezzo = reader.GetString(3),
                    TargaMezzo = reader.GetString(4),
                    Operatore = reader.GetString(5),
                    DataRegistrazione = reader.GetString(6),
                    TipoInterventoNote = reader.GetString(7),

                    ControlloVisivoEsito = reader.GetString(8),
                    ControlloVisivoNote = reader.GetString(9),

                    ControlloFunzionalitaEsito = reader.GetString(10),
                    ControlloFunzionalitaNote = reader.GetString(11),

                    SistemiSicurezzaEsito = reader.GetString(12),
                    SistemiSicurezzaNote = reader.GetString(13),

                    LubrificazioneEsito = reader.GetString(14),
                    LubrificazioneNote = reader.GetString(15),

                    FotoPath = reader.GetString(16),
                    AllegatoScansionePath = reader.GetString(17),
                    CreatoIl = reader.GetString(18)
                });
            }

            // Returns an empty list when the table has no rows.
            return lista;
        }

        /// <summary>
        /// Removes one record by id, and a missing id deletes nothing. Files named in FotoPath or
        /// AllegatoScansionePath are not touched here.
        /// </summary>
        public static void Elimina(int id)
        {
            using var connection = Database.GetConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            cmd.CommandText = "DELETE FROM RegistriManutenzione WHERE Id=$id";
            cmd.Parameters.AddWithValue("$id", id);

            cmd.ExecuteNonQuery();
        }
    }
}
