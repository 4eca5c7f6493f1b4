// Stand-in for the I2 Localization store asset (I2.Loc): the current language and the script terms, read from Resources/I2Languages.csv.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static List<string> _languages;
        private static Dictionary<string, string[]> _terms;
        // Until the program sets a language, the first one of the file (Italian) is current.
        private static int _current;

        /// <summary>
        /// The full name, e.g. "English (United Kingdom)". Setting a full name or its first word
        /// ("English") selects that language; a name not in the file leaves it unchanged.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                Load();
                return _languages[_current];
            }
            set
            {
                Load();
                int index = _languages.FindIndex(l => l == value || l.StartsWith(value + " "));
                if (index >= 0)
                {
                    _current = index;
                }
            }
        }

        /// <summary>The term in the current language, null for a term not in the file.</summary>
        public static string GetTranslation(string term)
        {
            Load();
            string[] row;
            return _terms.TryGetValue(term, out row) ? row[_current] : null;
        }

        private static void Load()
        {
            if (_terms != null)
            {
                return;
            }
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "I2Languages.csv");
            using (TextFieldParser parser = new TextFieldParser(path, Encoding.UTF8))
            {
                parser.SetDelimiters(",");
                parser.HasFieldsEnclosedInQuotes = true;
                _languages = parser.ReadFields().Skip(1).ToList();
                _terms = new Dictionary<string, string[]>();
                while (!parser.EndOfData)
                {
                    string[] fields = parser.ReadFields();
                    _terms[fields[0]] = fields.Skip(1).ToArray();
                }
            }
        }
    }

    public static class ScriptLocalization
    {
        public static string Get(string term)
        {
            return LocalizationManager.GetTranslation(term);
        }
    }
}
