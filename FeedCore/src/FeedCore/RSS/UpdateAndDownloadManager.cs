/*
 * Runs a batch in two phases driven by events: StartUpdateDownload copies the feed list,
 * subscribes to the update and download managers and starts the update. When the update completes,
 * OnUpdateCompleted reads each feed's cached document for new enclosures and either ends the batch
 * or starts the download phase. Completion or cancellation from either manager, or TerminateAll,
 * goes through EndBatch, which unsubscribes and writes an HTML report. The static flags
 * m_IsWorking and m_Downloading record the phase, and every handler checks them to ignore events
 * that do not belong to the current phase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.FeedCore.Properties;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;
using symenia.Mobile.EvviDor.FeedCore.RSS.Parsers;

namespace symenia.Mobile.EvviDor.FeedCore.RSS
{
    /// <summary>
    /// One-step update: updates a list of feeds, then hands the new enclosures of those feeds to the
    /// EnclosureDownloadManager. The report of the batch goes to Configuration.FeedUpdateLogFilePath.
    /// </summary>
    public static class UpdateAndDownloadManager
    {
        public delegate void UpdateAndDownloadEvent();
        public delegate void ProcessingEvent(int numItems);

        /// <summary>The whole batch (update and downloads) has finished; not raised when canceled.</summary>
        public static event UpdateAndDownloadEvent UpdateAndDownloadBatchCompleted;
        /// <summary>A batch of numItems feeds starts.</summary>
        public static event ProcessingEvent ProcessingStarted;
        /// <summary>The batch of numItems feeds was canceled.</summary>
        public static event ProcessingEvent ProcessingCanceled;
        /// <summary>The numItems feeds are updated and none has anything to download.</summary>
        public static event ProcessingEvent ProcessingCompleted;

        /// <summary>
        /// The batch's own copy of the feeds; it stays after the batch so the report and the events
        /// can use its count.
        /// </summary>
        private static FeedList m_Feeds = new FeedList();
        private static bool m_IsWorking = false;
        /// <summary>
        /// Set only once enclosures are handed over; EndBatch does not reset it, so the report
        /// knows whether to add episode statistics.
        /// </summary>
        private static bool m_Downloading = false;
        private static DateTime m_StartTime;

        /// <summary>
        /// True from the start of a batch until its downloads end or it is canceled.
        /// </summary>
        public static bool IsWorking
        {
            get { return m_IsWorking; }
        }

        public static void StartUpdateDownload(FeedList feeds)
        {
            // While anything else is updating or downloading, the request is refused with a
            // message and no state changes.
            if (m_IsWorking || RssFeedUpdateManager.IsUpdating || EnclosureDownloadManager.IsDownloading)
            {
                MessageBox.Show(Resources.AnotherDownloadInProgressMsg, Resources.AnotherDownloadInProgressTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }

            // Copied into a new list, so later changes to the caller's list do not alter the
            // running batch.
            m_Feeds = new FeedList();
            m_Feeds.AddRange(feeds);
            m_IsWorking = true;
            m_Downloading = false;
            m_StartTime = DateTime.Now;

            // attached per batch, so that the handlers the views attached earlier run first
            RssFeedUpdateManager.UpdateCompleted += OnUpdateCompleted;
            RssFeedUpdateManager.UpdateCanceled += OnBatchCanceled;
            EnclosureDownloadManager.DownloadBatchCompleted += OnDownloadBatchCompleted;
            EnclosureDownloadManager.DownloadBatchCanceled += OnBatchCanceled;

            if (ProcessingStarted != null)
                ProcessingStarted(m_Feeds.Count);

            // Called after the handlers are attached, so a completion raised while starting still
            // reaches OnUpdateCompleted.
            RssFeedUpdateManager.UpdateFeeds(m_Feeds);
        }

        public static void TerminateAll()
        {
            if (!m_IsWorking)
                return;

            // Only the manager of the current phase is stopped; the batch is then ended here, and
            // any cancel event that follows finds m_IsWorking false and does nothing.
            if (m_Downloading)
                EnclosureDownloadManager.TerminateAllDownloads();
            else
                RssFeedUpdateManager.TerminateAllUpdates();

            OnBatchCanceled();
        }

        private static void OnUpdateCompleted()
        {
            // Ignores completions that arrive outside a batch or after the download phase began.
            if (!m_IsWorking || m_Downloading)
                return;

            List<KeyValuePair<Feed, RssEnclosure>> toDownload = GetNewEnclosures();
            // EndBatch runs before the events, so the report is already written and IsWorking is
            // false when listeners react.
            if (toDownload.Count == 0)
            {
                EndBatch();
                if (ProcessingCompleted != null)
                    ProcessingCompleted(m_Feeds.Count);
                if (UpdateAndDownloadBatchCompleted != null)
                    UpdateAndDownloadBatchCompleted();
                return;
            }

            // Set before DownloadEnclosures so that a completion or cancel raised during that call
            // is accepted as belonging to the download phase.
            m_Downloading = true;
            EnclosureDownloadManager.DownloadEnclosures(toDownload);

            // the download manager declined the batch (no connection)
            if (m_IsWorking && !EnclosureDownloadManager.IsDownloading && EnclosureDownloadManager.QueueCount == 0)
                OnBatchCanceled();
        }

        private static void OnDownloadBatchCompleted()
        {
            // Only the download phase ends here; a download batch finishing during the update
            // phase is not this batch's.
            if (!m_IsWorking || !m_Downloading)
                return;

            EndBatch();
            if (UpdateAndDownloadBatchCompleted != null)
                UpdateAndDownloadBatchCompleted();
        }

        private static void OnBatchCanceled()
        {
            // Makes repeated cancels harmless: ProcessingCanceled is raised once per batch.
            if (!m_IsWorking)
                return;

            EndBatch();
            if (ProcessingCanceled != null)
                ProcessingCanceled(m_Feeds.Count);
        }

        private static void EndBatch()
        {
            // Cleared before unsubscribing, so any event still in flight is rejected by the
            // handlers' guards.
            m_IsWorking = false;
            RssFeedUpdateManager.UpdateCompleted -= OnUpdateCompleted;
            RssFeedUpdateManager.UpdateCanceled -= OnBatchCanceled;
            EnclosureDownloadManager.DownloadBatchCompleted -= OnDownloadBatchCompleted;
            EnclosureDownloadManager.DownloadBatchCanceled -= OnBatchCanceled;
            WriteUpdateLog();
        }

        /// <summary>
        /// The enclosures of the updated feeds that are neither downloaded nor in the download
        /// history, at most the feed's one-step limit each, from the top of the feed.
        /// </summary>
        private static List<KeyValuePair<Feed, RssEnclosure>> GetNewEnclosures()
        {
            List<KeyValuePair<Feed, RssEnclosure>> toDownload = new List<KeyValuePair<Feed, RssEnclosure>>();
            foreach (Feed feed in m_Feeds)
            {
                // Feeds whose update failed, that do not allow enclosures or that opt out of
                // one-step download add nothing.
                if (feed.UpdateFailed || !feed.AllowEnclosures || !feed.IncludeInOneStepDownload)
                    continue;
                try
                {
                    // The enclosure level of parsing is enough here; null means nothing is cached,
                    // and the feed is skipped.
                    RssFeed rss = RssFeedCache.PeekFromCache(feed, RssFeedParser.FeedParseLevel.ItemAndEnclosureEssentials);
                    if (rss == null)
                        continue;

                    List<RssEnclosure> enclosures = rss.GetDownloadableEnclosures(feed.MaxEnclosuresToOneStepDownload);
                    // The per-feed counters start again for each batch, with the available count
                    // set to this batch's share.
                    feed.NumDownloadedEnclosures = 0;
                    feed.NumEnclosuresAvailableForDownload = enclosures.Count;
                    foreach (RssEnclosure enclosure in enclosures)
                        toDownload.Add(new KeyValuePair<Feed, RssEnclosure>(feed, enclosure));
                }
                catch (Exception ex)
                {
                    // A feed that cannot be read, an OPML document included, is logged and
                    // skipped; the other feeds still count.
                    CoreHelper.WriteLogEntry(String.Format("Unable to read the enclosures of {0}! Reason: {1}", feed.FeedUrl, ex.Message));
                }
            }
            return toDownload;
        }

        #region Update report

        private static void WriteUpdateLog()
        {
            try
            {
                StringBuilder html = new StringBuilder();
                html.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"/><title>Update Report</title></head><body>");
                html.AppendFormat("<h3>Update of {0} feed(s), {1}</h3>", m_Feeds.Count, CoreHelper.FormatDateTime(m_StartTime));
                AppendStatistics(html, "Feed", RssFeedUpdateManager.Statistics);
                if (m_Downloading)
                    AppendStatistics(html, "Episode", EnclosureDownloadManager.Statistics);
                html.Append("</body></html>");
                // The report overwrites the previous one; a failure to write it is only logged and
                // never ends the batch differently.
                File.WriteAllText(Configuration.FeedUpdateLogFilePath, html.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                CoreHelper.WriteLogEntry("Unable to write the update report! " + ex.Message);
            }
        }

        private static void AppendStatistics(StringBuilder html, string heading, DownloadStatisticsList list)
        {
            html.AppendFormat("<table border=\"1\" cellspacing=\"0\"><tr><th>{0}</th><th>Result</th><th>Size</th><th>First byte (ms)</th><th>Time (ms)</th></tr>", heading);
            foreach (DownloadStatistics stats in list)
            {
                // The name comes from the track, else the feed, else stays empty; the url falls
                // back to the feed's url.
                string name = stats.OwnerTrack != null ? stats.OwnerTrack.Name : (stats.OwnerFeed != null ? stats.OwnerFeed.Name : String.Empty);
                string url = stats.Url ?? (stats.OwnerFeed != null ? stats.OwnerFeed.FeedUrl : null);
                // The first match wins: an entry with an exception shows "Failed" even if it was
                // also terminated, and one neither skipped nor completed shows "Incomplete".
                string result = stats.LastException != null ? "Failed: " + stats.LastException.Message :
                    stats.Terminated ? "Canceled" : stats.DownloadSkipped ? "Not modified" : stats.CompletedNormaly ? "OK" : "Incomplete";

                // Name, url and result are escaped so markup characters in them cannot break the
                // table.
                html.AppendFormat("<tr><td>{0}<br/><small>{1}</small></td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td></tr>",
                    SecurityElement.Escape(name), SecurityElement.Escape(url), SecurityElement.Escape(result),
                    CoreHelper.GetFileLengthAsString(stats.DownloadedSize), stats.TimeToFirstByte, stats.DownloadTime);
            }
            html.Append("</table>");
        }

        #endregion
    }
}
