/*
 * Runs a batch of RSS feed updates one feed at a time through one shared RSSFeedCatcher, and keeps
 * all of its state in static fields. UpdateFeeds first checks that no feed or enclosure download
 * is running. It then resets the queue and the batch statistics, queues the feeds and starts the
 * head of the queue, which stays at the head while it downloads. The catcher's downloaded and
 * error events add a statistics row and move on to the next feed. Once the queue is empty, the
 * feeds are resorted when a date sort order is configured and UpdateCompleted is raised, while a
 * terminated update adds its row but does not advance the queue.
 */
using System;
using System.Collections.Generic;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.FeedCore.Properties;
using System.Windows.Forms;

namespace symenia.Mobile.EvviDor.FeedCore.RSS
{
    public class RssFeedUpdateManager
    {
        public delegate void UpdateEvent();
        /// <summary>
        /// Raised once per batch, after the optional resort in OnUpdateBatchCompleted.
        /// </summary>
        public static event UpdateEvent UpdateCompleted;

        public delegate void FeedChangedEvent(Feed feed);
        public static event FeedChangedEvent FeedChanged;
        /// <summary>
        /// Forwards the catcher's progress callback but passes on only the feed.
        /// </summary>
        public static event FeedChangedEvent FeedUpdateProgress;

        public static event UpdateEvent UpdateCanceled;
        public static event UpdateEvent UpdateStarting;

        /// <summary>
        /// One catcher is reused for every feed, so only one feed downloads at a time; its events
        /// are wired once in the static constructor.
        /// </summary>
        static RSSFeedCatcher m_Catcher = new RSSFeedCatcher();
        /// <summary>
        /// The feed being updated stays at the head (read with Peek) until DoNextFeed dequeues it
        /// after a download or an error.
        /// </summary>
        static Queue<Feed> m_UpdateQueue = new Queue<Feed>();
        /// <summary>
        /// True from PrepareForUpdate until DoNextFeed dequeues the first feed.
        /// </summary>
        static bool m_AtQueueStart = false;
        
        /// <summary>
        /// One row per finished feed; it is cleared at batch start, and DownloadTime is set to the
        /// batch start time.
        /// </summary>
        private static DownloadStatisticsList _UpdateStatistics = new DownloadStatisticsList();

        static RssFeedUpdateManager()
        {
            m_Catcher.FeedDownloaded += OnFeedDownloaded;
            m_Catcher.FeedUpdateStarted += OnFeedUpdateStarted;
            m_Catcher.FeedUpdateError += OnFeedUpdateError;
            m_Catcher.FeedUpdateTerminated += OnFeedUpdateTerminated;
            m_Catcher.FeedUpdateProgress += OnFeedUpdateProgress;
        }

        public static void UpdateFeeds(FeedList todownload)
        {
            // Returns without queueing anything when another download is running, so a batch in
            // progress is left untouched.
            if (!PrepareForUpdate()) return;

            foreach (Feed f in todownload)
            {
                m_UpdateQueue.Enqueue(f);
            }

            // With an empty list the queue stays empty, so this goes straight to batch completion
            // and UpdateCompleted fires without any download.
            UpdateQueuedFeeds();
        }

        public static void TerminateAllUpdates()
        {
            // Stops the current download and drops the remaining feeds; UpdateCanceled is raised
            // even if nothing was running.
            if (m_Catcher.IsUpdating)
                m_Catcher.Stop();

            if (m_UpdateQueue.Count > 0)
                m_UpdateQueue.Clear();

            if (UpdateCanceled != null)
                UpdateCanceled();
        }

        public static bool IsAtQueueStart
        {
            get { return m_AtQueueStart; }
        }

        /// <summary>
        /// Is update process is active
        /// </summary>
        public static bool IsUpdating
        {
            get { return m_Catcher.IsUpdating; }
        }

        public static int QueueCount
        {
            get { return m_UpdateQueue.Count; }
        }

        public static Feed CurrentFeed
        {
            // Returns null once the queue is drained, which UpdateQueuedFeeds treats as the end of
            // the batch.
            get { return m_UpdateQueue.Count == 0 ? null : m_UpdateQueue.Peek(); }
        }

        
        public static DownloadStatisticsList Statistics
        {
            get
            {
                return _UpdateStatistics;
            }
        }

