/*
 * Keeps tutorial progress in tutorial.json in the application's base directory and exposes it as
 * TutorialState. Load reads the file fresh on each call and returns a default state (not asked,
 * disabled, step 0) when it is missing, unreadable or invalid. Every change goes through Save,
 * which overwrites the whole file, and NextStep builds on Load, so progress survives restarts.
 */
using System;
using System.IO;
using System.Text.Json;

namespace RegistroManutenzioniPC.Services
{
    public class TutorialState
    {
        public bool Asked { get; set; }
        public bool Enabled { get; set; }
        public int Step { get; set; }
    }

    public static class TutorialService
    {
        private static readonly string _path =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tutorial.json");

        public static TutorialState Load()
        {
            try
            {
                if (!File.Exists(_path))
                    return new TutorialState();

                return JsonSerializer.Deserialize<TutorialState>(File.ReadAllText(_path)) ?? new TutorialState();
            }
            catch
            {
                // Any exception, such as malformed JSON or a read error, is treated as having no
                // saved state.
                return new TutorialState();
            }
        }

        public static void Save(TutorialState state)
        {
            var json = JsonSerializer.Serialize(state);
            // No exception is caught here, so a failed write reaches the caller.
            File.WriteAllText(_path, json);
        }

        public static void StartTutorial()
        {
            Save(new TutorialState
            {
                Asked = true,
                Enabled = true,
                Step = 1
            });
        }

        public static void SkipTutorial()
        {
            Save(new TutorialState
            {
                Asked = true,
                Enabled = false,
                Step = 0
            });
        }

        /// <summary>
        /// Advances from the stored step: after StartTutorial sets step 1, the first call gives 2
        /// and stays enabled, and the second gives 3 and disables it. This method only ever sets
        /// Enabled to false, never back to true.
        /// </summary>
        public static void NextStep()
        {
            var state = Load();
            state.Step++;

            if (state.Step > 2)
                state.Enabled = false;

            Save(state);
        }
    }
}
