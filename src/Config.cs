/*
 * Keeps settings in a string dictionary that is loaded from the file on the first Get or Set. Set
 * changes only memory; SaveAll rewrites the whole file from the dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Larper64
{
    /// <summary>
    /// Settings kept between runs as key=value lines in config.ini in the current working directory.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// The name is relative, so it resolves against the current directory at the first read and
        /// again at each save.
        /// </summary>
        private const string FileName = "config.ini";

        private static Dictionary<string, string> values;

        public static string Get(string key, string defaultValue)
        {
            string value;
            return Config.Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            Config.Values[key] = value;
        }

        public static void SaveAll()
        {
            // Overwrites the file with every pair, one per line, in the dictionary's enumeration
            // order.
            File.WriteAllLines(FileName, Config.Values.Select(pair => pair.Key + "=" + pair.Value));
        }

        /// <summary>
        /// The file is read at first use. A line without '=' is skipped.
        /// </summary>
        private static Dictionary<string, string> Values
        {
            get
            {
                if (Config.values == null)
                {
                    Config.values = new Dictionary<string, string>();
                    if (File.Exists(FileName))
                    {
                        foreach (string line in File.ReadAllLines(FileName))
                        {
                            int split = line.IndexOf('=');
                            // Also skips a line that starts with '=', since it would give an empty
                            // key. The value keeps any later '=', so "a=b=c" gives key "a" and
                            // value "b=c". A repeated key keeps its last value.
                            if (split > 0)
                            {
                                Config.values[line.Substring(0, split)] = line.Substring(split + 1);
                            }
                        }
                    }
                }
                return Config.values;
            }
        }
    }
}
