/*
 * Records which downloaded enclosures have been seen, keyed by the hash code of their local file
 * path and stamped with the time they were added. The table is shared by all callers and loaded
 * lazily from a binary file under the install folder on first access through History. Each add,
 * remove or clear marks it modified, and SaveHistory writes it only when that flag is set, going
 * through a temporary file before replacing the real one.
 */
using System;
using System.IO;
using System.Collections.Generic;
using symenia.Mobile.EvviDor.FeedCore;

namespace symenia.Mobile.EvviDor.Objects.RSS
{
    public class EnclosureDownloadHistory
    {
        /// <summary>
        /// Maps a path's hash code to the DateTime.Now tick count at which it was added.
        /// </summary>
        static Dictionary<int, long> m_history;
        /// <summary>
        /// Set by every change method and checked by SaveHistory.
        /// </summary>
        static bool m_modified;

        static Dictionary<int, long> History
        {
            get
            {
                // The file is read only on first access, so the public methods never see a null
                // table.
                if (m_history == null)
                    LoadHistory();
                return m_history;
            }
        }

        public static bool HasEntryFor(string enclosurePath)
        {
            // Only the path's hash code is stored, so lookups compare hash codes and never the
            // path text itself.
            return History.ContainsKey(enclosurePath.GetHashCode());
        }

        public static void AddEnclosure(string enclosurePath)
        {
            // Indexer assignment means re-adding a path replaces its timestamp instead of
            // throwing.
            History[enclosurePath.GetHashCode()] = DateTime.Now.Ticks;
            m_modified = true;
        }

        public static void RemoveEnclosure(string enclosurePath)
        {
            if(HasEntryFor(enclosurePath))
                History.Remove(enclosurePath.GetHashCode());
            m_modified = true;
        }

        public static void ClearHistory()
        {
            History.Clear();
            m_modified = true;
        }

        static void LoadHistory()
        {
            FileStream fileStream = null;

            m_history = new Dictionary<int, long>();

            if (File.Exists(Configuration.EnclosureDownloadHistoryFilePath))
            {
                try
                {
                    fileStream = File.OpenRead(Configuration.EnclosureDownloadHistoryFilePath);
                    BinaryReader br = new BinaryReader(fileStream); 
                    // Each record is 12 bytes: a 4-byte hash followed by an 8-byte timestamp. A
                    // later record with the same hash overwrites an earlier one, and on a read
                    // failure the records read so far remain.
                    while (fileStream.Position < fileStream.Length)
                    {
                        int hashCode;
                        long timeStamp;
                        hashCode = br.ReadInt32();
                        timeStamp = br.ReadInt64();
                        m_history[hashCode] = timeStamp;
                    }
                    fileStream.Close();
                }
                catch (Exception e)
                {
                    CoreHelper.WriteLogEntry("Unable to load download history. Reason: " + e.Message);
                }
                finally
                {
                    if (fileStream != null)
                        fileStream.Close();
                }
            }
            // The freshly loaded table counts as unchanged, so saving right away writes nothing.
            m_modified = false;
        }

        public static void SaveHistory()
        {
            if (!m_modified)
                return;

            lock (m_history)
            {
                CoreHelper.WriteTraceEntry("Saving Download History...");
                string tempFileName = Configuration.EnclosureDownloadHistoryFilePath + ".tmp";
                FileStream fileStream = null;
                try
                {
                    // If writing the temporary file fails, the method returns before the copy,
                    // leaving the existing history file as it was.
                    fileStream = File.Create(tempFileName);
                    BinaryWriter bw = new BinaryWriter(fileStream);
                    foreach (KeyValuePair<int, long> entry in History)
                    {
                        bw.Write(entry.Key);
                        bw.Write(entry.Value);
                    }
                    fileStream.Close();
                }
                catch (Exception e)
                {
                    CoreHelper.WriteLogEntry("Unable to save download history. Reason: " + e.Message);
                    return;
                }
                finally
                {
                    if (fileStream != null)
                        fileStream.Close();
                }
                try
                {
                    File.Copy(tempFileName, Configuration.EnclosureDownloadHistoryFilePath, true);
                    File.Delete(tempFileName);
                }
                catch (Exception e)
                {
                    CoreHelper.WriteLogEntry("Unable to copy download history! " + e.Message);
                }
            }
        }


        public static void AddAllEnclosures(RssFeed feed)
        {
            // Each item is keyed by its enclosure's LocalFileName, and items without an enclosure
            // are skipped.
            foreach (RssFeedItem item in feed.Items)
                if (item.Enclosure != null)
                    AddEnclosure(item.Enclosure.LocalFileName);
        }

        public static void RemoveAllEnclosures(RssFeed feed)
        {
            foreach (RssFeedItem item in feed.Items)
                if (item.Enclosure != null)
                    RemoveEnclosure(item.Enclosure.LocalFileName);
        }

    }
}
