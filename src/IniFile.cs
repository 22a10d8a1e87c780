using System;
using System.Collections.Generic;
using System.IO;

namespace SelveFen
{
    /// <summary>
    /// Reads and writes a Windows profile file ([Section] headers and Key=Value lines) in
    /// managed code. Section and key names match without regard to case.
    /// </summary>
    public class IniFile
    {
        private readonly string FilePath;

        public IniFile(string FilePath)
        {
            this.FilePath = FilePath;
        }

        private List<string> ReadLines()
        {
            if (!File.Exists(FilePath))
            {
                return new List<string>();
            }

            return new List<string>(File.ReadAllLines(FilePath));
        }

        private static string SectionName(string Line)
        {
            string Trimmed = Line.Trim();
            if (Trimmed.StartsWith("[") && Trimmed.EndsWith("]"))
            {
                return Trimmed.Substring(1, Trimmed.Length - 2).Trim();
            }

            return null;
        }

        /// <summary>
        /// Finds the section's header line and the line of the key within it (-1 where
        /// missing). SectionEnd is the index after the section's last key line.
        /// </summary>
        private static void Find(List<string> Lines, string Section, string Key, out int SectionLine, out int KeyLine, out int SectionEnd)
        {
            SectionLine = -1;
            KeyLine = -1;
            SectionEnd = -1;
            for (int i = 0; i < Lines.Count; i++)
            {
                string Name = SectionName(Lines[i]);
                if (Name != null)
                {
                    if (SectionLine >= 0)
                    {
                        return;
                    }

                    if (string.Equals(Name, Section, StringComparison.OrdinalIgnoreCase))
                    {
                        SectionLine = i;
                        SectionEnd = i + 1;
                    }
                }
                else if (SectionLine >= 0 && Lines[i].IndexOf('=') > 0)
                {
                    SectionEnd = i + 1;
                    if (KeyLine < 0 && string.Equals(Lines[i].Substring(0, Lines[i].IndexOf('=')).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        KeyLine = i;
                    }
                }
            }
        }

        public string GetString(string Section, string Key, string DefaultValue)
        {
            var Lines = ReadLines();
            Find(Lines, Section, Key, out _, out int KeyLine, out _);
            if (KeyLine < 0)
            {
                return DefaultValue;
            }

            return Lines[KeyLine].Substring(Lines[KeyLine].IndexOf('=') + 1).Trim();
        }

        public int GetInteger(string Section, string Key, int DefaultValue)
        {
            if (int.TryParse(GetString(Section, Key, ""), out int Value))
            {
                return Value;
            }

            return DefaultValue;
        }

        /// <summary>
        /// Sets the key, adding the file, section or key where missing and keeping every other
        /// line as it is.
        /// </summary>
        public void WriteString(string Section, string Key, string Value)
        {
            var Lines = ReadLines();
            Find(Lines, Section, Key, out int SectionLine, out int KeyLine, out int SectionEnd);
            if (KeyLine >= 0)
            {
                Lines[KeyLine] = Key + "=" + Value;
            }
            else if (SectionLine >= 0)
            {
                Lines.Insert(SectionEnd, Key + "=" + Value);
            }
            else
            {
                Lines.Add("[" + Section + "]");
                Lines.Add(Key + "=" + Value);
            }

            File.WriteAllLines(FilePath, Lines);
        }
    }
}
