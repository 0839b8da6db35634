/*
 * Fetches one feed into the local cache and reports each stage through events that carry the Feed.
 * UpdateFeed either hands aggregate content straight to OnDownloadCompleted or starts a
 * DownloadAgent that writes to a temp path, and the agent's callbacks drive everything after that.
 * On completion, PostProcessFeed moves the temp file into the primary cache and decides whether
 * the feed has new content; an optional feed image download then runs before FeedDownloaded is
 * raised. The error and termination paths capture statistics and delete the temp file.
 * InitializeCatcher must be called before UpdateFeed, since every step reads m_Feed.
 */
using System;
using System.Collections.Generic;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;

using symenia.Mobile.EvviDor.FeedCore.RSS.Parsers;
using symenia.Mobile.EvviDor.FeedCore.RSS.Aggregators;
using System.IO;

namespace symenia.Mobile.EvviDor.FeedCore.RSS
{
    public class RSSFeedCatcher
    {
        /// <summary>
        /// Raised only when the whole update has finished, including any image step, whether or not
        /// the image arrived.
        /// </summary>
        public event FeedUpdateEvent FeedDownloaded;
        /// <summary>
        /// Also raised synchronously from UpdateFeed when the download cannot be started at all.
        /// </summary>
        public event FeedUpdateErrorEvent FeedUpdateError;
        public event FeedUpdateEvent FeedUpdateProgress;
        public event FeedUpdateEvent FeedUpdateStarted;
        public event FeedUpdateEvent FeedUpdateTerminated;

        /// <summary>
        /// The feed being updated, set by InitializeCatcher; the handlers write its UpdateFailed,
        /// progress, date, ID and HasNewContent fields.
        /// </summary>
        private Feed m_Feed = null;

        private DownloadAgent m_FeedDownloadAgent = null;
        /// <summary>
        /// Created only by DownloadImage; IsUpdating does not look at it.
        /// </summary>
        private DownloadAgent m_FeedImageDownloadAgent = null;
        /// <summary>
        /// Keeps the last UpdateFeed argument so OnDownloadCompleted, which runs later from the
        /// agent, can post-process even when the server reported nothing new.
        /// </summary>
        private bool m_ForceUpdate = false;

        /// <summary>
        /// Snapshot of the agent's statistics taken when a download ends; it stays null for
        /// aggregate feeds because no agent exists then.
        /// </summary>
        private DownloadStatistics m_Statistics;

        public void InitializeCatcher(Feed feed)
        {
            m_Feed = feed;
        }

        public void UpdateFeed(bool forceUpdate)
        {
            // Clearing these first makes IsUpdating false and Statistics null until this run
            // creates a new agent and finishes.
            m_FeedDownloadAgent = null;
            m_Statistics = null;

            // Any exception below, including the missing-URI one, becomes a FeedUpdateError
            // through OnDownloadError. Aggregate feeds skip the network: GenerateContent's result
            // goes in as the destination with hasNewContent true, so PostProcessFeed always runs,
            // and m_ForceUpdate keeps its previous value.
            try
            {
                // If its an aggregate feed just populate RssFeed cache and return
                if (m_Feed.IsAggregate)
                {
                    // At this point all the content has been generated for given feed. 
                    // we can just honor it the way it is.
                    OnDownloadCompleted(AggregateFeedmanager.GenerateContent(m_Feed), true);
                    return;
                }

                if (!m_Feed.HasUri)
                    throw new ApplicationException("Trying to update feed with invalid URL!");


                // The feed lands in a temp path and reaches the primary cache only through
                // PostProcessFeed; the other endings delete it.
                m_FeedDownloadAgent = new DownloadAgent(m_Feed.FeedUri, RssFeedCache.GetFeedTempPath(m_Feed.FeedUri), m_Feed.Credentials);
                m_FeedDownloadAgent.DownloadCompleted += new DownloadAgent.DownloadCompletedEvent(OnDownloadCompleted);
                m_FeedDownloadAgent.DownloadError += new DownloadAgent.DownloadErrorEvent(OnDownloadError);
                m_FeedDownloadAgent.DownloadProgress += new DownloadAgent.DownloadProgressEvent(OnDownloadProgress);
                m_FeedDownloadAgent.DownloadStarted += new DownloadAgent.DownloadEvent(OnDownloadStarted);
                m_FeedDownloadAgent.DownloadTerminated += new DownloadAgent.DownloadEvent(OnDownloadTerminated);
                m_FeedDownloadAgent.AllowResume = false;

                m_ForceUpdate = forceUpdate;
                if (!m_ForceUpdate)
                {
                    // If we already have a cached gzip for this feed, then check to see if the server
                    // supports IF-NONE-MATCH:[sizeofCachedfile]
                    long fileSize = RssFeedCache.GetCachedFileSize(m_Feed.FeedUri);
                    // A size of -1 is treated as no cached copy, so the conditional hints are set
                    // only when a cached file exists. If the agent then reports hasNewContent
                    // false, OnDownloadCompleted keeps that cache. LastServerModifiedDate comes
                    // from the previous PostProcessFeed.
                    if (fileSize != -1)
                    {
                        m_FeedDownloadAgent.IgnoreIfSize = fileSize;
                        m_FeedDownloadAgent.IgnoreIfNotModifiedSinceDate = m_Feed.LastServerModifiedDate;
                    }
                }
                // Progress starts at zero so listeners do not see the previous run's numbers
                // before the first progress callback.
                m_Feed.UpdateSize = m_Feed.UpdatedPortion = 0;
                m_FeedDownloadAgent.StartDownload();
            }
            catch (Exception ex)
            {
                CoreHelper.WriteLogEntry(String.Format("Unable to start the download of Url:{0}! Reason: {1}", m_Feed.FeedUrl, ex.Message));
                // Null stands in for the agent's destination argument; the error event is raised
                // on the caller's thread here.
                OnDownloadError(null, ex);
            }
        }

