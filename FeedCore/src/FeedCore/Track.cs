/*
 * Represents one playable media item of a feed: a file path or URL, its play progress, its
 * download progress and its play state. The setters for name, sort order, times, protocol, URL and
 * download sizes call MarkModified, which sets IsModified and raises TrackChanged.
 * CurrentPlayState raises the same event without marking the track modified. The played, new and
 * partially played states are derived from TotalTime and PlayedTime, apart from an explicit played
 * flag used when the length is unknown. A static extension list loaded from Configuration decides
 * whether the internal player handles the file and how default names are built.
 */
using System;
using System.Collections.Generic;
using System.IO;

using symenia.Mobile.EvviDor.FeedCore.ID3v2;

namespace symenia.Mobile.EvviDor.FeedCore
{
    public class Track
    {
        #region Event handling

        public event CoreHelper.TrackChangedEvent TrackChanged;

        #endregion

        public enum PlayMode
        {
            Pause,
            Play,
            Stop
        }

        public enum StreamType
        {
            LocalFile,
            InternetStream,
            RSSFeed,
            Unknown
        }

        /// <summary>
        /// Lower-case extensions with a leading dot, rebuilt by ReloadSupportedFileTypes.
        /// </summary>
        private readonly static List<string> m_InternalPlayerExtensions;
        /// <summary>
        /// Incremented by each constructor, giving every instance its own m_CurrentInstance value.
        /// </summary>
        private static int INSTANCE_COUNTER = 0;

        private int m_CurrentInstance;
        private string m_Path;
        private string m_Protocol = string.Empty;
        /// <summary>
        /// Position used for tracks whose order was never set.
        /// </summary>
        private int m_SortOrder = 10000;
        private double m_TotalTime;
        private double m_PlayedTime;
        private bool m_Modified;
        private bool m_Deleted;
        private bool m_Played;
        private PlayMode m_CurrentPlayState = PlayMode.Stop;
        private string m_trackName;
        private Feed m_ParentFeed;
        private DateTime? m_LastModifiedDate;
        private string m_Url;
        private long m_DownloadSize;
        private long m_DownloadedPortion;
        private DownloadStatuses m_DownloadStatus;

        #region static ctor

        static Track()
        {
            m_InternalPlayerExtensions = new List<string>();
            INSTANCE_COUNTER = 0;
            // Runs before first use of the type, so the extension list is filled before any
            // SupportedFileType check.
            ReloadSupportedFileTypes();
        }

        #endregion

        #region Constructors

        public Track(string i_file, Feed i_ParentFeed)
        {
            m_CurrentInstance = INSTANCE_COUNTER++;
            m_Path = i_file;
            m_TotalTime = 0;
            m_PlayedTime = 0;
            m_ParentFeed = i_ParentFeed;
            m_Modified = false;
            m_Protocol = string.Empty;
            m_Played = false;
        }
        
        public Track(FileInfo i_file, Feed i_ParentFeed) : this(i_file.FullName, i_ParentFeed)
        {
            // The file's write time is taken now, so LastModifiedDate does not have to read the
            // file later.
            m_LastModifiedDate = i_file.LastWriteTime;
        }

        #endregion

        /// <summary>
        /// With an unknown length (0), only the flag can record playback. Otherwise setting
        /// PlayedTime to TotalTime makes IsPlayed true through the remaining-time rule. Both paths
        /// mark the track modified.
        /// </summary>
        public void MarkPlayed()
        {
            if (0 == TotalTime)
            {
                // No idea how long it really is, so just mark it as played.
                m_Played = true;
                MarkModified();
            }
            else
            {
                // If we have total time, mark the whole track as played.
                PlayedTime = TotalTime;
            }
        }

        /// <summary>
        /// The PlayedTime setter marks the track modified; the flag is reset directly.
        /// </summary>
        public void ClearPlayed()
        {
            PlayedTime = 0;
            m_Played = false;
        }

        /// <summary>
        /// If File.Delete throws, the deleted flag stays false.
        /// </summary>
        public void Delete()
        {
            File.Delete(TrackPath);
            m_Deleted = true;
        }

        #region ToString()

        public override string ToString()
        {
            return string.Format("Track: {0} ({1}/{2})", Name, TotalTimeAsString, PlayedTimeAsString);
        }

        #endregion

        /// <summary>
        /// Overrides the name only when the file exists and its ID3 title is non-empty, and setting
        /// Name marks the track modified.
        /// </summary>
        public void LoadTrackNameFromFile()
        {
            if (Exists)
            {
                ID3Info info = new ID3Info(TrackPath);
                if (!String.IsNullOrEmpty(info.TagTitle))
                {
                    Name = info.TagTitle;
                }
            }
        }

