/*
 * Keeps an in-memory tree of feeds and their track files, built from an XML state file plus a scan
 * of each feed's folder, and writes that state back to the file. The static constructor loads
 * everything on first use. ReloadRepository reads the feed records and saved track states through
 * LoadRepository, and BuildFeedList then walks each feed folder, creating a Track per file and
 * copying saved state onto it. Every track is registered in m_TrackDictionary by path, and that
 * dictionary is also the lock for reload, save and whole-tree reads. Track and feed change events
 * are forwarded to subscribers and call AutoSaveRepository, which saves when more than four
 * minutes have passed since the last save or reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Status;
using System.Xml;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
namespace symenia.Mobile.EvviDor.FeedCore
{
    /// <summary>   Repository for feeds.  This class cannot be inherited.  </summary>
    public static class FeedRepository
    {
        private static string m_RootPath;
        /// <summary>
        /// Registry of every known track, keyed by its full file path. BuildFeedList skips a file
        /// whose path is already a key here, and the delete methods remove entries from it.
        /// SaveRepository, ReloadRepository, GetAllTracks and SaveRepositoryAsOpml also lock on
        /// this object.
        /// </summary>
        private static TrackDictionary m_TrackDictionary = new TrackDictionary();
        /// <summary>
        /// Invisible top of the tree: feeds read from the state file are added to its Feeds list.
        /// Most lookups, saving and deletion only look at that direct child list, not at nested
        /// feeds.
        /// </summary>
        private static Feed m_RootFeed = new Feed(Guid.Empty, null);
        /// <summary>
        /// Gets a new Guid on every run. It is never added to the root's Feeds, so SaveRepository
        /// never writes it.
        /// </summary>
        private static readonly Feed m_GoUpPlaceholder = new Feed(Guid.NewGuid(), null);

        private static string m_repositoryStatePath;
        /// <summary>
        /// MaxValue makes the time since the last save negative, so AutoSaveRepository would not
        /// fire. The static constructor's ReloadRepository replaces it with the load time before
        /// any caller can reach the class.
        /// </summary>
        private static DateTime m_LastSavedTime = DateTime.MaxValue;

        /// <summary>
        /// Field initializers run first, so the dictionary and root feed exist before
        /// ReloadRepository uses them. The state path comes from Configuration and is never changed
        /// afterwards.
        /// </summary>
        static FeedRepository()
        {
            // init values from static class
            m_repositoryStatePath = Configuration.TrackStatePath;
            // now load the repository...
            ReloadRepository();
        }

        /// <summary>
        /// Delete all played tracks in storage.
        /// </summary>
        /// <param name="i_Feed">If i_Feed is null, delete all played tracks in all repository</param>
        public static void DeleteAllPlayedTracks(Feed i_Feed)
        {
            // Matches are first gathered into a separate list, because deleting a track removes it
            // from m_TrackDictionary, which is the collection being enumerated here.
            TrackList toDelete = new TrackList();

            foreach (Track trk in m_TrackDictionary.Values)
            {
                // A track qualifies only when it allows auto-deletion and is marked played. With a
                // null feed, every feed's tracks are considered; otherwise only those whose
                // ParentFeed is that feed object.
                if (trk.AllowAutoDelete && trk.IsPlayed)
                {
                    if ((i_Feed == null) || (trk.ParentFeed == i_Feed))
                    {
                        toDelete.Add(trk);
                    }
                }
            }
            
            // DeleteTracksInternal asks for confirmation and reports the result, and it shows a
            // "nothing to delete" message when the list is empty.
            DeleteTracksInternal(toDelete);            
        }

        /// <summary>   Reload the feeds repository. </summary>
        public static void Refresh()
        {
            // The save comes first so that unsaved played times and download progress reach the
            // state file before the in-memory tree is thrown away and rebuilt from it.
            FeedRepository.SaveRepository(); // save

            ReloadRepository(); // reload
        }

        /// <summary>   Delete a track. </summary>
        ///
        /// <param name="track">    The track. </param>
        public static void DeleteTrack(Track track, bool silent)
        {
            // When silent is false, answering No returns without any change. With silent true
            // there is neither a question nor an error box, since the flag is passed on to
            // DeleteTrackInternal.
            if(!silent && MessageBox.Show(string.Format(FeedCore.Properties.Resources.AboutToDeleteFileMsg, track.TrackPath), FeedCore.Properties.Resources.AboutToDeleteFileTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
            { 
                // Cancelled by user
                return;
            }

            DeleteTrackInternal(track, silent);
        }

        /// <summary>   Deletes all old tracks based on the DeleteOlder. parameter </summary>
        
        public static void DeleteOldTracks()
        {
            // Old tracks are collected across all top-level feeds without the make-space
            // reduction, then confirmed and deleted as one batch.
            DeleteTracksInternal(GetOldTracks());
        }
        
        /// <summary>   Delete old tracks for specific feed. </summary>
        ///
        /// <param name="feed">     The feed to be cleaned. </param>
        /// <param name="makeSpace">    true if we need to cleanup before downloading a new file </param>
        public static void DeleteOldTracksForFeed(Feed feed, bool makeSpace)
        {
            // Unlike DeleteOldTracks, this asks nothing and reports nothing: each old track is
            // deleted silently. A failure only makes DeleteTrackInternal return false.
            TrackList list = GetOldTracksForFeed(feed, makeSpace);
            foreach (Track t in list)
            {
                DeleteTrackInternal(t, true);
            }
        }
        
        /// <summary>   Gets a feed by pat. </summary>
        /// <param name="path">    The Path</param>
        public static Feed GetFeedByPath(string path)
        {
            // Only the root's direct child feeds are searched, and the path comparison is exact
            // and case-sensitive. The first match wins.
            foreach (Feed f in m_RootFeed.Feeds)
            { 
                if(f.FeedPath == path)
                    return f;
            }
            return null;
        }
        /// <summary>   Gets a feed by ID. </summary>
        public static Feed GetFeedById(Guid id)
        {
            // Like the other feed lookups, this is a linear scan of the top-level feeds and
            // returns null when no ID matches.
            foreach (Feed f in m_RootFeed.Feeds)
            {
                if (f.ID.Equals(id))
                    return f;
            }
            return null;
        }        
        /// <summary>   Gets a feed by URL. </summary>
        public static Feed GetFeedByUrl(string uri)
        {
            foreach (Feed f in m_RootFeed.Feeds)
            {
                // URLs are compared case-insensitively with the invariant culture, so the same
                // address with different letter case finds the same feed.
                if (string.Compare(f.FeedUrl, uri, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return f;
            }
            return null;
        }
        /// <summary>   Gets track at specified path. </summary>
        public static Track GetTrackByPath(string path)
        {
            // The separators are normalised first because the dictionary keys are file paths as
            // found on disk. On the device, for example, "Storage/Pods/a.mp3" becomes
            // "Storage\Pods\a.mp3".
            path = ToPlatformPath(path);
            Track ret = null;
            // Instead of a key lookup, every entry is compared case-insensitively. The loop does
            // not stop at the first hit, so the last match in enumeration order is returned.
            foreach (KeyValuePair<string, Track> kp in m_TrackDictionary)
            {
                if (string.Compare(kp.Key, path, StringComparison.InvariantCultureIgnoreCase) == 0)
                    ret = kp.Value;
            }
            return ret;
        }

        /// <summary>   Gets track that points to provided url. </summary>
        public static Track GetTrackByUrl(string url)
        {
            Track ret = null;
            // The track's Url is compared case-insensitively across the whole dictionary, and the
            // last match wins. Tracks whose Url is null or empty can only match an equally empty
            // url.
            foreach (KeyValuePair<string, Track> kp in m_TrackDictionary)
            {
                if (string.Compare(kp.Value.Url, url, StringComparison.InvariantCultureIgnoreCase) == 0)
                    ret = kp.Value;
            }
            return ret;
        }
        /// <summary>   Save the repository. </summary>
        public static void SaveRepository()
        {
            // Subscribers get true here and false after the lock is released. The false call is
            // made even when writing failed, because those exceptions are caught and logged.
            OnRepositorySave(true);
            lock (m_TrackDictionary)
            {
                // The document is first written to a side file. The state file is only overwritten
                // by copying once the whole document has been written without an exception.
                string tempFile = m_repositoryStatePath + ".bak";
                XmlTextWriter tw = null;
                bool written = false;
                try
                {
                    tw = new XmlTextWriter(tempFile, Encoding.UTF8);
                    tw.WriteStartDocument();
                    tw.WriteStartElement("store");

                    //all tracks.
                    tw.WriteStartElement("tracks"); //Start tracks tag.
                    foreach (Track t in m_TrackDictionary.Values)
                    {
                        // Only tracks flagged as modified are written, so the state file never
                        // holds records for tracks that are not flagged.
                        if (t.IsModified)
                        {
                            tw.WriteStartElement("track");
                            tw.WriteAttributeString("path", t.TrackPath);
                            // Times go through XmlConvert so that ReadTrack's ReadContentAsDouble
                            // can parse them back regardless of the current culture.
                            tw.WriteAttributeString("totalTime", XmlConvert.ToString(t.TotalTime));
                            tw.WriteAttributeString("playedTime", XmlConvert.ToString(t.PlayedTime));
                            tw.WriteAttributeString("name", t.Name);
                            // "1"/"0" is accepted by ReadContentAsBoolean when the file is read
                            // back.
                            tw.WriteAttributeString("played", t.IsPlayed ? "1" : "0");
                            tw.WriteAttributeString("protocol", t.Protocol);
                            tw.WriteAttributeString("url", t.Url);
                            tw.WriteAttributeString("downloadSize", t.DownloadSize.ToString());
                            tw.WriteAttributeString("downloadPortion", t.DownloadedPortion.ToString());
                            // The date is written with the current culture's ToString format.
                            // ReadTrack reads it back with DateTime.Parse, which also uses the
                            // current culture.
                            tw.WriteAttributeString("pubDate", t.LastModifiedDate != null? t.LastModifiedDate.ToString() : string.Empty);
                            tw.WriteEndElement();
                        }
                    }
                    tw.WriteEndElement(); // end tracks
                    //all feeds.
                    tw.WriteStartElement("feeds");  //Start feeds tag.
                    foreach (Feed f in m_RootFeed.Feeds)
                    {
                        if (f.IsModified)
                        {
                            tw.WriteStartElement("feed");
                            tw.WriteAttributeString("id", f.ID.ToString());
                            // The raw path is stored rather than FeedPath, and ReadFeed assigns
                            // this value straight back to FeedPath.
                            tw.WriteAttributeString("path", f.GetRawFeedPath());
                            tw.WriteAttributeString("name", f.Name);
                            // Enums are stored as their integer values, and ReadFeed casts the
                            // integers back to the same enum types.
                            tw.WriteAttributeString("autodelete", ((int)f.AllowAutoTrackDeletions).ToString());
                            tw.WriteAttributeString("view", ((int)f.ViewType).ToString());
                            tw.WriteAttributeString("type", ((int)f.Type).ToString());
                            tw.WriteAttributeString("url", f.FeedUrl);
                            tw.WriteAttributeString("maxTracks", f.MaxEnclosures.ToString());
                            // Whole days only: the cast truncates, so a duration of 7.5 days is
                            // stored as 7. ReadFeed ignores 0, so a duration under one day is not
                            // restored.
                            tw.WriteAttributeString("maxTrackAge", ((int)f.KeepEnclosuresDuration.TotalDays).ToString());
                            tw.WriteAttributeString("isNew", f.HasNewContent ? "1" : "0");
                            tw.WriteAttributeString("pubDate", f.LastModifiedDate != null ? f.LastModifiedDate.ToString() : string.Empty); ;
                            tw.WriteAttributeString("category", f.Categories.Serialize());
                            tw.WriteAttributeString("custDownload", f.IncludeInOneStepDownload ? "1" : "0");
                            tw.WriteAttributeString("maxDownload", f.MaxEnclosuresToOneStepDownload.ToString());
                            tw.WriteEndElement();
                        }
                    }

                    tw.WriteEndElement();  // end feeds

                    tw.WriteEndElement();  // end store
                    tw.Close();
                    written = true;
                }
                catch (Exception ex)
                {
                    // The error is logged and written stays false, so the last good state file is
                    // kept.
                    CoreHelper.WriteLogEntry("Unable to write track states! " + ex.Message);
                }
                finally
                {
                    if (tw != null)
                        tw.Close();
                }

                try
                {
                    // a state file written only in part does not replace the last good one
                    if (written)
                        File.Copy(tempFile, m_repositoryStatePath, true);
                }
                catch (Exception ex)
                {
                    CoreHelper.WriteLogEntry("Unable to copy temp track states! " + ex.Message);
                }
                try
                {
                    // The side file is removed in every case, whether or not the copy succeeded.
                    File.Delete(tempFile);
                }
                catch (Exception ex)
                {
                    CoreHelper.WriteLogEntry("Unable to delete temp track states! " + ex.Message);
                }

                // The timestamp is updated even after a failed write, so AutoSaveRepository will
                // not retry for another four minutes.
                m_LastSavedTime = DateTime.Now;
            }
            OnRepositorySave(false);
        }

        /// <summary>   Builds a hierarchical feed list. </summary>
        /// <exception cref="Exception">    Raises this exception. </exception>
        /// <param name="i_parent">         The parent Feed entry. </param>
        /// <param name="i_SavedTracks">    Track state list present in the index file. May be null. </param>
        private static void BuildFeedList(Feed i_parent, TrackDictionary i_SavedTracks)
        {
            // The lists are cleared first, so rebuilding a feed replaces its previous children and
            // tracks rather than adding to them.
            i_parent.Feeds.Clear();
            i_parent.Tracks.Clear();
            // check if path exists
            if (string.IsNullOrEmpty(i_parent.FeedPath))
                return;

            // A feed without a path, or whose folder is missing, ends up with no tracks and no
            // sub-feeds. That is not treated as an error.
            DirectoryInfo di = new DirectoryInfo(i_parent.FeedPath);
            if (!di.Exists)
                return;

            // -----------------------------------------------
            // first do the sub directories...
            // -----------------------------------------------
            try
            {
                DirectoryInfo[] subdirs = di.GetDirectories();
                foreach (DirectoryInfo d in subdirs)
                {
                    // Each sub-directory becomes a child feed and is filled recursively before it
                    // is added, so its LastModifiedDate is already final when the parent compares
                    // with it.
                    Feed feed = new Feed(d, i_parent);
                    // build child list of this element...
                    BuildFeedList(feed, i_SavedTracks);
                    // and add it to the parent...
                    i_parent.Feeds.Add(feed);
                    // A feed without a URL takes the newest date of its sub-feeds. The lifted < on
                    // nullable dates is false when either side is null, so a parent whose date is
                    // still null is not updated from sub-feeds here.
                    if (!i_parent.HasUrl)
                    {
                        if (i_parent.LastModifiedDate < feed.LastModifiedDate)
                        {
                            i_parent.LastModifiedDate = feed.LastModifiedDate;
                        }
                    }
                }
            }
            catch(Exception ex)
            { 
                // Only errors while listing or walking sub-directories are caught. An exception
                // from GetFiles below is not caught and reaches the caller.
                CoreHelper.WriteLogEntry("Error loading feeds! " + ex.Message);
            }
            // ----------------------------------------------
            // and then the files...
            {
                FileInfo[] fis = di.GetFiles("*.*");
                foreach (FileInfo fi in fis)
                {
                    // A path already in the registry is skipped, so a file is never turned into a
                    // second Track by a repeated scan.
                    if (!m_TrackDictionary.ContainsKey(fi.FullName))
                    {
                        Track t = new Track(fi, i_parent);
                        // Unsupported files are listed only when the configuration asks for it,
                        // and they never get a name read from their content.
                        if (t.SupportedFileType || Configuration.ShowUnsupportedFileTypes)
                        {
                            AddChildTrack(i_parent, t);
                            // Apply state from index file
                            if (i_SavedTracks.ContainsKey(t.TrackPath))
                            {
                                Track saved = i_SavedTracks[t.TrackPath];
                                t.Name = saved.Name;
                                t.TotalTime = saved.TotalTime;
                                t.PlayedTime = saved.PlayedTime;
                                if (saved.IsPlayed)
                                    t.MarkPlayed();
                                t.Protocol = saved.Protocol;
                                // For a track that came from a URL, the downloaded portion is the
                                // real size of the file on disk, not the saved number. A file that
                                // is still short of the expected size is marked Stopped.
                                if (saved.HasUrl)
                                {
                                    t.DownloadedPortion = new FileInfo(t.TrackPath).Length;
                                    t.DownloadSize = saved.DownloadSize;
                                    t.Url = saved.Url;
                                    if(!t.IsFullyDownloaded)
                                        t.DownloadStatus = Track.DownloadStatuses.Stopped;
                                    if(saved.LastModifiedDate != null)
                                        t.LastModifiedDate = saved.LastModifiedDate;
                                }
                            }
                            else if (t.SupportedFileType)
                                t.LoadTrackNameFromFile();
                            // Unlike the sub-feed loop, this comparison also handles a null parent
                            // date. The first dated track sets the date, and later tracks can only
                            // move it forward.
                            if (!i_parent.HasUrl)
                            {
                                if (t.LastModifiedDate != null && (i_parent.LastModifiedDate == null || i_parent.LastModifiedDate < t.LastModifiedDate))
                                {
                                    
                                    i_parent.LastModifiedDate = t.LastModifiedDate;
                                }
                            }
                        }
                    }
                }
                // Sorting happens once per folder, after all tracks and sub-feeds are added, using
                // the configured orders.
                SortTracks(i_parent);
                SortFeeds(i_parent);
            }
        }

        /// <summary>
        /// This is the one place where tracks enter the registry, used both by the folder scan and
        /// by FindOrCreateLocalTrack.
        /// </summary>
        private static void AddChildTrack(Feed parent, Track child)
        {
            parent.Tracks.Add(child);
            // The change handler is attached only when no track with this path is registered yet.
            // A Track stored over an existing entry with the same path gets no handler here.
            if (!m_TrackDictionary.ContainsKey(child.TrackPath))
                child.TrackChanged += new CoreHelper.TrackChangedEvent(OnTrackChanged);

            // The indexer assignment replaces any existing entry for the path, and TrackAdded is
            // raised in every case.
            m_TrackDictionary[child.TrackPath] = child;
            OnTrackAdded(child);
        }

        private static void OnTrackChanged(Track aTrack)
        {
            if (TrackChanged != null)
                TrackChanged(aTrack);
            // Every track change can cause a save, but AutoSaveRepository only saves once its
            // four-minute interval has passed.
            AutoSaveRepository();
        }

        public static void AutoSaveRepository()
        {
            // Example: with the last save at 10:00, a change at 10:03 (3 minutes) does nothing,
            // while one at 10:05 (5 minutes, more than 4) saves.
            if ((DateTime.Now - m_LastSavedTime).TotalMinutes > 4)
            {
                CoreHelper.WriteTraceEntry("Auto Saving repository...");
                SaveRepository();
            }
        }

        private static void OnFeedChanged(Feed aFeed)
        {
            if (FeedChanged != null)
                FeedChanged(aFeed);
            // Feed changes use the same four-minute auto-save rule as track changes.
            AutoSaveRepository();
        }

        /// <summary>   Query if this object is empty. </summary>
        public static bool IsEmpty { get { return RootFeed.Feeds.Count == 0; } }

        /// <summary>   Sorts the tracks of a feed in the configured order. </summary>
        public static void SortTracks(Feed i_Feed)
        {
            SortTrackUsingDefaultSettings(i_Feed.Tracks);
        }

        /// <summary>   Sorts tracks in the configured order. </summary>
        public static void SortTrackUsingDefaultSettings(TrackList i_Tracks)
        {
            // The comparer is built from the current configuration on each call, so a changed sort
            // setting applies to the next sort.
            i_Tracks.Sort(GetDefaultTrackComparer());
        }

        /// <summary>   Sorts tracks by feed name, and within a feed in the configured order. </summary>
        public static void SortTrackUsingDefaultSettingsGroupedByFeed(TrackList i_Tracks)
        {
            GenericComparer<Track> cmp = GetDefaultTrackComparer();
            i_Tracks.Sort(delegate(Track x, Track y)
            {
                // Grouping is by parent feed name, ignoring case. The feed ID breaks ties, so two
                // feeds with the same name still form separate groups. Within a group the
                // configured track order applies.
                int ret = string.Compare(x.ParentFeed.Name, y.ParentFeed.Name, StringComparison.CurrentCultureIgnoreCase);
                if (ret == 0)
                    ret = x.ParentFeed.ID.CompareTo(y.ParentFeed.ID);
                return ret != 0 ? ret : cmp.Compare(x, y);
            });
        }

        private static GenericComparer<Track> GetDefaultTrackComparer()
        {
            string sortBy;
            // The configured order picks both the property and the direction. For example,
            // ByDateDesc gives "LastModifiedDate" sorted Descending. The property is handed to
            // GenericComparer by name as a string.
            if (Configuration.TracksSortOrder == CoreHelper.SortOrder.ByNameAsc || Configuration.TracksSortOrder == CoreHelper.SortOrder.ByNameDesc)
                sortBy = "Name";
            else
                sortBy = "LastModifiedDate";

            GenericComparer<Track>.SortOrder sortOrder;
            if (Configuration.TracksSortOrder == CoreHelper.SortOrder.ByNameAsc || Configuration.TracksSortOrder == CoreHelper.SortOrder.ByDateAsc)
                sortOrder = GenericComparer<Track>.SortOrder.Ascending;
            else
                sortOrder = GenericComparer<Track>.SortOrder.Descending;

            return new GenericComparer<Track>(sortBy, sortOrder);
        }

        public  static void SortFeeds(Feed i_Feed)
        {
            string sortBy;
            // Same mapping as for tracks but driven by FeedsSortOrder. Only the feed's direct
            // sub-feeds are sorted, not deeper levels.
            if (Configuration.FeedsSortOrder == CoreHelper.SortOrder.ByNameAsc || Configuration.FeedsSortOrder == CoreHelper.SortOrder.ByNameDesc)
                sortBy = "Name";
            else
                sortBy = "LastModifiedDate";

            GenericComparer<Feed>.SortOrder sortOrder;
            if (Configuration.FeedsSortOrder == CoreHelper.SortOrder.ByNameAsc || Configuration.FeedsSortOrder == CoreHelper.SortOrder.ByDateAsc)
                sortOrder = GenericComparer<Feed>.SortOrder.Ascending;
            else
                sortOrder = GenericComparer<Feed>.SortOrder.Descending;

            i_Feed.Feeds.Sort(new GenericComparer<Feed>(sortBy, sortOrder));
        }

        private static void DeleteTracksInternal(TrackList toDelete)
        {
            if (toDelete.Count == 0)
            {
                // An empty list only informs the user; no confirmation is asked.
                MessageBox.Show(FeedCore.Properties.Resources.NothingToDeleteMsg, "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }


            StringBuilder sb = new StringBuilder();
            toDelete.ForEach(delegate(Track t)
            {
                // The confirmation lists one "name - short date" line per track, and the date part
                // stays empty for undated tracks.
                sb.Append(t.Name + " - " + (t.LastModifiedDate != null ? t.LastModifiedDate.Value.ToShortDateString() : string.Empty) + "\n");
            });
            if (MessageBox.Show(string.Format(FeedCore.Properties.Resources.AboutToDeleteMsg, toDelete.Count.ToString(), sb), FeedCore.Properties.Resources.AboutScreenTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
            {
                // cancelled.
                return;
            }

            int cntDeleted = 0;

            foreach (Track t in toDelete)
            { // delete each...
                // Each track is deleted non-silently, so a failure shows its own error box, and
                // the summary then shows the number deleted out of the total.
                if (DeleteTrackInternal(t, false))
                    cntDeleted++;
            }

            MessageBox.Show(string.Format(FeedCore.Properties.Resources.DeletedMsg, cntDeleted.ToString(), toDelete.Count.ToString()), "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }

        private static bool DeleteTrackInternal(Track track, bool silent)
        {
            // first...invoke track deleting...
            CoreHelper.WriteTraceEntry("Deleting track: " + track.Name + " ...");
            try
            {
                // The order matters: BeforeTrackDelete, then the file delete, then removal from
                // the registry, TrackDeleted, and finally removal from the feed list. An exception
                // at any point stops the sequence there and leaves the earlier steps done; for
                // example, if track.Delete throws, the track stays registered and listed.
                OnTrackBeforeDelete(track);
                track.Delete();
                // and then remove it from the Feed repository...
                m_TrackDictionary.Remove(track.TrackPath);
                OnTrackDeleted(track);
                track.ParentFeed.Tracks.Remove(track);
                return true;
            }
            catch (Exception)
            {
                // Any exception, including one thrown by an event handler, counts as a failed
                // delete and returns false.
                if (!silent)
                    MessageBox.Show(string.Format(FeedCore.Properties.Resources.UnableToDeleteMsg, track.TrackPath),
                    FeedCore.Properties.Resources.UnableToDeleteTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                return false;
            }
        }

        /// <summary>   Creates the feed's download folder when it does not exist; false if it cannot. </summary>
        public static bool EnsureFeedHasDownloadPath(Feed feed)
        {
            // A feed whose folder already exists needs nothing. Otherwise the root download folder
            // must exist, because the new folder is created directly beneath it.
            if (!Directory.Exists(feed.FeedPath))
            {
                if (!FeedRepository.RootFeed.DownloadPathExists)
                {
                    MessageBox.Show(FeedCore.Properties.Resources.IvalidFeedsRootFolderMsg,
                        FeedCore.Properties.Resources.IvalidFeedsRootFolderTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    return false;
                }
                try
                {
                    // The folder is named from the feed name made file-safe, and the feed's path
                    // is switched to it only after creation succeeds.
                    string path = Path.Combine(FeedRepository.RootFeed.FeedPath, CoreHelper.MakeValidFileName(feed.Name));
                    Directory.CreateDirectory(path);
                    feed.FeedPath = path;
                }
                catch
                {
                    MessageBox.Show(FeedCore.Properties.Resources.InvalidFeedDownloadFolderMsg, FeedCore.Properties.Resources.InvalidFeedDownloadFolderTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }
            return true;
        }

        /// <summary>   Finds or creates the track an enclosure downloads to; null if it cannot or is downloaded. </summary>
        public static Track FindOrCreateLocalTrack(Feed feed, string url, DateTime? pubDate)
        {
            // Without a usable download folder the method returns null; the user has already seen
            // the reason in a message box.
            if (!EnsureFeedHasDownloadPath(feed))
                return null;

            // The local file name comes from the URL. With ForceUniqueTrackNames the feed name is
            // also passed in.
            string localFile = Path.Combine(feed.FeedPath, CoreHelper.CreateFileNameFromUrl(url, feed.ForceUniqueTrackNames, feed.Name));
            Track ret = FeedRepository.GetTrackByPath(localFile);
            if (ret == null)
            {
                // A track that is not known yet is registered at once, before anything is
                // downloaded, and gets protocol "rss" and the published date when one is given.
                ret = new Track(localFile, feed);
                ret.Url = url;
                ret.Protocol = "rss";
                if (pubDate.HasValue)
                    ret.LastModifiedDate = pubDate;
                FeedRepository.AddChildTrack(feed, ret);
            }

            // A track whose file is already complete is not returned. The user is told, and the
            // caller gets null just as when the folder is unusable.
            if (ret.IsFullyDownloaded)
            {
                MessageBox.Show(FeedCore.Properties.Resources.EnclosureAlreadyDownloadedMsg, FeedCore.Properties.Resources.EnclosureAlreadyDownloadedTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return null;
            }

            return ret;
        }


        public static void DeleteFeed(Feed feed)
        {
            // Only the feed's own tracks are taken out of the registry; tracks of nested feeds and
            // the files on disk are left as they are.
            FeedRepository.RootFeed.Feeds.Remove(feed);
            foreach (Track t in feed.Tracks)
            {
                m_TrackDictionary.Remove(t.TrackPath);
            }
        }

        /// <summary>   Returns all tracs that must be deleted. </summary>
        /// 
        /// <returns>   . </returns>
        private static TrackList GetOldTracks()
        {
            TrackList ret = new TrackList();
            // Only top-level feeds are examined, each without the make-space reduction.
            foreach (Feed feed in FeedRepository.RootFeed.Feeds)
            {
                ret.AddRange(GetOldTracksForFeed(feed, false));
            }
            return ret;
        }
        /// <summary>   Returns a list of tracks that must be deleted for a specific Feed. </summary>
        /// 
        /// <param name="feed">         The feed. </param>
        /// <param name="makeSpace">    true if we need to cleanup before downloading a new file. </param>
        /// 
        /// <returns>   The old tracks for feed. </returns>
        private static TrackList GetOldTracksForFeed(Feed feed, bool makeSpace)
        {
            TrackList ret = new TrackList();
            // Feeds that take no enclosures, have no tracks, or may not delete tracks yield an
            // empty list.
            if (!feed.AllowEnclosures || feed.Tracks.Count == 0 || !feed.CanDeleteTracks)
            {
                //skip if the feed shoudn't download enclosures or already as no tracks or is auto-delete disabled
                return ret;
            }
            TrackList copy = new TrackList();
            copy.AddRange(feed.Tracks);
            // The copy is sorted oldest first, so the count limit below removes the oldest tracks
            // first. Sorting the copy leaves the feed's displayed order untouched.
            copy.Sort(new GenericComparer<Track>("LastModifiedDate", GenericComparer<Track>.SortOrder.Ascending));

            // first listing all Tracks older than kept days and removing them from copy.
            // using a second list as collection cannot be modified in a loop
            TrackList feeddelete = new TrackList();
            copy.ForEach(delegate(Track t)
            {
                // A track with no date is never removed for age, though it can still be removed by
                // the count limit.
                if (t.LastModifiedDate != null && t.LastModifiedDate < DateTime.Now - feed.KeepEnclosuresDuration)
                {
                    feeddelete.Add(t);
                }
            });
            feeddelete.ForEach(delegate(Track t)
            {
                copy.Remove(t);
            });
            ret.AddRange(feeddelete);
            //then check for max value (and remove oldest one)
            int intMax = feed.MaxEnclosures;
            if (makeSpace)
                intMax--;
            if (copy.Count > intMax)
                ret.AddRange(copy.GetRange(0, copy.Count - intMax));
            //done
            return ret;
        }

                /// <summary>   Reloads the repository. </summary>
        /// <exception cref="Exception"><para>   Raises this exception.</para>
        /// <para>-</para> </exception>
        private static void ReloadRepository()
        {
            // The lock keeps saving and whole-tree reads out while the tree is empty or only
            // partly built.
            lock (m_TrackDictionary)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // The load counts as a save for the auto-save interval, so changes made while
                    // loading do not trigger an immediate save.
                    m_LastSavedTime = DateTime.Now;
                    RootFeed.Feeds.Clear();
                    m_TrackDictionary.Clear();
                    // LoadRepository fills RootFeed.Feeds with the stored feeds and returns the
                    // saved track states. With no state file it returns null and adds no feeds, so
                    // the loop below does not run.
                    TrackDictionary savedTrackList = LoadRepository();
                    foreach (Feed f in m_RootFeed.Feeds)
                    {
                        BuildFeedList(f, savedTrackList);
                    }
                    SortFeeds(RootFeed);
                    // RepositoryLoaded is raised while the lock is still held.
                    if (RepositoryLoaded != null)
                        RepositoryLoaded();
                }
                finally
                {
                    // The wait cursor is restored even when building the tree throws, but the
                    // exception itself still reaches the caller.
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>   Load repository. </summary>
        /// <returns>   A TrackDictionary containing the stored tracks states. </returns>
        private static TrackDictionary LoadRepository()
        {
            if (!File.Exists(m_repositoryStatePath))
                return null;

            TrackDictionary dic = new TrackDictionary();
            XmlTextReader tr = null;
            try
            {
                tr = new XmlTextReader(m_repositoryStatePath);
                // With no resolver set, the reader does not fetch external entities or DTDs.
                tr.XmlResolver = null;
                // The names are added to the reader's name table, so element names can be matched
                // by reference, without comparing strings.
                object trackCmp = tr.NameTable.Add("track");
                object feedCmp = tr.NameTable.Add("feed");
                while (tr.Read())
                {
                    // Both tests can run for the same node, but ReadTrack and ReadFeed leave the
                    // reader on an attribute, so the feed test does not match a track element; the
                    // next Read moves on to the following node.
                    if (tr.NodeType == XmlNodeType.Element) //first set the tracks.
                        if (ReferenceEquals(tr.LocalName, trackCmp))
                            ReadTrack(tr, dic);
                    if (tr.NodeType == XmlNodeType.Element)
                        if (ReferenceEquals(tr.LocalName, feedCmp))
                            ReadFeed(tr);
                }
            }
            catch (Exception ex)
            {
                // A read error ends the loop. Feeds and tracks read before it are kept, and the
                // partly filled dictionary is still returned.
                CoreHelper.WriteLogEntry("Unable to read feed store! " + ex.Message);
            }
            finally
            {
                if (tr != null)
                    tr.Close();
            }
            return dic;
        }

        /// <summary>   Reads a track. </summary>
        /// <param name="tr">               The tr. </param>
        /// <param name="i_collection">     The collection. </param>
        private static void ReadTrack(XmlTextReader tr, TrackDictionary i_collection)
        {
            try
            {
                string name = string.Empty;
                string path = string.Empty;
                string protocol = string.Empty;
                string url = string.Empty;
                double totalTime = 0;
                double playedTime = 0;
                long size = 0;
                long curSize = 0;
                bool played = false;
                DateTime? dtLastModified = null;

                // Attributes may come in any order and unknown ones are ignored. A missing
                // attribute keeps the default set above.
                while (tr.MoveToNextAttribute())
                {
                    switch (tr.LocalName)
                    {
                        case "path":
                            path = tr.Value;
                            break;
                        case "name":
                            name = tr.Value;
                            break;
                        case "totalTime":
                            totalTime = tr.ReadContentAsDouble();
                            break;
                        case "playedTime":
                            playedTime = tr.ReadContentAsDouble();
                            break;
                        case "protocol":
                            protocol = tr.Value;
                            break;
                        case "played":
                            // ReadContentAsBoolean follows XML Schema rules and accepts "1"/"0" as
                            // well as "true"/"false".
                            played = tr.ReadContentAsBoolean();
                            break;
                        case "url":
                            url = tr.Value;
                            break;
                        case "downloadSize":
                            size = tr.ReadContentAsLong();
                            break;
                        case "downloadPortion":
                            curSize = tr.ReadContentAsLong();
                            break;
                        case "pubDate":
                            try
                            {
                                // An unparsable date leaves the track undated rather than
                                // rejecting it.
                                dtLastModified = DateTime.Parse(tr.Value);
                            }
                            catch { dtLastModified = null; }
                            break;
                        default:
                            break;
                    }
                }
                // The Track has no parent and serves only as a saved-state record keyed by path.
                // BuildFeedList copies its values onto the real Track found on disk.
                Track t = new Track(path, null);
                t.Name = name;
                t.TotalTime = totalTime;
                t.PlayedTime = playedTime;
                if (played)
                {
                    t.MarkPlayed();
                }
                t.Protocol = protocol;
                t.Url = url;
                t.DownloadedPortion = curSize;
                t.DownloadSize = size;
                t.LastModifiedDate = dtLastModified;
                i_collection.Add(t.TrackPath, t);
            }
            catch (Exception ex)
            {
                // A record that fails, for example because of a malformed number, is logged and
                // skipped; reading continues with the next element.
                CoreHelper.WriteLogEntry("Unable to read track! " + ex.Message);
            }
        }

        /// <summary>   Reads a feed. </summary>
        /// <param name="tr">               The tr. </param>
        private static void ReadFeed(XmlTextReader tr)
        {
            try
            {
                string name = string.Empty;
                string path = string.Empty;
                string url = string.Empty;
                string id = string.Empty;
                string category = string.Empty;
                int del = 0;
                int vw=0, type=0, maxTrk = 0, maxTrkAge = 0;
                int maxDownload = 0;
                bool bNew = false;
                bool custDownload = false;
                DateTime? dtLastModified=null;
                while (tr.MoveToNextAttribute())
                {
                    switch (tr.LocalName)
                    {
                        case "id":
                            id = tr.Value;
                            break;
                        case "path":
                            path = tr.Value;
                            break;
                        case "name":
                            name = tr.Value;
                            break;
                        case "url":
                            url = tr.Value;
                            break;
                        case "category":
                            category = tr.Value;
                            break;
                        case "autodelete":
                            del = tr.ReadContentAsInt();
                            break;
                        case "view":
                            vw = tr.ReadContentAsInt();
                            break;
                        case "type":
                            type = tr.ReadContentAsInt();
                            break;
                        case "maxTracks":
                            maxTrk = tr.ReadContentAsInt();
                            break;
                        case "maxTrackAge":
                            maxTrkAge = tr.ReadContentAsInt();
                            break;
                        case "maxDownload":
                            maxDownload = tr.ReadContentAsInt();
                            break;
                        case "isNew":
                            bNew = tr.ReadContentAsBoolean();
                            break;
                        case "custDownload":
                            custDownload = tr.ReadContentAsBoolean();
                            break;
                        case "pubDate":
                            try
                            {
                                dtLastModified = DateTime.Parse(tr.Value);
                            }
                            catch { dtLastModified = null; }
                            break;

                    }
                }

                // A missing or malformed id makes the Guid constructor throw, so that feed is
                // logged and skipped.
                Feed f = new Feed(new Guid(id),m_RootFeed);
                f.Name = name;
                f.FeedUrl = url;
                f.AllowAutoTrackDeletions = (AllowDeletions)del;
                f.ViewType = (FeedViewType)vw;
                f.Type = (FeedType)type;
                f.FeedPath = path;
                f.HasNewContent = bNew;
                f.LastModifiedDate = dtLastModified;
                f.Categories = FeedCategories.Deserialize(category);
                f.IncludeInOneStepDownload = custDownload;
                f.MaxEnclosuresToOneStepDownload = maxDownload;
                // Zero or negative limits are not applied, so the Feed's own defaults for maximum
                // tracks and age are kept.
                if (maxTrk > 0) 
                    f.MaxEnclosures = maxTrk;
                if (maxTrkAge > 0) 
                    f.KeepEnclosuresDuration = new TimeSpan(maxTrkAge,0,0,0);
                // The change handler is attached after the feed is added, so the property
                // assignments above cause no auto-save.
                RootFeed.Feeds.Add(f);
                f.FeedChanged += new CoreHelper.FeedChangedEvent(OnFeedChanged);
            }
            catch (Exception ex)
            {
                CoreHelper.WriteLogEntry("Unable to read feed! " + ex.Message);
            }
        }

        public static Feed RootFeed{get{return m_RootFeed;}}

        /// <summary>   The "go up" entry shown first in a sub feed's list. </summary>
        public static Feed GoUpPlaceholder { get { return m_GoUpPlaceholder; } }

        public static int FeedCount { get { return m_RootFeed.Feeds.Count; } }

        public static int TrackCount { get { return m_TrackDictionary.Count; } }

        /// <summary>   All tracks of all feeds, each feed's in that feed's own (sorted) order. </summary>
        public static TrackList GetAllTracks()
        {
            TrackList ret = new TrackList();
            // The lock keeps a concurrent reload from clearing the tree while it is being copied.
            lock (m_TrackDictionary)
                AddTracksOf(m_RootFeed, ret);
            return ret;
        }

        private static void AddTracksOf(Feed feed, TrackList list)
        {
            // The root's own tracks come first, then each feed's tracks depth-first, each in that
            // feed's current order.
            list.AddRange(feed.Tracks);
            foreach (Feed f in feed.Feeds)
                AddTracksOf(f, list);
        }

        /// <summary>   The feeds of a category; all feeds for CategoryManager.AllFeeds. </summary>
        public static FeedList GetFeedsInCategory(FeedCategory category)
        {
            FeedList ret = new FeedList();
            foreach (Feed f in m_RootFeed.Feeds)
            {
                // Only top-level feeds are checked. The AllFeeds category matches every one of
                // them.
                if (category == CategoryManager.AllFeeds || f.Categories.IsOfCategory(category))
                    ret.Add(f);
            }
            return ret;
        }

        /// <summary>
        /// Writes a playlist of the tracks from startTrack to the end of the list: PLS for
        /// UseExternalPlayerPlaylistPLS, else ASX. A track not fully downloaded is listed by its url.
        /// </summary>
        /// <returns>   The path of the playlist file. </returns>
        public static string GeneratePlaylistFor(TrackList tracks, Track startTrack, PlayerIntegration player)
        {
            bool pls = player == PlayerIntegration.UseExternalPlayerPlaylistPLS;
            // The file has a fixed name in the install folder, so each call overwrites the
            // previous playlist.
            string path = Configuration.ApplicationInstallPath + (pls ? @"\Playlist.pls" : @"\Playlist.asx");
            TrackList list = new TrackList();
            // The playlist runs from startTrack to the end of the list. Example: with tracks A, B,
            // C, D and start C it holds C and D. A start track not in the list gives a playlist of
            // that track alone.
            int start = tracks.IndexOf(startTrack);
            if (start < 0)
                list.Add(startTrack);
            else
                list.AddRange(tracks.GetRange(start, tracks.Count - start));

            using (StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8))
            {
                if (pls)
                {
                    sw.WriteLine("[playlist]");
                    for (int i = 0; i < list.Count; i++)
                    {
                        // PLS entries are numbered from 1. A length of -1 is written when the
                        // total time is not known (zero or less). Three tracks give File1 to File3
                        // and NumberOfEntries=3.
                        sw.WriteLine("File{0}={1}", i + 1, GetPlaylistEntry(list[i]));
                        sw.WriteLine("Title{0}={1}", i + 1, list[i].Name);
                        sw.WriteLine("Length{0}={1}", i + 1, list[i].TotalTime > 0 ? (int)list[i].TotalTime : -1);
                    }
                    sw.WriteLine("NumberOfEntries={0}", list.Count);
                    sw.WriteLine("Version=2");
                }
                else
                {
                    // The XML writer is flushed but not closed; the using block disposes the
                    // StreamWriter beneath it afterwards.
                    XmlTextWriter xw = new XmlTextWriter(sw);
                    xw.Formatting = Formatting.Indented;
                    xw.WriteStartElement("asx");
                    xw.WriteAttributeString("version", "3.0");
                    foreach (Track t in list)
                    {
                        xw.WriteStartElement("entry");
                        xw.WriteElementString("title", t.Name);
                        xw.WriteStartElement("ref");
                        xw.WriteAttributeString("href", GetPlaylistEntry(t));
                        xw.WriteEndElement();
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement();
                    xw.Flush();
                }
            }
            return path;
        }

        private static string GetPlaylistEntry(Track t)
        {
            // A partly downloaded track is played from its URL, a complete or local one from its
            // file. Example: a podcast half downloaded gives the URL.
            return (t.HasUrl && !t.IsFullyDownloaded) ? t.Url : t.TrackPath;
        }

        /// <summary>
        /// RepositorySave gets true before a save and false after it. BeforeTrackDelete fires
        /// before the file is deleted, and TrackDeleted after the registry removal but before the
        /// track leaves its feed's list. TrackAdded fires for every AddChildTrack call, and
        /// RepositoryLoaded at the end of a reload.
        /// </summary>
        public static event CoreHelper.TrackBeforeDeletingEvent BeforeTrackDelete;
        public static event CoreHelper.TrackDeletedEvent TrackDeleted;
        public static event CoreHelper.TrackAddedEvent TrackAdded;
        public static event CoreHelper.RepositoryLoadedEvent RepositoryLoaded;
        public static event CoreHelper.RepositorySaveEvent RepositorySave;
        public static event CoreHelper.TrackChangedEvent TrackChanged;
        public static event CoreHelper.FeedChangedEvent FeedChanged;

        private static void OnRepositorySave(bool isSaving)
        {
            if (RepositorySave != null)
                RepositorySave(isSaving);
        }

        /// <summary>   Executes the track before delete action. </summary>
        private static void OnTrackBeforeDelete(Track i_track)
        {
            if (BeforeTrackDelete != null)
                BeforeTrackDelete(i_track);
        }

        /// <summary>   Executes the track deleted action. </summary>
        private static void OnTrackDeleted(Track i_track)
        {
            if (TrackDeleted != null)
                TrackDeleted(i_track);
        }
        /// <summary>   Executes the track added action. </summary>
        private static void OnTrackAdded(Track i_track)
        {
            if (TrackAdded != null)
                TrackAdded(i_track);
        }

        /// <summary>   Executes the given function for each track. </summary>
        private static void DoForEachTrack(Feed start, Predicate<Track> function)
        {
            // The predicate's return value is ignored, so every track in the subtree is visited,
            // depth-first, after the start feed's own tracks.
            foreach (Track t in start.Tracks)
            {
                function(t);
            }

            foreach (Feed f in start.Feeds)
            {
                DoForEachTrack(f, function);
            }
        }

        public static string RootPath
        {
            get
            {
                return m_RootPath;
            }
            set
            {
                // Setting the path only normalises it and stores it on the root feed; it does not
                // rebuild the tree. EnsureFeedHasDownloadPath creates new feed folders under this
                // path.
                m_RootPath = ToPlatformPath(value);

                m_RootFeed.FeedPath = m_RootPath;
            }
        }

        /// <summary>   Writes a path with the platform's separator ('\' on the device, '/' under Mono),
        /// as the paths of the files found on disk are written. </summary>
        private static string ToPlatformPath(string path)
        {
            // Whichever separator is foreign to the platform is replaced. On the device '/'
            // becomes '\', and under Mono '\' becomes '/'.
            return path.Replace(Path.DirectorySeparatorChar == '/' ? '\\' : '/', Path.DirectorySeparatorChar);
        }

        public static void SaveRepositoryAsOpml(string file)
        {
            lock (m_TrackDictionary)
            {
                XmlTextWriter xmlWriter = null;
                try
                {
                    xmlWriter = new XmlTextWriter(file, Encoding.UTF8);
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("opml");
                    xmlWriter.WriteAttributeString("version", "1.1"); //OPML version
                    xmlWriter.WriteStartElement("head");
                    xmlWriter.WriteStartElement("title");
                    xmlWriter.WriteString("BeyondPod Feeds"); //Subscribed feeds.
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("dateCreated");
                    // "r" produces the RFC 1123 date format used for OPML dates.
                    xmlWriter.WriteString(DateTime.Now.ToString("r"));
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("dateModified");
                    xmlWriter.WriteString(DateTime.Now.ToString("r"));
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("body");
                    // One outline is written per assignable category, even when it holds no feed.
                    // A feed is listed under its primary category only and needs a URL to appear,
                    // so feeds whose primary category is not in this list are not exported.
                    foreach (FeedCategory c in CategoryManager.GetCategoriesForAssignment())
                    {
                        xmlWriter.WriteStartElement("outline");
                        xmlWriter.WriteAttributeString("text", c.Name);
                        foreach (Feed f in m_RootFeed.Feeds)
                        {
                            if (f.HasUrl && f.Categories.Primary == c)
                            {
                                xmlWriter.WriteStartElement("outline");
                                xmlWriter.WriteAttributeString("text", f.Name);
                                xmlWriter.WriteAttributeString("xmlUrl", f.FeedUrl);
                                xmlWriter.WriteAttributeString("type", "rss");
                                xmlWriter.WriteEndElement();
                            }
                        }
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }
                catch (Exception ex)
                {
                    // The failure is logged with the file name and then thrown again to the
                    // caller; the finally block still closes the writer.
                    CoreHelper.WriteLogEntry(string.Format("Unable to export to file: {0}Reason: {1}", file, ex.Message));
                    throw ex;
                }
                finally
                {
                    if(xmlWriter != null)
                     xmlWriter.Close();
                }
            }
        }
    }

}
