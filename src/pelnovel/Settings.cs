using System.Collections.Generic;
using System.IO;

namespace pelnovel
{
    /// <summary>
    /// Settings kept in a text file of "key=value" lines
    /// </summary>
    public class Settings
    {
        private const char SEPARATOR = '=';

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public Settings(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; set; }

        /// <summary>
        /// Forgets the values read before and reads the file when it exists
        /// </summary>
        public void Open()
        {
            // The values are cleared first, so a missing file leaves nothing from an earlier Open.
            values.Clear();
            if (!File.Exists(FileName))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(FileName))
            {
                int index = line.IndexOf(SEPARATOR);
                // Each line is split at the first '=', so "a=b=c" gives key "a" and value "b=c".
                // Lines without '=' or with an empty key are skipped. Keys are not trimmed, and a
                // later line with the same key wins.
                if (index > 0)
                {
                    values[line.Substring(0, index)] = line.Substring(index + 1);
                }
            }
        }

        /// <summary>
        /// Value of the key, or the default value when the key is not set
        /// </summary>
        public string Read(string key, string defaultValue)
        {
            string value;
            if (values.TryGetValue(key, out value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Sets the value of the key; Save writes it to the file
        /// </summary>
        public void Write(string key, string value)
        {
            values[key] = value;
        }

        /// <summary>
        /// Writes all values to the file
        /// </summary>
        public void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values)
            {
                lines.Add(pair.Key + SEPARATOR + pair.Value);
            }

            // This replaces the whole file, so lines that Open skipped are not written back.
            File.WriteAllLines(FileName, lines);
        }
    }
}
