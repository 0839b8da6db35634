/*
 * Describes one media enclosure of a feed item: its URL, size and type, the folder it downloads
 * into, and whether names are forced unique. The local file name is derived on every read from the
 * URL, that flag and the name of the item's originating feed, then joined to the download folder.
 * FeedRepository and EnclosureDownloadHistory are queried with that path to tell whether the file
 * is downloaded or remembered.
 */
using System;
using System.IO;


namespace symenia.Mobile.EvviDor.FeedCore.RSS.Entities
{

    public class RssEnclosure
    {

        #region public accessors

        /// <summary>
        /// Leaves the download path and type null and unique names off; the readonly fields cannot
        /// be filled later.
        /// </summary>
        internal RssEnclosure(string url, long startSize)
        {
            m_url = url;
            m_length = startSize;
        }

        public RssEnclosure(string i_DownloadPath, Boolean i_forceUniqueNames) 
        {
            m_url = String.Empty;
            m_type = String.Empty;
            // A null path becomes empty, so Path.Combine later yields just the file name.
            m_DownloadPath = i_DownloadPath ?? String.Empty;
            m_ForceUniqueEnclosureNames = i_forceUniqueNames;
        }

        public override bool Equals (object obj) {
            if (this == obj) return true;

            RssEnclosure rssEnclosure = obj as RssEnclosure;

            if (rssEnclosure == null) return false;

            // Equality uses only the URL and download path; length, type and parent are ignored.
            // GetHashCode mixes the same two fields as a + 29 * b.
            return Object.Equals(m_url, rssEnclosure.m_url) && Object.Equals(m_DownloadPath, rssEnclosure.m_DownloadPath);
        }

        public override int GetHashCode () {
            return (m_url != null ? m_url.GetHashCode() : 0) + 29*(m_DownloadPath != null ? m_DownloadPath.GetHashCode() : 0);
        }

        #endregion

        #region Private fields

        private string m_url;
        private long? m_length;
        private string m_type;

        private readonly string m_DownloadPath;
        private readonly Boolean m_ForceUniqueEnclosureNames;

        private RssFeedItem m_Parent;

        #endregion

        #region Properties

        public string Url
        {
            get { return m_url; }
            set { m_url = value; }
        }

        public long? Length
        {
            get { return m_length; }
            set { m_length = value; }
        }

        public string Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Has this been downloaded?
        /// </summary>
        public bool Downloaded
        {
            get
            {
                Track track = FeedRepository.GetTrackByPath(LocalFileName);
                return track != null && track.IsFullyDownloaded;
            }

        }

        public bool EnclosureInHistory
        {
            get { return EnclosureDownloadHistory.HasEntryFor(LocalFileName); }
        }

        /// <summary>
        /// The local path name for this enclosure. 
        /// </summary>
        public string LocalFileName
        {
            get { return Path.Combine(m_DownloadPath, FileName); }
        }

        public string FileName
        {
            get
            {
                // Parent must be set before this or any path-based property is read; a feed ID
                // with no match gives an empty feed name.
                Feed feed = FeedRepository.GetFeedById(m_Parent.OriginatingFeedID);
                string feedName = feed != null ? feed.Name : string.Empty;

                return CoreHelper.CreateFileNameFromUrl(Url, m_ForceUniqueEnclosureNames,feedName);

            }
        }

        public string EnclosureSizeAsString
        {
            get { return CoreHelper.GetFileLengthAsString(Length); }
        }

        public DateTime? PubDate
        {
            get
            {
                if (m_Parent != null)
                    return m_Parent.PubDate;
                return null;
            }
        }

        public RssFeedItem Parent
        {
            get { return m_Parent; }
            set { m_Parent = value; }
        }
        #endregion

    }

}
