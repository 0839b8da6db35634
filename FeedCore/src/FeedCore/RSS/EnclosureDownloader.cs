/*
 * Downloads the enclosure of one Track through a DownloadAgent and turns the agent's callbacks
 * into Track-based events. The caller sets Track and then calls Start, which builds the agent from
 * the track's URL, its TrackPath and the parent feed's credentials, and subscribes the private
 * handlers. Each handler updates the track's DownloadStatus, and some also update the parent
 * feed's DownloadFailed flag, before raising the matching public event. The agent is kept in a
 * static field, so IsDownloading, Statistics and Stop act on the most recently created agent
 * across all instances. Completed downloads are recorded in EnclosureDownloadHistory.
 */
using System;

namespace symenia.Mobile.EvviDor.FeedCore.RSS
{
    internal class EnclosureDownloader
    {
        public delegate void OnDownloadCompletedEvent(Track t);
        public event OnDownloadCompletedEvent EnclosureDownloadCompleted;

        public delegate void OnDownloadErrorEvent(Track t, Exception ex);
        public event OnDownloadErrorEvent EnclosureDownloadFailed;

        public delegate void OnDownloadProgressEvent(Track t);
        public event OnDownloadProgressEvent EnclosureDownloadProgress;

        public delegate void OnDownloadTerminatedEvent(Track t);
        public event OnDownloadTerminatedEvent EnclosureDownloadTerminated;

        public delegate void OnDownloadStartedEvent(Track t);
        public event OnDownloadStartedEvent EnclosureDownloadStarted;

        /// <summary>
        /// Must be set before Start. Every handler reads this field to decide which track to
        /// update.
        /// </summary>
        private Track m_CurrentTrack;
        public Track Track
        {
            get { return m_CurrentTrack; }
            set { m_CurrentTrack = value; }
        }

        /// <summary>
        /// Shared by all instances; each Start replaces it.
        /// </summary>
        private static DownloadAgent m_Agent = null;
        public bool IsDownloading
        {
            get
            {
                return m_Agent != null && m_Agent.IsDownloading;
            }
        }

        /// <summary>
        /// Null until Start has created an agent.
        /// </summary>
        public DownloadStatistics Statistics
        {
            get
            {
                if (m_Agent != null)
                    return m_Agent.Statistics;
                else
                    return null;
            }
        }

        /// <summary>
        /// Performs the actual download
        /// </summary>
        public void Start()
        {
            // A failure while creating or starting the agent is logged and sent down the normal
            // error path, so listeners get EnclosureDownloadFailed instead of an exception.
            try
            {
                m_Agent = new DownloadAgent(CoreHelper.SafeCreateUri(m_CurrentTrack.Url), m_CurrentTrack.TrackPath, m_CurrentTrack.ParentFeed.Credentials);
                m_Agent.DownloadCompleted += new DownloadAgent.DownloadCompletedEvent(OnDownloadCompleted);
                m_Agent.DownloadStarted += new DownloadAgent.DownloadEvent(OnDownloadStarted);
                m_Agent.DownloadProgress += new DownloadAgent.DownloadProgressEvent(OnDownloadProgress);
                m_Agent.DownloadError += new DownloadAgent.DownloadErrorEvent(OnDownloadError);
                m_Agent.DownloadTerminated += new DownloadAgent.DownloadEvent(OnDownloadTerminated);
                m_Agent.StartDownload();
            }
            catch (Exception ex)
            {
                CoreHelper.WriteLogEntry(string.Format("Unable to start the download of Url:{0}! Reason: {1}", m_CurrentTrack.Url, ex.Message));
                // No destination is passed because the agent never reported one.
                OnDownloadError(null, ex);
            }
        }

        public void Stop()
        {
            if (m_Agent != null)
                m_Agent.Stop();
        }

        private void OnDownloadTerminated(string destination)
        {
            // A terminated download leaves the track in Stopped, not in Error.
            m_CurrentTrack.DownloadStatus = Track.DownloadStatuses.Stopped;
            if (EnclosureDownloadTerminated != null)
                EnclosureDownloadTerminated(this.m_CurrentTrack);
        }

        private void OnDownloadError(string destination, System.Exception ex)
        {
            // Marks the whole parent feed as failed. OnDownloadStarted clears this again when a
            // later download of that feed begins.
            m_CurrentTrack.DownloadStatus = Track.DownloadStatuses.Error;
            m_CurrentTrack.ParentFeed.DownloadFailed = true;
            if (EnclosureDownloadFailed != null)
                EnclosureDownloadFailed(this.m_CurrentTrack, ex);
        }

        private void OnDownloadProgress(string destination, long current, long total)
        {
            // The agent's byte counts are copied onto the track before listeners are told about
            // progress.
            m_CurrentTrack.DownloadSize = total;
            m_CurrentTrack.DownloadedPortion = current;
            m_CurrentTrack.DownloadStatus = Track.DownloadStatuses.Downloading;
            if (EnclosureDownloadProgress != null)
                EnclosureDownloadProgress(this.m_CurrentTrack);
        }

        private void OnDownloadStarted(string destination)
        {
            m_CurrentTrack.DownloadStatus = Track.DownloadStatuses.Connecting;
            // A new download clears a failure left by an earlier download of the same feed.
            m_CurrentTrack.ParentFeed.DownloadFailed = false;
            if (EnclosureDownloadStarted != null)
                EnclosureDownloadStarted(this.m_CurrentTrack);
        }

        private void OnDownloadCompleted(string destination, bool hasNewContent)
        {
            // A completion with a partial file leaves the track Stopped. The destination is added
            // to the download history in either case.
            if (m_CurrentTrack.IsFullyDownloaded)
                m_CurrentTrack.DownloadStatus = Track.DownloadStatuses.Downloaded;
            else
                m_CurrentTrack.DownloadStatus = Track.DownloadStatuses.Stopped;

            EnclosureDownloadHistory.AddEnclosure(destination);

            if (EnclosureDownloadCompleted != null)
                EnclosureDownloadCompleted(this.Track);
        }
    }
}
