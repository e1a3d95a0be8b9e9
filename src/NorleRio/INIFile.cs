using System;
using System.Collections.Generic;
using System.IO;

namespace NorleRio
    {
    /// <summary>
    /// A Windows .ini file, read and written anew on each call; sections and keys ignore case.
    /// </summary>
    public class INIFile
        {
        private string path;

        public INIFile(string path)
            {
            this.path = path;
            }

        /// <summary>
        /// The key's value, or "" when the file, the section or the key is missing.
        /// </summary>
        public string Read(string section, string key)
            {
            List<string> lines = this.Lines();
            int end;
            int at = this.Find(lines, section, key, out end);
            return at < 0 ? string.Empty : lines[at].Substring(lines[at].IndexOf('=') + 1).Trim();
            }

        /// <summary>
        /// Sets the key's value, adding the key, the section or the file where missing.
        /// </summary>
        public void Write(string section, string key, string value)
            {
            List<string> lines = this.Lines();
            int end;
            int at = this.Find(lines, section, key, out end);
            string line = key + "=" + value;
            if (at >= 0)
                {
                lines[at] = line;
                }
            else if (end >= 0)
                {
                lines.Insert(end, line);
                }
            else
                {
                lines.Add("[" + section + "]");
                lines.Add(line);
                }

            File.WriteAllLines(this.path, lines);
            }

        private List<string> Lines()
            {
            return File.Exists(this.path) ? new List<string>(File.ReadAllLines(this.path)) : new List<string>();
            }

        // the key's line or -1; end is where a new key of the section goes, -1 when there is no section
        private int Find(List<string> lines, string section, string key, out int end)
            {
            end = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
                {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                    {
                    inSection = string.Equals(line.Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase);
                    }
                else if (inSection && line.IndexOf('=') > 0 && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                    return i;
                    }

                if (inSection && line.Length > 0)
                    {
                    end = i + 1;
                    }
                }

            return -1;
            }
        }
    }
