/*
 * Provides the launcher settings with built-in defaults, loaded once from a JSON file under local
 * application data and cached for the rest of the process. On the first load with no file, the
 * folders are created and the defaults are written out. Otherwise the file is read and written
 * back, so after any load it lists every property. LaunchModule reads LCSInstallationPath through
 * GetSettings.
 */
using System.IO;
using Newtonsoft.Json;

namespace Ui.Settings
{
    public class Settings
    {
        public string LCSInstallationPath { get; set; } = @"C:\Program Files (x86)\Talmetia\LocationControlSystem";
        public bool AutoOpenWeb { get; set; } = true;
        public bool OpenWebInLauncher { get; set; } = true;
    }

    public class SettingsService
    {
        private static string _rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static string _trademark = "Talmetia";
        private static string _productName = "Location Control System";
        private static string _componentName = "LauncherUI";
        /// <summary>
        /// Resolves to LocalApplicationData\Talmetia\Location Control
        /// System\LauncherUI\settings.json.
        /// </summary>
        private static string _fileName = Path.Combine(_rootFolder, _trademark, _productName, _componentName, "settings.json");

        /// <summary>
        /// Filled on the first GetSettings call; later changes to the file are not picked up until
        /// the process restarts.
        /// </summary>
        private static Settings _settings;

        public static Settings GetSettings()
        {
            if (_settings == null)
            {
                _settings = LoadSettings();
            }

            return _settings;
        }

        private static Settings LoadSettings()
        {
            var settings = new Settings();
            // With no file yet, the whole folder chain is created and the defaults are written and
            // returned.
            if (!File.Exists(_fileName))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
                string json = JsonConvert.SerializeObject(settings, Formatting.Indented);

                using (StreamWriter outputFile = new StreamWriter(_fileName))
                {
                    outputFile.WriteLine(json);
                }
            }
            else
            {
                using (StreamReader reader = new StreamReader(_fileName))
                {
                    // Properties missing from the JSON keep their initializer defaults, because
                    // Newtonsoft constructs Settings before filling it.
                    settings = JsonConvert.DeserializeObject<Settings>(reader.ReadToEnd());
                }

                // Writing back in indented form adds any properties that were absent from the
                // file.
                using (StreamWriter outputFile = new StreamWriter(_fileName))
                {
                    outputFile.WriteLine(JsonConvert.SerializeObject(settings, Formatting.Indented));
                }
            }
            return settings;
        }
    }
}