        /// <summary>
        /// Stops whichever agents exist; only the feed agent has a DownloadTerminated handler
        /// wired.
        /// </summary>
        public void Stop()
        {
            if (m_FeedDownloadAgent != null)
                m_FeedDownloadAgent.Stop();

            if (m_FeedImageDownloadAgent != null)
                m_FeedImageDownloadAgent.Stop();
        }

        public bool IsUpdating
        {
            get
            {
                // Covers only the feed download; an image download in progress does not count.
                return m_FeedDownloadAgent != null && m_FeedDownloadAgent.IsDownloading;
            }
        }

        internal DownloadStatistics Statistics
        {
            get
            {
                return m_Statistics;
            }
        }

        // All events in download agent occur not in UI thread, hence need to sink whatever events are needed
        // and raise something that is UI friendly
        // All events here are expected to invoked on UI thead
        private void OnDownloadTerminated(string destination)
        {
            // Statistics are captured before listeners are notified, so FeedUpdateTerminated
            // handlers can read Statistics.
            CaptureStatistics();
            RssFeedCache.DeleteTempFeedCacheFor(m_Feed);
            if (FeedUpdateTerminated != null)
            {
                FeedUpdateTerminated(m_Feed);
            }
        }

        private void OnDownloadStarted(string destination)
        {
            m_Feed.UpdateFailed = false;
            if (FeedUpdateStarted != null)
            {
                FeedUpdateStarted(m_Feed);
            }
        }

        private void OnDownloadProgress(string destination, long current, long total)
        {
            // The size fields are written only when a handler is subscribed; for example, current
            // 512 and total 2048 leave UpdatedPortion 512 of UpdateSize 2048, a quarter done.
            if (FeedUpdateProgress != null)
            {
                m_Feed.UpdateSize = total;
                m_Feed.UpdatedPortion = current;
                FeedUpdateProgress(m_Feed);
            }
        }

        private void CaptureStatistics()
        {
            // The agent is null on the aggregate path and when UpdateFeed failed before creating
            // it, leaving m_Statistics null.
            if (m_FeedDownloadAgent != null)
            {
                m_Statistics = m_FeedDownloadAgent.Statistics;
            }
        }

        private void OnDownloadError(string destination, Exception ex)
        {
            CaptureStatistics();
            // Set before the event so handlers see the failed state; OnDownloadStarted and
            // OnDownloadCompleted reset it to false.
            m_Feed.UpdateFailed = true;
            RssFeedCache.DeleteTempFeedCacheFor(m_Feed);
            if (FeedUpdateError != null)
            {
                FeedUpdateError(m_Feed, ex);
            }
        }

        private void OnDownloadCompleted(string destination, bool hasNewContent)
        {
            CaptureStatistics();
            // A forced update post-processes even when the agent reports nothing new; otherwise
            // the old cache is kept, its timestamp refreshed and the temp file discarded.
            if (hasNewContent || m_ForceUpdate)
            {
                PostProcessFeed();
            }
            else // No new content at the server, cached feed is up-to-date, so touch our feed cache instead
            {
                RssFeedCache.TouchFeedCacheFor(m_Feed);
                RssFeedCache.DeleteTempFeedCacheFor(m_Feed);
            }

            m_Feed.UpdateFailed = false;
            // FeedDownloaded is deferred while an image downloads; both image callbacks end in
            // OnFeedUpdateCompleted, so listeners get FeedDownloaded whether or not the image
            // arrives.
            if (FeedImageCache.HasImageToDownload(m_Feed))
            {
                DownloadImage();
            }
            else
            {
                OnFeedUpdateCompleted();
            }
        }

