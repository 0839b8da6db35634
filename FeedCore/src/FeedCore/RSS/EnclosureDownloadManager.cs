/*
 * Downloads feed enclosures one at a time from a queue of feed/enclosure pairs, driving a single
 * EnclosureDownloader and re-raising its callbacks as static events. A request passes
 * PrepareForDownload, which resets the queue and the retry list, then DownloadQueuedEnclosures
 * peeks the head and DownloadEnclosureInternal starts the downloader on its track. The head stays
 * queued while it downloads; the completed and failed handlers dequeue it and call
 * DownloadQueuedEnclosures again, so this callback chain walks the queue until it is empty and the
 * batch completes. A failed item gets at most one retry without progress in between, unless the
 * error looks permanent, and a lost network connection cancels the whole batch.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;
using symenia.Mobile.EvviDor.FeedCore.Properties;

namespace symenia.Mobile.EvviDor.FeedCore.RSS
{
    public static class EnclosureDownloadManager
    {
        public delegate void DownloadEvent();
        public delegate void EnclosureDownloadEvent(Track t);
        public delegate void EnclosureDownloadStartingEvent(Track t, bool isRetrying);

        public static event DownloadEvent DownloadBatchCompleted;
        public static event DownloadEvent DownloadBatchCanceled;

        public static event EnclosureDownloadEvent EnclosureDownloadCompleted;
        public static event EnclosureDownloadEvent EnclosureDownloadFailed;
        public static event EnclosureDownloadEvent EnclosureDownloadProgress;
        public static event EnclosureDownloadEvent EnclosureDownloadTerminated;
        public static event EnclosureDownloadEvent EnclosureDownloadStarted;

        public static event EnclosureDownloadStartingEvent EnclosureDownloadStarting;

        
        /// <summary>
        /// Statistics collected for each finished or failed download of the current batch; cleared
        /// when a batch starts.
        /// </summary>
        private static readonly DownloadStatisticsList _DownloadStats = new DownloadStatisticsList();
        private static readonly EnclosureDownloader m_Downloader = new EnclosureDownloader();
        private static readonly EnclosureDownloadQueue m_DownloadQueue = new EnclosureDownloadQueue();
        /// <summary>
        /// Keyed by enclosure URL; the value is the retries still allowed. A value of 1 means one
        /// failure and a pending retry; 0 means the item was given up, which FailedDownloadsCount
        /// counts. Progress or completion removes the entry.
        /// </summary>
        private static readonly Dictionary<string, int> m_RetryList = new Dictionary<string,int>();

        /// <summary>
        /// Set by PrepareForDownload and cleared by OnDownloadBatchStarted, so the batch-start
        /// reset runs once per batch.
        /// </summary>
        private static bool m_AtQueueStart = false;

        public static Feed CurrentFeed
        {
            get
            {
                // The head is the item in progress, since it is only dequeued after it finishes or
                // is given up.
                if (m_DownloadQueue.Count == 0)
                    return null;
                return m_DownloadQueue.Peek().Key;
            }
        }

        public static bool IsAtQueueStart
        {
            get { return m_AtQueueStart; }
        }

        public static bool IsDownloading
        {
            get { return m_Downloader.IsDownloading; }
        }

        public static DownloadStatisticsList Statistics
        {
            get { return _DownloadStats; }
        }

        public static int FailedDownloadsCount
        {
            get 
            {
                int ct = 0;
                foreach (KeyValuePair<string, int> item in m_RetryList) 
                {
                    if (item.Value <= 0)
                        ct++;
                }
                return ct; 
            }
        }

        /// <summary>
        /// Counts items enqueued since the queue was last empty, including finished ones, unlike
        /// QueueCount, which drops them as they are dequeued.
        /// </summary>
        public static int DownloadCount
        {
            get { return m_DownloadQueue.DownloadCount; }
        }

        public static int QueueCount
        {
            get { return m_DownloadQueue.Count; }
        }

        static EnclosureDownloadManager()
        {
            m_Downloader.EnclosureDownloadCompleted += new EnclosureDownloader.OnDownloadCompletedEvent(OnDownloadCompleted);
            m_Downloader.EnclosureDownloadFailed += new EnclosureDownloader.OnDownloadErrorEvent(OnDownloadFailed);
            m_Downloader.EnclosureDownloadProgress += new EnclosureDownloader.OnDownloadProgressEvent(OnDownloadProgress);
            m_Downloader.EnclosureDownloadTerminated += new EnclosureDownloader.OnDownloadTerminatedEvent(OnDownloadTerminated);
            m_Downloader.EnclosureDownloadStarted += new EnclosureDownloader.OnDownloadStartedEvent(OnDownloadStarted);
        }

        /// <summary>
        /// Always goes through PrepareForDownload, so a single-track request made while a download
        /// runs is refused with a message rather than appended.
        /// </summary>
        public static void DownloadEnclosure(Track track)
        {
            if (!PrepareForDownload())
                return;

            RssEnclosure enclosure = new RssEnclosure(track.Url, track.DownloadSize);
            KeyValuePair<Feed, RssEnclosure> item = new KeyValuePair<Feed, RssEnclosure>(track.ParentFeed, enclosure);
            m_DownloadQueue.Enqueue(item);
            DownloadQueuedEnclosures();
        }

        /// <summary>
        /// With a download running and items still queued, the pairs join the running batch without
        /// a reset and EnclosureDownloadStarting is raised with a null track; otherwise a new batch
        /// is prepared, discarding whatever was queued.
        /// </summary>
        public static void DownloadEnclosures(List<KeyValuePair<Feed, RssEnclosure>> todownload)
        {
            if (m_Downloader.IsDownloading && m_DownloadQueue.Count > 0)
            {
                m_DownloadQueue.Enqueue(todownload);
                OnEnclosureDownloadStarting(null);
                return;
            }
            if (!PrepareForDownload())
                return;

            m_DownloadQueue.Enqueue(todownload);
            DownloadQueuedEnclosures();
        }

        public static void TerminateAllDownloads()
        {
            // Stops the transfer before clearing the queue; history is saved and the cancel event
            // raised even when nothing was running.
            if (m_Downloader.IsDownloading)
                m_Downloader.Stop();
            if (m_DownloadQueue.Count > 0)
                m_DownloadQueue.Clear();

            EnclosureDownloadHistory.SaveHistory();

            if (DownloadBatchCanceled != null)
                DownloadBatchCanceled();
        }

        /// <summary>
        /// Old tracks of the feed are pruned before the local track is found or created; a missing
        /// enclosure length gives a download size of 0.
        /// </summary>
        private static void DownloadEnclosureInternal(Feed feed, string Url, DateTime? pubDate, long? downloadSize)
        {
            if ((feed == null) || (string.IsNullOrEmpty(Url)))
                throw new ArgumentException("Error downloading enclosure: both Feed and Uri are required parameters");

            FeedRepository.DeleteOldTracksForFeed(feed, true);

            Track track = FeedRepository.FindOrCreateLocalTrack(feed, Url, pubDate);
            if (track != null)
            {
                OnEnclosureDownloadStarting(track);
                track.DownloadSize = downloadSize.HasValue ? downloadSize.Value : 0;
                m_Downloader.Track = track;
                m_Downloader.Start();
            }
            else
            {
                // already downloaded or no folder for it: go on with the queue
                m_DownloadQueue.Dequeue();
                DownloadQueuedEnclosures();
            }
        }

        /// <summary>
        /// Never dequeues: callers remove finished or skipped items before calling it, so on return
        /// the head is the item being started, or an empty queue completes the batch.
        /// </summary>
        private static void DownloadQueuedEnclosures()
        {
            if (IsAtQueueStart)
                OnDownloadBatchStarted();
            if (m_DownloadQueue.Count > 0)
            {
                KeyValuePair<Feed, RssEnclosure> item = m_DownloadQueue.Peek();
                DownloadEnclosureInternal(item.Key, item.Value.Url, item.Value.PubDate, item.Value.Length);
            }
            else
            {
                OnDownloadBatchCompleted();
            }
        }

        /// <summary>
        /// A track whose URL already has a retry entry is reported as a retry; a null track, used
        /// when items join a running batch, never is.
        /// </summary>
        private static void OnEnclosureDownloadStarting(Track t)
        {
            // Check for retry
            bool isRetrying = false;
            if (t != null && m_RetryList.ContainsKey(t.Url))
            {
                isRetrying = true;
            }
            if (EnclosureDownloadStarting != null)
                EnclosureDownloadStarting(t, isRetrying);
        }

        /// <summary>
        /// Returns false after a modal warning when the device is not connected or a download or
        /// feed update is running; otherwise it wipes the retry list and queue and marks a new
        /// batch.
        /// </summary>
        private static bool PrepareForDownload()
        {
            if (!CoreHelper.IsDeviceConnected())
            {
                MessageBox.Show(
                    Resources.DeviceNotConnectedMsg,
                    Resources.DeviceNotConnectedTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
                return false;
            }
            if (m_Downloader.IsDownloading || RssFeedUpdateManager.IsUpdating)
            {
                MessageBox.Show(
                    Resources.AnotherDownloadInProgressMsg,
                    Resources.AnotherDownloadInProgressTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
                return false;
            }

            m_RetryList.Clear();
            m_DownloadQueue.Clear();
            m_AtQueueStart = true;
            return true;
        }

        /// <summary>
        /// Statistics are recorded first, while the downloader's statistics still belong to this
        /// track. Dequeueing after subscribers run keeps CurrentFeed reporting this track's feed
        /// inside their handlers.
        /// </summary>
        private static void OnDownloadCompleted(Track t)
        {
            UpdateStatistics(t);
            if (m_RetryList.ContainsKey(t.Url))
                m_RetryList.Remove(t.Url);

            t.LoadTrackNameFromFile();
            t.ParentFeed.NumDownloadedEnclosures += 1;

            if (EnclosureDownloadCompleted != null)
                EnclosureDownloadCompleted(t);

            m_DownloadQueue.Dequeue();
            DownloadQueuedEnclosures();
        }

        private static void UpdateStatistics(Track t)
        {
            if (m_Downloader.Statistics != null)
            {
                m_Downloader.Statistics.OwnerTrack = t;
                m_Downloader.Statistics.OwnerFeed = t.ParentFeed;
                _DownloadStats.Add(m_Downloader.Statistics);
            }
        }

        private static void OnDownloadStarted(Track t)
        {
            if (EnclosureDownloadStarted != null)
                EnclosureDownloadStarted(t);
        }

        private static void OnDownloadTerminated(Track t)
        {
            if (EnclosureDownloadTerminated != null)
                EnclosureDownloadTerminated(t);
        }

        /// <summary>
        /// Any progress clears the URL's retry entry, so a later failure starts again with a fresh
        /// retry.
        /// </summary>
        private static void OnDownloadProgress(Track t)
        {
            // Reset on progress
            if (m_RetryList.ContainsKey(t.Url))
                m_RetryList.Remove(t.Url);

            if (EnclosureDownloadProgress != null)
                EnclosureDownloadProgress(t);
        }

        /// <summary>
        /// When a retry is allowed the item stays at the head and DownloadQueuedEnclosures restarts
        /// it; otherwise it is dequeued and its track deleted when t.Exists is false. A
        /// network-connection failure ends the batch through TerminateAllDownloads instead of
        /// moving on.
        /// </summary>
        private static void OnDownloadFailed(Track t, Exception ex)
        {
            UpdateStatistics(t);
            if (!ShouldRetry(t, ex))
            {
                m_DownloadQueue.Dequeue();
                if (!t.Exists)
                {
                    FeedRepository.DeleteTrack(t, true);
                }
            }

            if (EnclosureDownloadFailed != null)
                EnclosureDownloadFailed(t);

            if (ex is CoreHelper.UnableToEstablishNetworkConnectionException)
                TerminateAllDownloads();
            else
                DownloadQueuedEnclosures();
        }

        /// <summary>
        /// Example: a URL's first failure stores 1 and returns true; a second failure with no
        /// progress between lowers it to 0 and returns false. Out-of-memory, storage and the listed
        /// WebException statuses store 0 at once, so they are never retried.
        /// </summary>
        private static bool ShouldRetry(Track t, Exception ex)
        {
            bool shouldRetry = true;

            if (ex is OutOfMemoryException)     // Do not attempt to retry if cause is Out Of Memory
                shouldRetry = false;

            if (ex is CoreHelper.IssuficientStorageSpaceException)   // It it's a storage space problem... abort
                shouldRetry = false;

            if (ex is System.Net.WebException)
            {
                // Do not attempt to retry if cause is a permanent problem such as trust or proxy failure
                System.Net.WebException wex = ex as System.Net.WebException;
                System.Net.WebExceptionStatus status = wex.Status;
                System.Net.WebExceptionStatus[] shouldntRetry = { 
                    System.Net.WebExceptionStatus.ProtocolError,
                    System.Net.WebExceptionStatus.ProxyNameResolutionFailure,
                    System.Net.WebExceptionStatus.ServerProtocolViolation,
                    System.Net.WebExceptionStatus.TrustFailure
                };

                foreach (System.Net.WebExceptionStatus st in shouldntRetry)
                    if (status == st)
                    {
                        shouldRetry = false;
                        break;
                    }
            }

            if (shouldRetry)
            {
                if (m_RetryList.ContainsKey(t.Url))
                    m_RetryList[t.Url] = m_RetryList[t.Url] - 1;
                else 
                    m_RetryList[t.Url] = 1;
            }
            else
                m_RetryList[t.Url] = 0;

            return m_RetryList[t.Url] > 0;
        }

        /// <summary>
        /// Clearing the flag keeps later DownloadQueuedEnclosures calls in the same batch from
        /// wiping the statistics.
        /// </summary>
        private static void OnDownloadBatchStarted()
        {
            _DownloadStats.Clear();
            _DownloadStats.DownloadTime = DateTime.Now;
            m_AtQueueStart = false;
        }

        private static void OnDownloadBatchCompleted()
        {
            EnclosureDownloadHistory.SaveHistory();

            if (DownloadBatchCompleted != null)
                DownloadBatchCompleted();
        }

        /// <summary>
        /// Enqueueing into an empty queue restarts DownloadCount at 1 and each further accepted
        /// item adds 1, so three pairs give 1, 2, 3; a pair equal to one already queued is skipped
        /// and not counted.
        /// </summary>
        private class EnclosureDownloadQueue : Queue<KeyValuePair<Feed, RssEnclosure>>
        {
            public int DownloadCount = 0;

            public void Enqueue(List<KeyValuePair<Feed, RssEnclosure>> items)
            {
                foreach (KeyValuePair<Feed, RssEnclosure> item in items)
                {
                    Enqueue(item);
                }
            }

            /// <summary>
            /// Will not allow the enqueuing of an item already in the queue
            /// </summary>
            /// <param name="item"></param>
            public new void Enqueue(KeyValuePair<Feed, RssEnclosure> item)
            {
                if (this.Contains(item))
                    return;

                if (Count == 0)
                    DownloadCount = 1;
                else
                    DownloadCount++;

                base.Enqueue(item);
            }
        }
    }
}
