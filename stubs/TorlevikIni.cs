// Stand-in for the TorlevikIni library: reads an INI file in managed code, so that it runs under Mono.

using System;
using System.IO;

namespace TorlevikIni
{
    public class IniFile
    {
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        // The value of key in section, "" for a missing file, section or key; names match in any case.
        public string IniReadValue(string section, string key)
        {
            if(!File.Exists(_path)) return "";

            bool inSection = false;
            foreach(string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                if(line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                int equals = line.IndexOf('=');
                if(inSection && equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return "";
        }
    }
}
