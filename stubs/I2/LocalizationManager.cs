// Stand-in for the I2 Localization package: LocalizationManager answers term translations
// from the game's terms file, Terms.csv (a plain "Key,English" CSV copied next to the running
// assembly), loaded once on first use. A missing term answers null, as the real one does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public const string TermsFileName = "Terms.csv";

        private static readonly Lazy<Dictionary<string, string>> s_terms =
            new Lazy<Dictionary<string, string>>(LoadTerms, true);

        private static string s_currentLanguageCode = "en";

        /// <summary>
        /// The only language the terms file holds is English.
        /// </summary>
        public static string CurrentLanguageCode
        {
            get
            {
                return s_currentLanguageCode;
            }
            set
            {
                s_currentLanguageCode = value;
            }
        }

        /// <summary>
        /// The English text of the term, or null when the term is missing (or has no text).
        /// </summary>
        public static string GetTermTranslation(string Term)
        {
            if (string.IsNullOrEmpty(Term))
            {
                return null;
            }
            string translation;
            if (s_terms.Value.TryGetValue(Term, out translation))
            {
                return translation;
            }
            return null;
        }

        private static Dictionary<string, string> LoadTerms()
        {
            Dictionary<string, string> terms = new Dictionary<string, string>(StringComparer.Ordinal);
            string path = Path.Combine(AppContext.BaseDirectory, TermsFileName);
            if (!File.Exists(path))
            {
                Debug.LogWarning("I2 stand-in: terms file not found at " + path + "; every term answers null.");
                return terms;
            }

            List<List<string>> records = ParseCsv(File.ReadAllText(path, Encoding.UTF8));
            for (int i = 0; i < records.Count; i++)
            {
                List<string> record = records[i];
                if (record.Count == 0)
                {
                    continue;
                }
                string key = record[0].Trim();
                if (i == 0 && string.Equals(key, "Key", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (key.Length == 0)
                {
                    continue;
                }
                string english = record.Count > 1 ? record[1] : null;
                if (string.IsNullOrEmpty(english))
                {
                    continue;
                }
                terms[key] = english;
            }
            return terms;
        }

        /// <summary>
        /// RFC 4180 style: fields separated by commas, records by line ends; a quoted field may
        /// hold commas, line ends and "" for a quote. Blank lines give no record.
        /// </summary>
        private static List<List<string>> ParseCsv(string text)
        {
            List<List<string>> records = new List<List<string>>();
            List<string> record = new List<string>();
            StringBuilder field = new StringBuilder();
            bool inQuotes = false;
            bool fieldStarted = false;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i += 2;
                            continue;
                        }
                        inQuotes = false;
                    }
                    else if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        // A line end inside quotes is kept as a plain '\n'.
                        field.Append('\n');
                        i += 2;
                        continue;
                    }
                    else
                    {
                        field.Append(c);
                    }
                    i++;
                    continue;
                }

                if (c == '"')
                {
                    inQuotes = true;
                    fieldStarted = true;
                }
                else if (c == ',')
                {
                    record.Add(field.ToString());
                    field.Clear();
                    fieldStarted = true;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (fieldStarted || field.Length > 0 || record.Count > 0)
                    {
                        record.Add(field.ToString());
                        records.Add(record);
                        record = new List<string>();
                    }
                    field.Clear();
                    fieldStarted = false;
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                }
                else
                {
                    field.Append(c);
                    fieldStarted = true;
                }
                i++;
            }
            if (fieldStarted || field.Length > 0 || record.Count > 0)
            {
                record.Add(field.ToString());
                records.Add(record);
            }
            return records;
        }
    }
}