        public void DownloadImage()
        {
            // Setup errors such as a bad image URL go through OnFeedImageDownloadFailed, so an
            // image problem is logged but never marks the feed update as failed.
            try
            {
                m_FeedImageDownloadAgent = new DownloadAgent(CoreHelper.SafeCreateUri(m_Feed.FeedImageUrl), FeedImageCache.GetTempFeedImagePath(m_Feed), m_Feed.Credentials);
                m_FeedImageDownloadAgent.DownloadCompleted += new DownloadAgent.DownloadCompletedEvent(OnFeedImageDownloadCompleted);
                m_FeedImageDownloadAgent.DownloadError += new DownloadAgent.DownloadErrorEvent(OnFeedImageDownloadFailed);
                m_FeedImageDownloadAgent.AllowResume = false;

                CoreHelper.WriteTraceEntry("Loading image for: " + m_Feed.FeedImageUrl);

                m_FeedImageDownloadAgent.StartDownload();
            }
            catch (Exception ex)
            {
                OnFeedImageDownloadFailed(string.Empty, ex);
            }
        }

        private void OnFeedImageDownloadFailed(string destination, Exception ex)
        {
            CoreHelper.WriteLogEntry(String.Format("Unable to download image for: {0}! Reason:{1}", m_Feed.FeedImageUrl, ex.Message));
            OnFeedUpdateCompleted();

        }

        private void OnFeedImageDownloadCompleted(string destination, bool ContentUpdated)
        {
            // The completion flag is ignored; the image is formatted only if the temp image file
            // actually exists on disk.
            if (File.Exists(FeedImageCache.GetTempFeedImagePath(m_Feed)))
            {
                FeedImageCache.FormatImage(m_Feed);
                CoreHelper.WriteTraceEntry("Done Loading image for: " + m_Feed.FeedImageUrl);
            }

            OnFeedUpdateCompleted();
        }

        private void OnFeedUpdateCompleted()
        {
            if (FeedDownloaded != null)
                FeedDownloaded(m_Feed);
        }

        private void PostProcessFeed()
        {
            // The temp download is promoted first, so the primary cache holds the new content
            // before it is parsed below.
            RssFeedCache.CopyTempToPrimaryForFeed(m_Feed);

            // Aggregate content always counts as new; its dates and IDs are not tracked.
            if (m_Feed.IsAggregate)
            {
                m_Feed.HasNewContent = true;
                return;
            }

            RssFeed feed = null;
            try
            {
                feed = RssFeedCache.PeekFromCache(m_Feed, RssFeedParser.FeedParseLevel.ItemEssentials);
            }
            catch (CoreHelper.EncounteredOpmlFeedException)
            { 
                // An OPML document ends post-processing here, leaving HasNewContent, the dates and
                // the image URL unchanged.
                return;
            }

            if (feed != null)
            {
                if (!string.IsNullOrEmpty(feed.FeedImageLink))
                    m_Feed.FeedImageUrl = feed.FeedImageLink;

                // Merge the locally persisted read status with the current news feed
                feed.SyncOwnerFeedReadStatus();

                // Change detection prefers the first item's PubDate, then the feed's PubDate, then
                // the first item's ID, and only then assumes new content. HasNewContent is only
                // ever set true here. Example: a stored LastModifiedDate of 10:00 and a first item
                // dated 11:00 sets HasNewContent and stores 11:00; a repeat run at 11:00 changes
                // nothing.
                DateTime? firstItemDate = feed.Items.Count > 0 ? feed.Items[0].PubDate : null;
                DateTime? pubdate = firstItemDate.HasValue ? firstItemDate.GetValueOrDefault() : feed.PubDate;

                int? id = feed.Items.Count > 0 ? feed.Items[0].ItemID : null;
                if (pubdate != null)
                {
                    if (m_Feed.LastModifiedDate != pubdate)
                    {
                        m_Feed.HasNewContent = true;
                        m_Feed.LastModifiedDate = pubdate;
                    }
                }
                else if (id != null)
                {
                    // id is non-null in this branch, so a stored null ID always counts as changed.
                    if (m_Feed.LastItemID != id || m_Feed.LastItemID == null)
                    {
                        m_Feed.HasNewContent = true;
                        m_Feed.LastItemID = id;
                    }
                }
                else
                {
                    // With neither a date nor an ID, every update counts as new.
                    m_Feed.HasNewContent = true;
                    m_Feed.LastModifiedDate = GetLastModifiedDate();
                }

                // Stored for the next non-forced UpdateFeed, which passes it as
                // IgnoreIfNotModifiedSinceDate.
                m_Feed.LastServerModifiedDate = GetLastModifiedDate();
            }
        }

        private DateTime? GetLastModifiedDate()
        {
            // Falls back to the local clock when there is no agent or it reports no last-modified
            // date.
            return (m_FeedDownloadAgent == null) ? DateTime.Now : m_FeedDownloadAgent.LastModifiedDate ?? DateTime.Now;
        }
    }
}
