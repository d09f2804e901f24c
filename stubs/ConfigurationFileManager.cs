// Stand-in for the host program's configuration-file manager: keeps macros in plain configuration
// files, one "NAME = value" a line, lines starting with '#' being comments.
using System.IO;
using System.Collections.Generic;

namespace Bentley.Plant.Core.ConfigManager
{
    public class ConfigurationFileManager
    {
        public ConfigurationFileManager()
        {
        }

        /// <summary>
        /// Sets name to value in cfgFile: replaces the line that defines it or appends one, creating
        /// the file when missing; 0 when done.
        /// </summary>
        public int SetConfigurationVariable(string cfgFile, string name, string value)
        {
            List<string>    lines   = File.Exists(cfgFile) ? new List<string>(File.ReadAllLines(cfgFile)) : new List<string>();
            string          line    = string.Format("{0} = {1}", name, value);
            int             index   = lines.FindIndex(l => Defines(l, name));

            if (index < 0)
                lines.Add(line);
            else
                lines[index] = line;

            File.WriteAllLines(cfgFile, lines);
            return 0;
        }

        /// <summary>
        /// The value of name in cfgFile as written, or null when the file or the definition is
        /// missing.
        /// </summary>
        public string GetConfigurationVariable(string cfgFile, string name)
        {
            if (!File.Exists(cfgFile))
                return null;

            foreach (string line in File.ReadAllLines(cfgFile))
            {
                if (Defines(line, name))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return null;
        }

        /// <summary>
        /// Removes the lines that define name from cfgFile; a missing file is left alone. 0 when done.
        /// </summary>
        public int RemoveConfigurationVariable(string cfgFile, string name)
        {
            if (File.Exists(cfgFile))
            {
                List<string>    lines   = new List<string>(File.ReadAllLines(cfgFile));

                lines.RemoveAll(l => Defines(l, name));
                File.WriteAllLines(cfgFile, lines);
            }
            return 0;
        }

        private static bool Defines(string line, string name)
        {
            string  trimmed = line.Trim();
            int     equals  = trimmed.IndexOf('=');

            return !trimmed.StartsWith("#") && equals > 0 && trimmed.Substring(0, equals).Trim() == name;
        }
    }
}
