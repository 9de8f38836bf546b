/*
 * Plain data holder for one recorded intervention, linked by MezzoId, with type, date kept as
 * text, OreMezzo, cost, operator and notes.
 */
namespace RegistroManutenzioniPC.Models
{
    public class Intervento
    {
        public int Id { get; set; }
        public int MezzoId { get; set; }
        public string Tipo { get; set; } = "";
        public string Data { get; set; } = "";
        public int OreMezzo { get; set; }
        public double Costo { get; set; }
        public string Operatore { get; set; } = "";
        public string Note { get; set; } = "";
    }
}
