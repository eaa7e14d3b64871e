// Stands in for the TigerForge EasyFileSave library: a real save file of named int and bool values,
// one "key=type:value" line each, in the game's data folder (which the host can point elsewhere).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace TigerForge
{
    public class EasyFileSave
    {
        internal static string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "game");
        private readonly string path;
        private readonly Dictionary<string, string> added = new Dictionary<string, string>();
        private readonly Dictionary<string, string> loaded = new Dictionary<string, string>();

        public EasyFileSave(string name)
        {
            this.path = Path.Combine(folder, name + ".dat");
        }

        public void Add(string key, int value)
        {
            this.added[key] = "i:" + value.ToString(CultureInfo.InvariantCulture);
        }

        public void Add(string key, bool value)
        {
            this.added[key] = "b:" + (value ? "1" : "0");
        }

        /// <summary>Writes every value added since the last save.</summary>
        public bool Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.path));
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> entry in this.added)
            {
                lines.Add(entry.Key + "=" + entry.Value);
            }
            File.WriteAllLines(this.path, lines);
            this.added.Clear();
            return true;
        }

        /// <summary>Reads the file; false when there is none.</summary>
        public bool Load()
        {
            if (!this.FileExists())
            {
                return false;
            }
            foreach (string line in File.ReadAllLines(this.path))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                {
                    this.loaded[line.Substring(0, split)] = line.Substring(split + 1);
                }
            }
            return true;
        }

        public int GetInt(string key, int defaultValue)
        {
            return this.loaded.TryGetValue(key, out string value) && value.StartsWith("i:")
                && int.TryParse(value.Substring(2), NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) ? number : defaultValue;
        }

        public bool GetBool(string key, bool defaultValue)
        {
            return this.loaded.TryGetValue(key, out string value) && value.StartsWith("b:") ? value == "b:1" : defaultValue;
        }

        public void Dispose()
        {
            this.loaded.Clear();
        }

        public void Delete()
        {
            if (this.FileExists())
            {
                File.Delete(this.path);
            }
        }

        public bool FileExists()
        {
            return File.Exists(this.path);
        }
    }
}