        private static void UpdateFeedInternal(Feed feed)
        {
            // The exception goes to whoever called UpdateQueuedFeeds (UpdateFeeds, or a catcher
            // event through DoNextFeed), and the feeds behind this one are not started.
            if (feed == null || !feed.HasUrl)
                throw new ArgumentException("Error updating feed: both Feed and Feed.URL are required parameters");

            if (UpdateStarting != null)
                UpdateStarting();

            // InitializeCatcher must come first because UpdateFeed builds its agent from this
            // feed; passing false keeps the cached size and date checks.
            m_Catcher.InitializeCatcher(feed);
            m_Catcher.UpdateFeed(false);
        }

        private static bool PrepareForUpdate()
        {
            // Either a feed update or an enclosure download blocks a new batch; the user sees a
            // message box and the queue and statistics stay as they were.
            if (m_Catcher.IsUpdating || EnclosureDownloadManager.IsDownloading)
            {
                MessageBox.Show(
                   Resources.AnotherDownloadInProgressMsg,
                   Resources.AnotherDownloadInProgressTitle,
                   MessageBoxButtons.OK,
                   MessageBoxIcon.Exclamation,
                   MessageBoxDefaultButton.Button1);
                return false;
            }
            m_UpdateQueue.Clear();
            m_AtQueueStart = true;
            OnUpdateBatchStarted();     // also when the first feed never starts a download
            return true;
        }

        private static void UpdateQueuedFeeds()
        {
            if (CurrentFeed != null)
            {
                UpdateFeedInternal(CurrentFeed);
            }
            else
            {
                OnUpdateBatchCompleted();
            }
        }

        static void OnFeedUpdateError(Feed aFeed, Exception ex)
        {
            OnFeedChanged(aFeed);
            UpdateStatistics(aFeed, ex);
            DoNextFeed();
        }


        static void OnFeedUpdateStarted(Feed aFeed)
        {
            // True only while the first feed is still at the head, so the batch statistics are
            // reset again when that first download actually starts.
            if (IsAtQueueStart)
            {
                OnUpdateBatchStarted();
            }
            OnFeedChanged(aFeed);
        }

        static void OnUpdateBatchStarted()
        {
            CoreHelper.WriteTraceEntry("Update Batch Started!");
            _UpdateStatistics.Clear();
            _UpdateStatistics.DownloadTime = DateTime.Now;
        }

        static void OnUpdateBatchCompleted()
        {
            CoreHelper.WriteTraceEntry("Update Batch Completed!");
            // Only date-based sort orders resort the whole tree, starting from RootFeed.
            if (Configuration.FeedsSortOrder == CoreHelper.SortOrder.ByDateAsc ||
            Configuration.FeedsSortOrder == CoreHelper.SortOrder.ByDateDesc)
                FeedRepository.SortFeeds(FeedRepository.RootFeed);

            if (UpdateCompleted != null)
                UpdateCompleted();
        }
        
        static void OnFeedUpdateTerminated(Feed aFeed)
        {
            OnFeedChanged(aFeed);
            // Raised when the feed's update was terminated: its row in the report says so.
            UpdateStatistics(aFeed, null);
            // The row that UpdateStatistics just appended is the last one, so index Count - 1
            // marks it; no DoNextFeed follows, so the queue is not advanced here.
            _UpdateStatistics[_UpdateStatistics.Count - 1].Terminated = true;
        }

        static void OnFeedDownloaded(Feed aFeed)
        {
            OnFeedChanged(aFeed);
            UpdateStatistics(aFeed, null);
            DoNextFeed();
        }

        /// <summary>
        /// This function dequeues current feed and starts updating other feeds (if any)
        /// </summary>
        private static void DoNextFeed()
        {
            // The guard keeps Dequeue from throwing on an empty queue, for example after
            // TerminateAllUpdates cleared it; UpdateQueuedFeeds then starts the new head or
            // completes the batch.
            if (m_UpdateQueue.Count > 0)
            {
                m_UpdateQueue.Dequeue();
                m_AtQueueStart = false;
            }
            UpdateQueuedFeeds();
        }

        static void UpdateStatistics(Feed aFeed, Exception ex)
        {
            // a feed that failed before its download started has no statistics of its own
            DownloadStatistics stats = m_Catcher.Statistics ?? new DownloadStatistics();
            // OwnerFeed ties the row to its feed; an exception is stored only on the error path.
            stats.OwnerFeed = aFeed;
            if (ex != null)
                stats.LastException = ex;
            _UpdateStatistics.Add(stats);
        }

        static void OnFeedUpdateProgress(Feed aFeed)
        {
            if (FeedUpdateProgress != null)
                FeedUpdateProgress(aFeed);
        }

        static void OnFeedChanged(Feed aFeed)
        {
            if (FeedChanged != null)
            {
                FeedChanged(aFeed);
            }
        }
    }
}
