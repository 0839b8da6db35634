/*
 * Keeps a per-feed set of item IDs in a static dictionary that is loaded from a binary file on
 * first access and written back after changes. Mutators lock the dictionary and bump a
 * pending-change counter; once more than five changes are pending, AutoSaveHistory queues
 * SaveHistory on the thread pool. SaveHistory writes a temporary file and copies it over the real
 * one, resetting the counter only when that copy succeeds.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;

namespace symenia.Mobile.EvviDor.FeedCore.RSS
{
    public class ItemReadHistory
    {
        /// <summary>
        /// Null until the first History access runs LoadHistory; it is also the monitor shared by
        /// mutators and SaveHistory.
        /// </summary>
        private static Dictionary<Guid, List<int>> m_history = null;
        /// <summary>
        /// Changes not yet on disk; reset only by a successful save or by a load.
        /// </summary>
        private static int m_modificationChangeCount = 0;

        private static Dictionary<Guid, List<int>> History
        {
            get
            {
                if (m_history == null)
                    LoadHistory();
                return m_history;
            }
        }

        public static bool HasEntryFor(Guid feedID, int itemID)
        {
            return History.ContainsKey(feedID) && History[feedID].Contains(itemID);
        }

        public static void AddItem(Guid feedID, int itemID)
        {
            if (HasEntryFor(feedID, itemID))
                return;

            // Mutators lock the object SaveHistory holds, so no change lands between writing the
            // file and resetting the counter.
            lock (History)
            {
                if (!History.ContainsKey(feedID))
                    History[feedID] = new List<int>();

                History[feedID].Add(itemID);
                MarkModified();
            }
            AutoSaveHistory();
        }

        public static void RemoveItem(Guid feedID, int itemID)
        {
            if (!HasEntryFor(feedID, itemID))
                return;

            lock (History)
            {
                History[feedID].Remove(itemID);
                MarkModified();
            }
            AutoSaveHistory();
        }

        /// <summary>
        /// Like ClearHistory, this only marks the change and leaves saving to a later call.
        /// </summary>
        public static void RemoveAllItemsFor(Guid feedID)
        {
            if (!History.ContainsKey(feedID))
                return;

            lock (History)
            {
                History.Remove(feedID);
                MarkModified();
            }
        }

        public static void ClearHistory()
        {
            lock (History)
            {
                History.Clear();
                MarkModified();
            }
        }

        public static void PurgeOldRecordsForFeed(RssFeed feed)
        {
            if (feed == null)
                throw new ArgumentNullException("feed");

            if (History.ContainsKey(feed.FeedID))
            {
                // Prune old entries
                List<int> pruneIDs = new List<int>();
                // IDs are collected first because RemoveItem changes this list, and changing a
                // List during foreach makes its enumerator throw. Each removal may queue an
                // auto-save.
                foreach (int itemID in History[feed.FeedID])
                {
                    if (feed.GetItemById(itemID) == null)
                        pruneIDs.Add(itemID);
                }
                foreach (int itemID in pruneIDs)
                {
                    RemoveItem(feed.FeedID, itemID);
                }
            }
        }

        public static void SaveHistory()
        {
            if (m_modificationChangeCount == 0)
                return;

            // When another thread holds the lock the save is skipped; the counter stays set, so a
            // later call writes the changes.
            if (!Monitor.TryEnter(m_history))
                return;

        	try
        	{
        		CoreHelper.WriteTraceEntry("Saving Item History...");
        		string tempPath = Configuration.ItemHistoryFilePath + ".tmp";

        		FileStream fs = null;
        		try
        		{
        			fs = File.Create(tempPath);

        			BinaryWriter bw = new BinaryWriter(fs);

        			// One record per ID: the feed's 16 GUID bytes, then the 4-byte ID, so a feed
        			// with 3 items repeats its GUID 3 times.
        			foreach (KeyValuePair<Guid, List<int>> item in History)
        			{
        				foreach (int itemID in item.Value)
        				{
        					bw.Write(item.Key.ToByteArray());
        					bw.Write(itemID);
        				}
        			}

        			fs.Close();
        		}
        		catch (Exception ex)
        		{
        			CoreHelper.WriteLogEntry("Unable to save item history. Reason: " + ex.Message);
        			return;     // the history file stays as it was
        		}
        		finally
        		{
        			if (fs != null)
        				fs.Close();
        		}

        		try
        		{
        			// The real file is replaced only once the temporary file is complete; if the
        			// copy fails the counter is kept, so the next save tries again.
        			File.Copy(tempPath, Configuration.ItemHistoryFilePath, true);
        			File.Delete(tempPath);
        			m_modificationChangeCount = 0;
        		}
        		catch (Exception ex)
        		{
        			CoreHelper.WriteLogEntry("Unable to copy item history! " + ex.Message);
        		}

        	}
			finally
			{
				Monitor.Exit(m_history);
			}
        }

        public static void AddAllItems(RssFeed feed)
        {
            if (feed == null)
                throw new ArgumentNullException("feed");

            RemoveAllItemsFor(feed.FeedID);

            // Each item is recorded under its own OriginatingFeedID; items without an ItemID are
            // skipped.
            foreach (RssFeedItem item in feed.Items)
            {
                if (item.ItemID.HasValue)
                    AddItem(item.OriginatingFeedID, item.ItemID.Value);
            }

            AutoSaveHistory();
        }

        private static void LoadHistory()
        {
            FileStream fs = null;
            // Assigned before reading, so records read before an error are kept and a missing file
            // gives an empty history.
            m_history = new Dictionary<Guid, List<int>>();

            if (File.Exists(Configuration.ItemHistoryFilePath))
            {
                try
                {
                    fs = File.OpenRead(Configuration.ItemHistoryFilePath);

                    BinaryReader br = new BinaryReader(fs);

                    while (fs.Position < fs.Length)
                    {
                        Guid feedID = Guid.Empty;
                        byte[] guidBytes = new byte[16];
                        // A short GUID read leaves that record unadded; a truncated ID makes
                        // ReadInt32 throw, which the catch logs.
                        if (br.Read(guidBytes, 0, 16) == 16)
                        {
                            feedID = new Guid(guidBytes);
                            if (!m_history.ContainsKey(feedID))
                                m_history[feedID] = new List<int>();
                        }
                        int itemID = br.ReadInt32();

                        if (feedID != Guid.Empty)
                            m_history[feedID].Add(itemID);
                    }

                    fs.Close();
                }
                catch (Exception ex)
                {
                    CoreHelper.WriteLogEntry("Unable to load item read history. Reason: " + ex.Message);
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }
            }

            m_modificationChangeCount = 0;
        }

        private static void MarkModified()
        {
            m_modificationChangeCount++;
        }

        private static void AutoSaveHistory()
        {
            // If more than 5 changes are pending, trigger an auto-save
            if (m_modificationChangeCount > 5)
            {
                // Past five, every further change queues another save; overlapping saves give up
                // at TryEnter.
                ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object o) 
                    {
                        SaveHistory();
                    }));
            }
        }
    }
}
