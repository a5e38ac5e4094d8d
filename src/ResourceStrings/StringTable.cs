using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace ResourceStrings
{
    /// <summary>
    /// The program's texts, read once from the StringTable.txt data file that ships inside the program:
    /// one line per offset, the offset, a tab and the text (with \n, \t and \\ escapes).
    /// </summary>
    internal static class StringTable
    {
        private static Dictionary<int, string> texts;

        internal static void MakeReady()
        {
            if (texts != null)
                return;
            var table = new Dictionary<int, string>();
            using (var reader = new StreamReader(typeof(StringTable).Assembly.GetManifestResourceStream("ResourceStrings.StringTable.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0)
                        table[int.Parse(line.Substring(0, tab))] = Regex.Unescape(line.Substring(tab + 1));
                }
            }
            texts = table;
        }

        internal static string GetString(int offset)
        {
            if (texts == null)
                throw new InvalidOperationException("The string table is not ready.");
            return texts[offset];
        }
    }
}
