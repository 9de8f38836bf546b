/*
 * Plain data holder describing one check: id, name, ordering number and active flag.
 */
namespace RegistroManutenzioniPC.Models
{
    public class ControlloManutenzione
    {
        public int Id { get; set; }
        public string Nome { get; set; } = "";
        public int Ordine { get; set; }
        public bool Attivo { get; set; }
    }
}
