/*
 * Keeps a process-wide record of which enclosure files were downloaded, keyed by the 32-bit hash
 * of each local path, with the moment of insertion in ticks as the value. The map loads lazily
 * from Configuration.EnclosureDownloadHistoryFilePath on first use through the History property.
 * The add, remove and clear calls change it only in memory, and it reaches disk only when
 * SaveHistory runs while the modified flag is set. The per-feed helpers use each item's enclosure
 * LocalFileName, so the same path must be computed when adding and when later checking or
 * removing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;

namespace symenia.Mobile.EvviDor.FeedCore.RSS {
    /// <summary>
    /// A class to handle enclosure download history.
    /// </summary>
    public class EnclosureDownloadHistory {
        /// <summary>
        /// Set by every change and cleared only by a load or a successful save, so a failed save is
        /// retried on the next call.
        /// </summary>
        static bool m_modified;

        static Dictionary<int, long> m_history = null;
        static Dictionary<int, long> History {
            get {
                if (m_history == null)
                    LoadHistory();

                return m_history;
            }
        }

        public static bool HasEntryFor(string enclosurePath) {
            CoreHelper.WriteTraceEntry(String.Format("Checking download History for: {0} (hash:{1})...", enclosurePath, enclosurePath.GetHashCode()));
            // Only the path's hash is stored and compared, never the path itself.
            bool hasEntry = History.ContainsKey(enclosurePath.GetHashCode());
            CoreHelper.WriteTraceEntry("Has Entry: " + hasEntry);
            return hasEntry;
        }

        public static void AddEnclosure(string enclosurePath) {
            CoreHelper.WriteTraceEntry(String.Format("Inserted download History for: {0} (hash:{1})...", enclosurePath, enclosurePath.GetHashCode()));
            // The indexer is used, not Add, so adding a path again just refreshes its ticks, taken
            // from local time.
            History[enclosurePath.GetHashCode()] = DateTime.Now.Ticks;
            m_modified = true;
        }

        public static void RemoveEnclosure(string enclosurePath) {
            if (HasEntryFor(enclosurePath)) {
                CoreHelper.WriteTraceEntry(String.Format("Deleted download History for: {0} (hash:{1})", enclosurePath, enclosurePath.GetHashCode()));
                History.Remove(enclosurePath.GetHashCode());
            } m_modified = true;
        }

        public static void ClearHistory() {
            History.Clear();
            m_modified = true;
        }

        private static void LoadHistory() {
            FileStream fs = null;
            m_history = new Dictionary<int, long>();
            if (File.Exists(Configuration.EnclosureDownloadHistoryFilePath)) {
                try {
                    fs = File.OpenRead(Configuration.EnclosureDownloadHistoryFilePath);
                    BinaryReader br = new BinaryReader(fs);
                    // Each record is a 4-byte key followed by an 8-byte value, 12 bytes in all, so
                    // a 36-byte file yields three entries. A short tail throws, is logged, and
                    // leaves the entries read so far in place.
                    while (fs.Position < fs.Length) {
                        int key = br.ReadInt32();
                        long value = br.ReadInt64();
                        m_history[key] = value;
                    } fs.Close();
                }
                catch (Exception ex) {
                    CoreHelper.WriteLogEntry("Unable to load download history. Reason: " + ex.Message);
                } finally {
                    if (fs != null) fs.Close();
                }
            }
            m_modified = false;
        }

        public static void SaveHistory() {
            if (!m_modified) return;
            lock (History) {
                CoreHelper.WriteTraceEntry("Saving Download History...");
                // The data goes to a .tmp file first and is copied over the real file only once it
                // is fully written.
                string tmpSaveFile = Configuration.EnclosureDownloadHistoryFilePath + ".tmp";
                FileStream fs = null;
                try {
                    fs = File.Create(tmpSaveFile);
                    BinaryWriter bw = new BinaryWriter(fs);
                    foreach (KeyValuePair<int, long> kp in History) {
                        bw.Write(kp.Key);
                        bw.Write(kp.Value);
                    }
                    fs.Close();
                }
                catch (Exception ex) {
                    CoreHelper.WriteLogEntry("Unable to save download history. Reason: " + ex.Message);
                    return;     // the history file stays as it was
                } finally {
                    if (fs != null) fs.Close();
                }

                try {
                    File.Copy(tmpSaveFile, Configuration.EnclosureDownloadHistoryFilePath, true);
                    // m_modified is cleared only after copy and delete both succeed; if either
                    // fails, the change stays pending for the next save.
                    File.Delete(tmpSaveFile);
                    m_modified = false;
                }
                catch (Exception ex) {
                    CoreHelper.WriteLogEntry("Unable to copy download history! " + ex.Message);
                }
            }
        }

        public static void AddAllEnclosures(RssFeed feed) {
            foreach (RssFeedItem item in feed.Items) {
                if (item.Enclosure != null) {
                    AddEnclosure(item.Enclosure.LocalFileName);
                }
            }
        }

        public static void RemoveAllEnclosuresForFeed(RssFeed feed) {
            foreach (RssFeedItem item in feed.Items) {
                if (item.Enclosure != null) {
                    RemoveEnclosure(item.Enclosure.LocalFileName);
                }
            }
        }
    }
}
