// Stand-in for I2.Loc.LocalizationManager (I2 Localization): see README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    // The terms come from <streamingAssetsPath>/I2Languages.csv when it is there: a header row
    // "Key,English,French,..." then one row a term. Read once, on first use (again if the path changes).
    public static class LocalizationManager
    {
        static string sLoadedPath;
        static string[] sLanguages = new string[0];
        static Dictionary<string, string[]> sTerms = new Dictionary<string, string[]>();

        /// <summary>
        /// A plain property in this stub, whereas in I2 Localization setting it also switches the
        /// language and relocalizes the scene's Localize components.
        /// </summary>
        public static string CurrentLanguage { get; set; } = "English";

        // null for a term the file lacks, or that has no text in the current language.
        public static string GetTermTranslation(string Term)
        {
            LoadTerms();
            string[] row;
            if (Term == null || !sTerms.TryGetValue(Term, out row))
            {
                return null;
            }
            int column = Array.FindIndex(sLanguages, l => string.Equals(l, CurrentLanguage, StringComparison.OrdinalIgnoreCase));
            if (column < 1)
            {
                column = 1;
            }
            return column < row.Length && row[column].Length > 0 ? row[column] : null;
        }

        static void LoadTerms()
        {
            // I2 Localization takes its terms from LanguageSource assets (the I2Languages
            // resource); this stub reads a CSV file from StreamingAssets instead.
            string path = Path.Combine(Application.streamingAssetsPath, "I2Languages.csv");
            if (path == sLoadedPath)
            {
                return;
            }
            sLoadedPath = path;
            sLanguages = new string[0];
            sTerms = new Dictionary<string, string[]>();
            if (!File.Exists(path))
            {
                return;
            }
            List<string[]> rows = ParseCsv(File.ReadAllText(path));
            if (rows.Count == 0)
            {
                return;
            }
            sLanguages = rows[0];
            for (int i = 1; i < rows.Count; i++)
            {
                if (rows[i][0].Length > 0)
                {
                    sTerms[rows[i][0]] = rows[i];
                }
            }
        }

        // Comma-separated; a field in double quotes may hold commas, line breaks and "" for a quote.
        static List<string[]> ParseCsv(string text)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"')
                    {
                        field.Append(c);
                    }
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row.ToArray());
                    row.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row.ToArray());
            }
            return rows;
        }
    }
}
