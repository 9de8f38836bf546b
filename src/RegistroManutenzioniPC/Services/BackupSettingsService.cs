/*
 * Persists backup preferences as indented JSON at a path given by the caller. Load never throws: a
 * missing, blank, unreadable or malformed file, or a null result from deserialization, all yield
 * defaults (auto backup off, empty folder, empty last-backup text). Save creates the parent folder
 * when needed and overwrites the file.
 */
using System.IO;
using System.Text.Json;

namespace RegistroManutenzioniPC.Services
{
    public class BackupSettingsService
    {
        private readonly string _settingsPath;

        public BackupSettingsService(string settingsPath)
        {
            _settingsPath = settingsPath;
        }

        public BackupSettings Load()
        {
            try
            {
                if (!File.Exists(_settingsPath))
                    return new BackupSettings();

                var json = File.ReadAllText(_settingsPath);
                if (string.IsNullOrWhiteSpace(json))
                    return new BackupSettings();

                // A file containing the JSON literal null deserializes to null, which is why the
                // fallback follows.
                var data = JsonSerializer.Deserialize<BackupSettings>(json);
                return data ?? new BackupSettings();
            }
            catch
            {
                return new BackupSettings();
            }
        }

        public void Save(BackupSettings settings)
        {
            var folder = Path.GetDirectoryName(_settingsPath);
            // GetDirectoryName gives an empty result for a bare file name; the check then skips
            // folder creation and writes relative to the current directory.
            if (!string.IsNullOrWhiteSpace(folder) && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            File.WriteAllText(_settingsPath, json);
        }
    }

    public class BackupSettings
    {
        public bool AutoBackup { get; set; }
        /// <summary>
        /// Folder and last backup are kept as plain strings, with empty meaning unset rather than
        /// null.
        /// </summary>
        public string BackupFolder { get; set; } = "";
        public string LastBackup { get; set; } = "";
    }
}
