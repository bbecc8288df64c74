// Replacement of the localization library: a plain singleton reading one key=value text file per language.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SmartLocalization
{
    public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

    public class LanguageManager
    {
        private static LanguageManager instance;

        private Dictionary<string, string> texts = new Dictionary<string, string>();

        public event ChangeLanguageEventHandler OnChangeLanguage;

        public static LanguageManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LanguageManager();
                }
                return instance;
            }
        }

        // Nothing to do: this plain object is not part of any scene, so it already outlives scene loads.
        public static void SetDontDestroyOnLoad()
        {
        }

        /// <summary>
        /// Loads Resources/Localization/CODE.txt beside the program, then raises OnChangeLanguage.
        /// A missing file throws FileNotFoundException and leaves the current language as it was.
        /// </summary>
        public void ChangeLanguage(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
            {
                throw new ArgumentException("A language code is required.", "languageCode");
            }
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", languageCode + ".txt");
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("No localization file for language '" + languageCode + "'.", path);
            }
            Dictionary<string, string> loaded = Parse(File.ReadAllLines(path, Encoding.UTF8));
            texts = loaded;
            ChangeLanguageEventHandler handler = OnChangeLanguage;
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>The text of the key in the loaded language, or null when it has none.</summary>
        public string GetTextValue(string key)
        {
            if (key == null)
            {
                return null;
            }
            string value;
            return texts.TryGetValue(key, out value) ? value : null;
        }

        // One "key=value" a line, the value running to the end of the line; "\n" in a value is a
        // line break. Blank lines, lines starting with # and lines without '=' are skipped; a key
        // given twice keeps its last value.
        private static Dictionary<string, string> Parse(string[] lines)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string line in lines)
            {
                string trimmed = line.TrimStart();
                if (trimmed.Length == 0 || trimmed[0] == '#')
                {
                    continue;
                }
                int eq = trimmed.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                string key = trimmed.Substring(0, eq).Trim();
                if (key.Length == 0)
                {
                    continue;
                }
                result[key] = trimmed.Substring(eq + 1).Replace("\\n", "\n");
            }
            return result;
        }
    }
}
