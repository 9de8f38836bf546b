/*
 * Plain data holder for a scheduled maintenance item linked by MezzoId, with frequencies in hours
 * and days and last and next dates kept as strings.
 */
namespace RegistroManutenzioniPC.Models
{
    public class Manutenzione
    {
        public int Id { get; set; }
        public int MezzoId { get; set; }
        public string Tipo { get; set; } = "";
        public int FrequenzaOre { get; set; }
        public int FrequenzaGiorni { get; set; }
        public string UltimaEsecuzione { get; set; } = "";
        public string ProssimaScadenza { get; set; } = "";
        public string Note { get; set; } = "";
    }
}