        /// <summary>
        /// Parses the comma-separated setting, lower-cases and trims each entry, and adds a leading
        /// dot where missing. For example, " MP3, wma,.ogg" gives .mp3, .wma and .ogg. Empty
        /// entries are skipped, and an empty setting leaves the list empty.
        /// </summary>
        public static void ReloadSupportedFileTypes()
        {
            m_InternalPlayerExtensions.Clear();

            if (String.IsNullOrEmpty(Configuration.InternalPlayerSupportedFileExtensions)) return;

            var extList = Configuration.InternalPlayerSupportedFileExtensions.ToLower().Split(new[] { ',' });

            foreach (var ext in extList)
            {
                var currentExt = ext.Trim();
                if(!String.IsNullOrEmpty(currentExt)) 
                    m_InternalPlayerExtensions.Add(currentExt.StartsWith(".") ? currentExt : "." + currentExt);
            }
        }

        #region Properties

        public bool WillUseInternalPlayer
        {
            // Requires both a supported extension and a parent feed set to the internal player.
            get { return SupportedFileType && ParentFeed.CurrentFeedPlayer == PlayerIntegration.UseInternalPlayer; }
        }

        public bool IsDeleted
        {
            get { return m_Deleted; }
        }

        public bool SupportedFileType
        {
            get
            {
                // Compares the lower-cased extension, matching how the list is stored.
                return m_InternalPlayerExtensions.Contains(Path.GetExtension(m_Path).ToLower());
            }
        }

        public Feed ParentFeed
        {
            get { return m_ParentFeed; }
            set { m_ParentFeed = value; }
        }

        public string TrackPath
        {
            get { return m_Path; }
            set { m_Path = value; }
        }


        public DateTime? LastModifiedDate
        {
            get
            {
                // Read from the file once and then cached; it stays null while the file is
                // missing, so a later call tries again.
                if (m_LastModifiedDate == null && Exists)
                {
                    m_LastModifiedDate = File.GetLastWriteTime(TrackPath);
                }

                return m_LastModifiedDate;
            }
            set
            {
                m_LastModifiedDate = value;
            }
        }

        public string Name
        {
            get
            {
                // The generated default is cached in the field, which is why HasGeneratedName also
                // compares against GetDefaultTrackName instead of only testing for null.
                if (m_trackName == null)
                {
                    m_trackName = GetDefaultTrackName();
                }

                return m_trackName;
            }
            set
            {
                m_trackName = value;
                MarkModified();
            }

        }

        public bool HasGeneratedName
        {
            get { return String.IsNullOrEmpty(m_trackName) || m_trackName == GetDefaultTrackName(); }
        }

        /// <summary>
        /// Uses the file name without extension, with underscores turned into spaces; for
        /// unsupported types the extension is appended, so "my_talk.xyz" becomes "my talk (xyz)".
        /// </summary>
        private string GetDefaultTrackName()
        {
            string result = Path.GetFileNameWithoutExtension(TrackPath).Replace("_", " ");
            if (!SupportedFileType)
            {
                string ext = Path.GetExtension(TrackPath);
                if (!String.IsNullOrEmpty(ext) && (ext.Length > 1))
                {
                    result += String.Format(" ({0})", ext.Substring(1));
                }
            }

            return result;
        }


        public int SortOrder
        {
            get { return m_SortOrder; }
            set
            {
                m_SortOrder = value;
                MarkModified();
            }
        }

        /// <summary>
        /// track length in seconds
        /// </summary>
        public double TotalTime
        {
            get { return m_TotalTime; }
            set
            {
                m_TotalTime = value;
                MarkModified();
            }
        }

        public bool IsModified
        {
            get { return m_Modified; }
        }

        public bool IsNew
        {
            get
            {
                // A track of unknown length stays new until it is marked played; one with a known
                // length stays new until some playback is recorded.
                return !IsPlayed && (TotalTime == 0 || (TotalTime > 0 && PlayedTime == 0));
            }
        }

        public bool IsPartialyPlayed
        {
            get
            {
                // Covers everything between new and played, for example 60 of 300 seconds.
                return !IsNew && !IsPlayed;
            }
        }

        public bool IsPlayed
        {
            get
            {
                // Fewer than five seconds remaining counts as finished. With TotalTime 300 and
                // PlayedTime 296, 4 seconds remain, so the track is played.
                return m_Played || (TotalTime > 0 && TotalTime - PlayedTime < 5);
            }
        }

