/*
 * Downloads one feed at a time through a DownloadAgent and turns the agent's callbacks into
 * feed-level events. InitializeCatcher picks the feed, then UpdateFeed builds a fresh agent that
 * writes to the feed's temporary cache path and starts it. On completion the temporary file
 * becomes the primary cache copy when there is new content or the update was forced; otherwise it
 * is deleted, as it also is on error or termination. Each of those three outcomes copies the
 * agent's statistics first, so a listener can read Statistics inside the event it receives.
 */
using System;
using symenia.Mobile.EvviDor.Objects.RSS;
using symenia.Mobile.EvviDor.FeedCore.RSS;

namespace symenia.Mobile.EvviDor.Objects
{
    public delegate void FeedUpdatedEvent(Feed feed);
    public delegate void FeedUpdateErrorEvent(Feed feed, Exception ex);
    public delegate void FeedUpdateStartedEvent(Feed feed);
    public delegate void FeedUpdateProgress(Feed feed, int percent, long currentBytes,long totalBytes);
    public delegate void FeedUpdateTerminatedEvent(Feed feed);

    public class RSSFeedCatcher
    {
        Feed m_Feed;
        /// <summary>
        /// Kept for OnDownloadCompleted, where a forced update keeps the download even without new
        /// content.
        /// </summary>
        bool m_ForceUpdate;
        DownloadAgent m_DownloadAgent;
        /// <summary>
        /// Null until the first outcome; replaced with the agent's statistics on completion, error
        /// or termination.
        /// </summary>
        DownloadStatistics m_Statistics;

        public event FeedUpdatedEvent FeedDownloaded;
        public event FeedUpdateErrorEvent FeedUpdateError;
        public event FeedUpdateProgress FeedUpdateProgress;
        public event FeedUpdateStartedEvent FeedUpdateStarted;
        public event FeedUpdateTerminatedEvent FeedUpdateTerminated;

        public void InitializeCatcher(Feed feed)
        {
            m_Feed = feed;
        }

        public void UpdateFeed(bool forceUpdate)
        {
            // A new agent is made for every update, and the handlers are attached to that agent
            // only.
            m_DownloadAgent = 
                new DownloadAgent(m_Feed.FeedUri, RssFeedCache.GetFeedTempPath(m_Feed.FeedUri));
            m_DownloadAgent.DownloadCompleted += OnDownloadCompleted;
            m_DownloadAgent.DownloadError += OnDownloadError;
            m_DownloadAgent.DownloadProgress += OnDownloadProgress;
            m_DownloadAgent.DownloadStarted += OnDownloadStarted;
            m_DownloadAgent.DownloadTerminated += OnDownloadTerminated;
            m_DownloadAgent.AllowResume = false;

            m_ForceUpdate = forceUpdate;

            if (!m_ForceUpdate)
            {
                long cachedSize = RssFeedCache.GetCachedFileSize(m_Feed.FeedUri);
                // -1 means there is no cached copy; in that case neither IgnoreIfSize nor
                // IgnoreIfNotModifiedSinceDate is set.
                if (cachedSize != -1)
                {
                    m_DownloadAgent.IgnoreIfSize = cachedSize;
                    m_DownloadAgent.IgnoreIfNotModifiedSinceDate = m_Feed.LastModifiedDate;
                }
            }

            m_DownloadAgent.StartDownload();
        }

        public void Stop()
        {
            if (m_DownloadAgent != null)
                m_DownloadAgent.Stop();
        }

        public bool IsUpdating
        {
            // False before the first UpdateFeed, because no agent exists yet.
            get { return m_DownloadAgent != null && m_DownloadAgent.IsDownloading; }
        }

        internal DownloadStatistics Statistics
        {
            get { return m_Statistics; }
        }

        void OnDownloadTerminated(string destination)
        {
            m_Statistics = m_DownloadAgent.Statistics;
            RssFeedCache.DeleteTempFeedCacheFor(m_Feed);
            
            if (FeedUpdateTerminated != null)
                FeedUpdateTerminated(m_Feed);
        }

        void OnDownloadStarted(string destination)
        {
            // Cleared when a new attempt starts, so an earlier failure flag does not stay set
            // during the download.
            m_Feed.UpdateFailed = false;

            if (FeedUpdateStarted != null)
                FeedUpdateStarted(m_Feed);
        }

        void OnDownloadProgress(string destination, long current, long total)
        {
            if (FeedUpdateProgress != null)
            {
                decimal ratio = 0;

                // Example: 512 of 2048 bytes gives 25; a total of 0, a negative value or a current
                // above the total reports 0, and the int cast truncates 33.3 to 33.
                if (current >= 0 && total > 0 && total >= current)
                    ratio = ((decimal)current / (decimal)total) * 100;

                FeedUpdateProgress(m_Feed, (int)ratio, current, total);
            }
        }

        void OnDownloadError(string destination, Exception ex)
        {
            m_Statistics = m_DownloadAgent.Statistics;
            // Set only here; OnDownloadStarted and OnDownloadCompleted clear it.
            m_Feed.UpdateFailed = true;

            RssFeedCache.DeleteTempFeedCacheFor(m_Feed);

            if (FeedUpdateError != null)
                FeedUpdateError(m_Feed, ex);
        }

        void OnDownloadCompleted(string destination, bool hasNewContent)
        {
            m_Statistics = m_DownloadAgent.Statistics;
            
            if (hasNewContent || m_ForceUpdate)
            {
                RssFeedCache.CopyTempToPrimaryForFeed(m_Feed);
                m_Feed.HasNewContent = true;
                // Uses the agent's date, or the local time when the agent has none; this date is
                // what the next non-forced update passes to the agent.
                m_Feed.LastModifiedDate = m_DownloadAgent.LastModifiedDate ?? DateTime.Now;
            }
            else
            {
                RssFeedCache.DeleteTempFeedCacheFor(m_Feed);
            }

            m_Feed.UpdateFailed = false;

            if (FeedDownloaded != null)
                FeedDownloaded(m_Feed);
        }
    }
}
