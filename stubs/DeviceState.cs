/*
 * Stand-in support: the folder where the device stand-ins keep the device's state (battery,
 * notification table, live message windows, power and radio states), so that another process,
 * the native stand-in (coredll.c) and a later run read what was done. DEVICE_STATE_DIR names it;
 * by default it is ~/.device-stand-in. Each file holds "key=value" lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DeviceStubs
{
    public static class DeviceState
    {
        public static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("DEVICE_STATE_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", ".device-stand-in");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static List<KeyValuePair<string, string>> Read(string file)
        {
            List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
            string path = Path.Combine(Folder, file);
            if (!File.Exists(path))
                return entries;
            foreach (string line in ReadLines(path))
            {
                int sep = line.IndexOf('=');
                if (sep > 0)
                    entries.Add(new KeyValuePair<string, string>(line.Substring(0, sep), line.Substring(sep + 1)));
            }
            return entries;
        }

        public static string Get(string file, string key, string fallback)
        {
            foreach (KeyValuePair<string, string> entry in Read(file))
                if (entry.Key == key)
                    return entry.Value;
            return fallback;
        }

        /// <summary>
        /// Sets key to value (a null value removes the key) and writes the file back.
        /// </summary>
        public static void Set(string file, string key, string value)
        {
            List<KeyValuePair<string, string>> entries = Read(file);
            entries.RemoveAll(delegate(KeyValuePair<string, string> e) { return e.Key == key; });
            if (value != null)
                entries.Add(new KeyValuePair<string, string>(key, value));
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> entry in entries)
                lines.Add(entry.Key + "=" + entry.Value);
            File.WriteAllLines(Path.Combine(Folder, file), lines.ToArray());
        }

        private static string[] ReadLines(string path)
        {
            for (int i = 0; ; i++)
            {
                try { return File.ReadAllLines(path); }
                catch (IOException) { if (i > 20) throw; Thread.Sleep(10); }
            }
        }
    }
}
