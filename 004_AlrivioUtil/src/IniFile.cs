/*
 * Keeps key=value settings from a file in the user's local application data folder as an in-memory
 * dictionary. Reads go through loadIfNeeded, which checks the file at most once a minute and
 * reloads it only when its write time is newer than the last one loaded. Set and ClearByPrefix
 * change only the in-memory copy until it is saved, and a later reload replaces any unsaved
 * changes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Alrivio.Util {
public class IniFile {

    private string configPath;
    private Dictionary<string, string> config = new Dictionary<string, string>();
    private DateTime configLoadedDate = new DateTime(0);
    private DateTime lastKnownWriteDate = new DateTime(0);

    public IniFile(string filename) {
        configPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), filename);
        loadIfNeeded();
    }

    public DateTime LoadedUtcDate {
        get {
            return configLoadedDate;
        }
    }

    public string ConfigFilePath {
        get {
            return configPath;
        }
    }

    private void loadIfNeeded() {

        // Throttled at one minute checks for new config
        if (configLoadedDate.AddMinutes(1.0D) > DateTime.UtcNow) {
            return;
        }

        DateTime lastWritedt = File.GetLastWriteTime(configPath);
        
        // if it hasn't been modified since the last time it was opened, don't reload it
        if (lastWritedt <= lastKnownWriteDate) {
            configLoadedDate = DateTime.UtcNow;
            return;
        }

        try {
            StreamReader sr = new StreamReader(configPath);
            Dictionary<string, string> loaded = new Dictionary<string, string>();

            while (!sr.EndOfStream) {
                string line = sr.ReadLine();
                // Comment lines start with "//" after trimming. Lines with no '=', or with '=' as
                // the first character, are skipped, and a later duplicate key wins; "a = b=c"
                // gives key "a" with value "b=c".
                if (line.Trim().StartsWith("//")) {
                    continue;
                }

                int eqPos = line.IndexOf('=');
                if (eqPos > 0) {
                    string key = line.Substring(0, eqPos).Trim();
                    string value = line.Substring(eqPos + 1).Trim();
                    loaded[key] = value;
                }
            }
            sr.Close();

            // The old values are replaced only after the whole file has been read, so a read
            // failure, including a missing file, keeps the previous settings.
            config.Clear();
            foreach (KeyValuePair<string, string> entry in loaded) {
                config[entry.Key] = entry.Value;
            }
            lastKnownWriteDate = lastWritedt;
        }
        catch {
            // ignore
        }
    }

    public string GetString(string key) {
        // The lock keeps a reload from running while another thread reads through these getters.
        lock (config) {
            loadIfNeeded();

            if (!config.ContainsKey(key)) {
                // A missing key and a null value both give an empty string, never null.
                return "";
            }

            String s = config[key];
            if (s == null) {
                return "";
            }

            return s;
        }
    }

    public int GetInt(string key, int defaultValue) {
        lock (config) {
            loadIfNeeded();

            if (!config.ContainsKey(key)) {
                return defaultValue;
            }

            int i;
            // A value that is not a valid Int32, such as "12x" or "", gives the default.
            if (Int32.TryParse(config[key], out i)) {
                return i;
            }

            return defaultValue;
        }
    }

    public void Set(string key, string value) {
        config[key] = value;
    }

    public void Set(string key, int value) {
        config[key] = value.ToString();
    }

    /// <summary>
    /// Writes each entry as key=value in dictionary order, so comment lines and skipped lines from
    /// the loaded file are not kept.
    /// </summary>
    public void SaveConfigFileAs(string path) {
        StreamWriter sw = new StreamWriter(path);
        foreach (String key in config.Keys) {
            sw.WriteLine(key + "=" + config[key]);
        }
        sw.Flush();
        sw.Close();
    }

    public void SaveConfigFile() {
        SaveConfigFileAs(configPath);
    }

    /// <summary>
    /// Matching keys are gathered first because removing from the dictionary while enumerating it
    /// throws.
    /// </summary>
    public void ClearByPrefix(string prefix) {
        List<string> remove = new List<string>();
        foreach (String key in config.Keys) {
            if (key.StartsWith(prefix)) {
                remove.Add(key);
            }
        }
        foreach (string key in remove) {
            config.Remove(key);
        }
    }
}

}
