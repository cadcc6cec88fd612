// Stand-in for CSharp.Toolkit's ConfigSettings (the library is not served by any registry): typed
// reads and writes of one INI file ("[section]" lines, then "key=value" lines; ';' or '#' start a
// comment). The file is read on each call, so changes made meanwhile are seen.
namespace CSharp.Toolkit.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;

    public class ConfigSettings
    {
        private readonly string _path;

        public ConfigSettings(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The value of the key, or the default when the file, section or key is missing or the
        /// text does not convert to T.
        /// </summary>
        public T Read<T>(string section, string key, T defaultValue)
        {
            var text = ReadText(section, key);
            if (text == null)
                return defaultValue;
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The enum member named by the key (case ignored), or the default.
        /// </summary>
        public T ReadEnum<T>(string section, string key, T defaultValue)
        {
            var text = ReadText(section, key);
            if (text == null)
                return defaultValue;
            try
            {
                return (T)Enum.Parse(typeof(T), text, true);
            }
            catch (ArgumentException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Sets the key, adding the section and key where missing, and saves the file.
        /// </summary>
        public void Write<T>(string section, string key, T value)
        {
            var lines = File.Exists(_path) ? new List<string>(File.ReadAllLines(_path)) : new List<string>();
            var text = string.Format("{0}={1}", key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            var sectionStart = -1;
            var sectionEnd = lines.Count;
            for (var i = 0; i < lines.Count; i++)
            {
                string name;
                if (IsSection(lines[i], out name))
                {
                    if (sectionStart >= 0)
                    {
                        sectionEnd = i;
                        break;
                    }
                    if (string.Equals(name, section, StringComparison.OrdinalIgnoreCase))
                        sectionStart = i;
                }
                else if (sectionStart >= 0 && IsKey(lines[i], key))
                {
                    lines[i] = text;
                    Save(lines);
                    return;
                }
            }
            if (sectionStart < 0)
            {
                lines.Add(string.Format("[{0}]", section));
                lines.Add(text);
            }
            else
            {
                lines.Insert(sectionEnd, text);
            }
            Save(lines);
        }

        private string ReadText(string section, string key)
        {
            if (!File.Exists(_path))
                return null;
            var inSection = false;
            foreach (var line in File.ReadAllLines(_path))
            {
                string name;
                if (IsSection(line, out name))
                    inSection = string.Equals(name, section, StringComparison.OrdinalIgnoreCase);
                else if (inSection && IsKey(line, key))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return null;
        }

        private static bool IsSection(string line, out string name)
        {
            var trimmed = line.Trim();
            name = trimmed.Length > 1 && trimmed[0] == '[' && trimmed[trimmed.Length - 1] == ']' ? trimmed.Substring(1, trimmed.Length - 2).Trim() : null;
            return name != null;
        }

        private static bool IsKey(string line, string key)
        {
            var trimmed = line.TrimStart();
            if (trimmed.StartsWith(";") || trimmed.StartsWith("#"))
                return false;
            var index = trimmed.IndexOf('=');
            return index > 0 && string.Equals(trimmed.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }

        private void Save(List<string> lines)
        {
            var folder = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            File.WriteAllLines(_path, lines);
        }
    }
}
