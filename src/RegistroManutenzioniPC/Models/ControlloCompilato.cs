/*
 * Holds one filled-in check for binding to a WPF view. Ok and NonOk exclude each other: setting
 * either to true clears the other, while setting one to false can leave both false. Each flag
 * setter raises change notifications for both flags and for Esito, which derives "SI", "NO" or an
 * empty string from them, so bound controls refresh together.
 */
using System.ComponentModel;

namespace RegistroManutenzioniPC.Models
{
    public class ControlloCompilato : INotifyPropertyChanged
    {
        private bool _ok;
        private bool _nonOk;
        private string _note = "";

        public int Id { get; set; }
        public string Nome { get; set; } = "";

        public bool Ok
        {
            get => _ok;
            set
            {
                if (_ok == value) return;
                _ok = value;
                // Writes the backing field directly rather than through NonOk, so the other setter
                // does not run again; the notifications below cover both flags.
                if (value) _nonOk = false;
                OnPropertyChanged(nameof(Ok));
                OnPropertyChanged(nameof(NonOk));
                OnPropertyChanged(nameof(Esito));
            }
        }

        public bool NonOk
        {
            get => _nonOk;
            set
            {
                if (_nonOk == value) return;
                _nonOk = value;
                if (value) _ok = false;
                OnPropertyChanged(nameof(NonOk));
                OnPropertyChanged(nameof(Ok));
                OnPropertyChanged(nameof(Esito));
            }
        }

        public string Note
        {
            get => _note;
            set
            {
                // Returning early on an equal value means no PropertyChanged is raised when
                // nothing changed.
                if (_note == value) return;
                _note = value;
                OnPropertyChanged(nameof(Note));
            }
        }

        public string Esito
        {
            get
            {
                // Ok is checked first, though the setters already keep both flags from being true
                // at once.
                if (Ok) return "SI";
                if (NonOk) return "NO";
                return "";
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string nome)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nome));
        }
    }
}
