/*
 * Models one media track: a file path plus its play progress, download progress and display
 * metadata. Play state is worked out from TotalTime and PlayedTime, which are in seconds, with a
 * 5-second tolerance at the end, and can be forced with MarkPlayed. Most setters go through
 * MarkModified, which sets IsModified and raises TrackChanged, so listeners learn of changes;
 * DownloadStatus, TrackPath, ParentFeed and LastModifiedDate are set silently. File-system values
 * such as Name and LastModifiedDate are worked out on first read and then cached.
 */
namespace symenia.Mobile.EvviDor.Objects
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Xml.XPath;
	using symenia.Mobile.EvviDor.FeedCore;

	/// <summary>
	/// Represents a single media track.
	/// </summary>
    public class Track
    {
        public enum StreamType {LocalFile, InternetStream, RSSFeed, Unknown};
        public enum DownloadStatuses { Unknown, Connecting, Downloading, Downloaded, Stopped, Error }
        string m_Path;
        double m_TotalTime;
        double m_PlayedTime;
        Feed m_ParentFeed;
        string m_trackName;
        bool m_Deleted;
        bool m_Modified;
        bool m_Played;
        DateTime? m_LastModifiedDate;
        public event CoreHelper.TrackChangedEvent TrackChanged;

        /// <summary>
        /// Default sort position for tracks that have never been given an explicit order.
        /// </summary>
        int m_SortOrder = 10000;
        public Track(string i_file, Feed i_ParentFeed)
        {
            this.m_Path = i_file;
            this.m_TotalTime = 0;
            this.m_PlayedTime = 0;
            this.m_ParentFeed = i_ParentFeed;
            m_Modified = false;
            m_Protocol = String.Empty;
            m_Played = false;
        }
        public Track(FileInfo i_file, Feed i_ParentFeed)
            : this(i_file.FullName, i_ParentFeed)
        {
            // Takes the write time from the FileInfo now, so LastModifiedDate does not need to
            // query the file later.
            this.m_LastModifiedDate = i_file.LastWriteTime;
        }

        public void MarkPlayed()
        {
            // A track with no known length cannot reach the end-of-track rule, so it is flagged
            // directly; otherwise setting PlayedTime to TotalTime makes IsPlayed true, since 0
            // seconds remain.
            if (TotalTime == 0)
            {
                m_Played = true;
                MarkModified();
            }
            else
                this.PlayedTime = TotalTime;
        }

        public void ClearPlayed()
        {
            // Setting PlayedTime marks the track modified, which also covers clearing the flag.
            this.PlayedTime = 0;
            m_Played = false;
        }

        public void Delete()
        {
            // The deleted flag is set only after File.Delete returns, so a failed delete leaves
            // IsDeleted false.
            System.IO.File.Delete(this.TrackPath);
            m_Deleted = true;
        }

        public override string ToString()
        {
            return String.Format("Track: {0} ({1}/{2})", this.Name, this.TotalTimeAsString, this.PlayedTimeAsString);
        }

        public bool IsDeleted { get { return this.m_Deleted; } }

        static char[] dels = new char[1] { ',' };
        private static List<string> extensions = new List<string>(".asf,.asx,.avi,.wav,.wax,.wma,.wm,.avi,.m3u,.mp2v,.mpg,.mpeg,.m1v,.mp2,.mp3,.m3u,.mpa,.mpe,.mpv2,.wmv,.mid,.midi,.rmi,.aif,.aifc,.aiff,.au,.snd,.ivf,.wmz,.wms,.avi,.mov,.qt".Split(dels));
        /// <summary>
        /// The extension is lower-cased before lookup, so ".MP3" matches ".mp3".
        /// </summary>
        public bool SupportedFileType { get { return extensions.Contains(Path.GetExtension(m_Path).ToLower()); } }
        public Feed ParentFeed
        {
            get { return this.m_ParentFeed; }
            set { this.m_ParentFeed = value; }
        }

        public string TrackPath
        {
            get { return this.m_Path; }
            set { this.m_Path = value; }
        }

        public DateTime? LastModifiedDate
        {
            get
            {
                // Read from the file system only when no date is known and the file exists;
                // otherwise null is returned.
                if (!m_LastModifiedDate.HasValue && Exists)
                    this.m_LastModifiedDate = System.IO.File.GetLastWriteTime(this.TrackPath);
                
                return this.m_LastModifiedDate; 
            }
            set { this.m_LastModifiedDate = value; }
        }
        public string Name
        {
            get
            {
                if (m_trackName == null)
                {
                    // Derived once and cached: "my_show.ogg" becomes "my show (ogg)" because .ogg
                    // is not in the list, while "my_show.mp3" becomes "my show"; a later TrackPath
                    // change does not refresh the cached name.
                    m_trackName = System.IO.Path.GetFileNameWithoutExtension(this.TrackPath).Replace("_", " ");
                    string extension = Path.GetExtension(TrackPath);
                    if (!SupportedFileType && extension.Length > 1)
                        m_trackName += String.Format(" ({0})", extension.Substring(1));
                }
                return this.m_trackName;
            }
            set
            {
                this.m_trackName = value;
                MarkModified();
            }
        }

        public int SortOrder
        {
            get { return this.m_SortOrder; }
            set
            {
                this.m_SortOrder = value;
                MarkModified();
            }
        }

        public double TotalTime
        {
            get { return this.m_TotalTime; }
            set
            {
                this.m_TotalTime = value;
                MarkModified();
            }
        }

        public bool IsModified { get { return this.m_Modified; } }

        public bool IsNew
        {
            get
            {
                // A track with zero length is new unless it has been flagged as played; otherwise
                // it is new only while PlayedTime is 0.
                return !IsPlayed && ((TotalTime == 0) || ((TotalTime > 0) && (PlayedTime == 0)));
            }
        }

        public bool IsPartialyPlayed
        {
            get
            {
                // Example: 600 seconds long and 120 played is neither new nor played, so it counts
                // as partly played.
                return !IsNew && !IsPlayed;
            }
        }

        public bool IsPlayed
        {
            get
            {
                // Fewer than 5 seconds left counts as played: 600 total and 596 played gives true.
                return m_Played || ((TotalTime > 0) && ((TotalTime - PlayedTime) < 5));
            }
        }

        public string TotalTimeAsString
        {
            get
            {
                return FormatAsTimeString(this.TotalTime);
            }
        }

        public double PlayedTime
        {
            get { return this.m_PlayedTime; }
            set
            {
                this.m_PlayedTime = value;
                MarkModified();
            }
        }

        public float PlayedAsFraction
        {
            get
            {
                if (IsPlayed)
                    return 1;
                if (IsNew)
                    return 0;
                // TotalTime is non-zero here, because a zero length makes the track new; 150 of
                // 600 seconds gives 0.25.
                return (float)(PlayedTime / TotalTime);
            }
        }

        public string PlayedTimeAsString
        {
            get
            {
                return FormatAsTimeString(this.PlayedTime);
            }
        }
        string m_Protocol = String.Empty;
        public string Protocol
        {
            get { return m_Protocol; }
            set { m_Protocol = value; MarkModified(); }
        }

        public bool Exists
        {
            get
            {
                if (string.IsNullOrEmpty(this.TrackPath))
                    return false;
                return System.IO.File.Exists(this.TrackPath);
            }
        }

        public StreamType TrackType
        {
            get
            {
                // Empty maps to Unknown, "file" and "rss" to their own types, and any other
                // non-empty protocol counts as an internet stream.
                if (Protocol.Length == 0)
                    return StreamType.Unknown;
                if (Protocol == "file")
                    return StreamType.LocalFile;
                if (Protocol == "rss")
                    return StreamType.RSSFeed;
                return StreamType.InternetStream;
            }
        }

        public bool AllowAutoDelete
        {
            get
            {
                // Partly downloaded tracks are never auto-deleted, whatever the parent feed
                // allows.
                if (!this.IsFullyDownloaded)
                    return false;

                return m_ParentFeed.CanDeleteTracks;
            }
        }
        string m_Url;
        public string Url
        {
            get { return this.m_Url; }
            set
            {
                // Only a real change marks the track modified, so assigning the same value raises
                // no TrackChanged event.
                if (this.m_Url != value)
                {
                    this.m_Url = value;
                    MarkModified();
                }
            }
        }
        long m_DownloadSize;
        public long DownloadSize
        {
            get { return this.m_DownloadSize; }
            set
            {
                if (this.m_DownloadSize != value)
                {
                    this.m_DownloadSize = value;
                    MarkModified();
                }
            }
        }


        long m_DownloadedPortion;
        public long DownloadedPortion
        {
            get { return this.m_DownloadedPortion; }
            set
            {
                if (this.m_DownloadedPortion != value)
                {
                    this.m_DownloadedPortion = value;
                    MarkModified();
                }
            }
        }

        public decimal DownloadPercent
        {
            get
            {
                // Returns 0 rather than dividing by a zero size; 250 of 1000 bytes gives 25.
                if (DownloadedPortion == 0 || DownloadSize == 0)
                    return 0;
                return ((decimal)DownloadedPortion / DownloadSize) * 100;
            }
        }

        /// <summary>
        /// True if the track exists and either has no url or has been downloaded completely
        /// </summary>
        public bool IsFullyDownloaded
        {
            get
            {
                // A track with a URL but a DownloadSize of 0 is never fully downloaded, because
                // the size must be known and fully matched.
                if (Exists && (string.IsNullOrEmpty(this.Url) || (DownloadSize > 0 && DownloadedPortion == DownloadSize)) )
                    return true;
                return false;
            }
        }

        public bool HasUrl
        {
            get
            {
                return string.IsNullOrEmpty(Url) == false;
            }
        }

        DownloadStatuses m_DownloadStatus;
        public DownloadStatuses DownloadStatus
        {
            get { return this.m_DownloadStatus; }
            set { this.m_DownloadStatus = value; }
        }

        private void MarkModified()
        {
            m_Modified = true;
            // Every subscriber is told which track changed; with no subscribers only the flag is
            // set.
            if (TrackChanged != null)
                TrackChanged(this);
        }

        private string FormatAsTimeString(double i_time)
        {
            // The fraction of a second is dropped by the cast before formatting.
            TimeSpan time = new TimeSpan(0, 0, (int)i_time);

            if (time.TotalHours >= 1)
            {
                // From one hour up the format is hours:minutes, so 3725 seconds shows "1:02m" and
                // the seconds are not shown.
                return string.Format("{0:D}:{1:D2}m", time.Hours, time.Minutes);
            }
            if (time.TotalMinutes >= 1)
            {
                // From one minute up it is minutes:seconds, so 125 seconds shows "2:05s"; under a
                // minute, 42 seconds shows "42s".
                return string.Format("{0:D}:{1:D2}s", time.Minutes, time.Seconds);
            }

            return string.Format("{0:D}s", time.Seconds);
        }
    }
}