        public string TotalTimeAsString
        {
            get { return CoreHelper.FormatAsTimeString(TotalTime); }            
        }

        /// <summary>
        /// The length the track has been played in seconds 
        /// </summary>
        public double PlayedTime
        {
            get { return m_PlayedTime; }
            set
            {
                m_PlayedTime = value;
                MarkModified();
            }
        }

        /// <summary>
        /// Return played track length as a fraction (0..1)
        /// </summary>
        public float PlayedAsFraction
        {
            get
            {
                // Played short-circuits to 1 and new to 0, so the division only runs when
                // TotalTime is non-zero; 150 of 300 seconds gives 0.5.
                if (IsPlayed) { return 1; }
                if (IsNew) { return 0; }
                return (float) (PlayedTime/TotalTime);
            }
        }

        public string PlayedTimeAsString
        {
            get { return CoreHelper.FormatAsTimeString(PlayedTime); }     
        }

        public string Protocol
        {
            get { return m_Protocol; }
            set
            {
                m_Protocol = value;
                MarkModified();
            }
        }

        /// <summary>
        /// Returns true, if the track's file exists.
        /// </summary>
        public bool Exists
        {
            get
            {
                if (String.IsNullOrEmpty(TrackPath)) return false;
                return File.Exists(TrackPath);
            }
        }

        public StreamType TrackType
        {
            get
            {
                // Empty is Unknown, "file" is a local file, "rss" is a feed, and anything else is
                // an internet stream; matching is case-sensitive.
                if (Protocol.Length == 0) return StreamType.Unknown;
                if (Protocol == "file") return StreamType.LocalFile;
                if (Protocol == "rss") return StreamType.RSSFeed;
                return StreamType.InternetStream;
            }
        }

        /// <summary>
        /// Returns if track can be deleted
        /// </summary>
        public bool AllowAutoDelete
        {
            get
            {
                // If not downloaded, do not allow deleting
                if (!IsFullyDownloaded) return false;

                return m_ParentFeed.CanDeleteTracks;
            }
        }

        public string Url
        {
            get { return m_Url; }
            set
            {
                // Only a real change marks the track modified, unlike TotalTime and PlayedTime,
                // which mark it on every assignment.
                if (m_Url != value)
                {
                    m_Url = value;
                    MarkModified();
                }
            }
        }

        public long DownloadSize
        {
            get { return m_DownloadSize; }
            set
            {
                if (m_DownloadSize != value)
                {
                    m_DownloadSize = value;
                    MarkModified();
                }
            }
        }

        public long DownloadedPortion
        {
            get { return m_DownloadedPortion; }
            set
            {
                if (m_DownloadedPortion != value)
                {
                    m_DownloadedPortion = value;
                    MarkModified();
                }
            }
        }

        public decimal DownloadPercent
        {
            get
            {
                // Either value being zero gives 0 instead of dividing; 512 of 2048 bytes gives 25.
                if (DownloadedPortion == 0 || DownloadSize == 0) return 0;
                return ((decimal)DownloadedPortion / DownloadSize) * 100;
            }
        }

        public bool IsFullyDownloaded
        {
            get
            {
                if (Exists)
                {
                    // if no url is defined, there is no downloading to be complete
                    if (String.IsNullOrEmpty(Url)) return true;

                    // With a URL but no known size the download cannot be confirmed, so it counts
                    // as incomplete. A missing file is never complete.
                    if (DownloadSize > 0)
                    {
                        return DownloadedPortion == DownloadSize;
                    }
                }

                return false;
            }
        }

        public bool HasUrl
        {
            get { return !String.IsNullOrEmpty(Url);}
        }

        public DownloadStatuses DownloadStatus
        {
            get { return m_DownloadStatus; }
            // Changing it neither marks the track modified nor raises TrackChanged.
            set { m_DownloadStatus = value; }
        }


        public PlayMode CurrentPlayState
        {
            get { return m_CurrentPlayState; }
            set
            {
                // Raises TrackChanged only on an actual state change and leaves IsModified
                // untouched.
                if (m_CurrentPlayState != value)
                {
                    m_CurrentPlayState = value;

                    //raise event
                    if (TrackChanged != null)
                        TrackChanged(this);
                }
            }
        }

        #endregion

        /// <summary>
        /// The modifying setters all end here, and subscribers receive this track as the argument.
        /// </summary>
        private void MarkModified()
        {
            m_Modified = true;

            //raise event
            if (TrackChanged != null)
                TrackChanged(this);
        }

        public enum DownloadStatuses
        {
            Unknown,
            Connecting,
            Downloading,
            Downloaded,
            Stopped,
            Error
        }
    }

}
