// Stand-in for I2 Localization's LocalizationManager (not here): terms looked up in the CSV table Resources/I2Languages (Key, then one column per language).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        public static event OnLocalizeCallback OnLocalizeEvent;

        private const string TablePath = "I2Languages";
        private const string LanguagePrefsKey = "I2 Language";
        private static readonly string[] RightToLeftLanguages = { "Arabic", "Hebrew", "Persian", "Urdu" };

        private static List<string> s_Languages;
        private static Dictionary<string, List<string>> s_Terms;

        // The chosen language is kept in PlayerPrefs as I2 does; the first column is the default.
        public static string CurrentLanguage
        {
            get
            {
                InitializeIfNeeded();
                string saved = GetSupportedLanguage(PlayerPrefs.GetString(LanguagePrefsKey, string.Empty));
                if (saved != null)
                    return saved;
                return s_Languages.Count > 0 ? s_Languages[0] : string.Empty;
            }
            set
            {
                InitializeIfNeeded();
                string supported = GetSupportedLanguage(value);
                if (supported == null || supported == CurrentLanguage)
                    return;
                PlayerPrefs.SetString(LanguagePrefsKey, supported);
                // Only this event is raised; I2 also re-localizes its Localize components when the
                // language changes.
                if (OnLocalizeEvent != null)
                    OnLocalizeEvent();
            }
        }

        public static bool IsRight2Left
        {
            get
            {
                string language = CurrentLanguage;
                foreach (string rtl in RightToLeftLanguages)
                {
                    if (language.StartsWith(rtl, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                return false;
            }
        }

        // The translation of the term in the current language (the default language's text if that cell is empty), null for an unknown term.
        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = false)
        {
            // FixForRTL, maxLineLengthForRTL and ignoreRTLnumbers are ignored here, so
            // right-to-left text comes back as stored; I2 reshapes such text for display when
            // FixForRTL is set and the language is right-to-left.
            InitializeIfNeeded();
            List<string> row;
            if (Term == null || !s_Terms.TryGetValue(Term, out row))
                return null;
            int index = s_Languages.IndexOf(CurrentLanguage);
            string text = index >= 0 && index < row.Count ? row[index] : null;
            if (string.IsNullOrEmpty(text) && row.Count > 0)
                text = row[0];
            return text;
        }

        private static string GetSupportedLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
                return null;
            foreach (string supported in s_Languages)
            {
                if (string.Equals(supported, language, StringComparison.OrdinalIgnoreCase))
                    return supported;
            }
            return null;
        }

        private static void InitializeIfNeeded()
        {
            if (s_Terms != null)
                return;
            s_Languages = new List<string>();
            s_Terms = new Dictionary<string, List<string>>();

            TextAsset asset = Resources.Load<TextAsset>(TablePath);
            if (asset == null)
            {
                Debug.LogError("I2 Localization: no table Resources/" + TablePath);
                return;
            }
            List<List<string>> rows = ParseCsv(asset.text);
            if (rows.Count == 0)
                return;
            for (int i = 1; i < rows[0].Count; i++)
                s_Languages.Add(rows[0][i].Trim());
            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
                    continue;
                s_Terms[row[0].Trim()] = row.GetRange(1, row.Count - 1);
            }
        }

        // RFC 4180: comma separated, fields may be quoted, "" is a quote inside a quoted field, quoted fields may hold line breaks.
        private static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            bool fieldStarted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                    fieldStarted = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Length = 0;
                    fieldStarted = true;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    if (fieldStarted || field.Length > 0 || row.Count > 0)
                    {
                        row.Add(field.ToString());
                        rows.Add(row);
                    }
                    row = new List<string>();
                    field.Length = 0;
                    fieldStarted = false;
                }
                else
                {
                    field.Append(c);
                    fieldStarted = true;
                }
            }
            if (fieldStarted || field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
