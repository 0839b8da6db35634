/*
 * Holds one RSS item's enclosure: its URL, optional length and type, and the folder it downloads
 * into. The local path joins that folder with a file name built from the URL, and the
 * download-state properties look that path up in the feed repository and the download history.
 * Equality and hashing use only the URL and folder, so enclosures that differ in length or type
 * still compare equal. PubDate is read from the parent item, so Parent must be set first.
 */
using System;
using System.IO;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.Objects;

namespace symenia.Mobile.EvviDor.Objects.RSS
{
    /// <summary>
    /// An RssEnclosure object represents information about an RSS feed item's enclosure property.
    /// </summary>
    public class RssEnclosure
    {
        String	m_url;
        Nullable<long>	m_length;
        String m_type;
        String	m_DownloadPath;
        RssFeedItem m_Parent;

        /// <summary>
        /// Length starts at the given size and the folder comes from the global configuration,
        /// while Type is left null.
        /// </summary>
        internal RssEnclosure(string url, Int64 startSize)
        {
            m_url = url;
            m_length = startSize;
            m_DownloadPath = Configuration.EnclosureDownloadPath;
        }

        /// <summary>
        /// A null path becomes empty, so LocalFileName then gives just the file name. Length stays
        /// null here.
        /// </summary>
        public RssEnclosure(string i_DownloadPath)
        {
            m_url = String.Empty;
            m_type = String.Empty;
            this.m_DownloadPath = i_DownloadPath ?? String.Empty;
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj))
                return true;

            RssEnclosure anObj = obj as RssEnclosure;
            if (anObj == null)
                return false;

            return 
                Object.Equals(this.m_url, anObj.m_url) &&					
                Object.Equals(this.m_DownloadPath, anObj.m_DownloadPath);
        }

        public override int GetHashCode()
        {
            // Multiplying by 29 mixes the two fields. A null field counts as 0, which matches
            // Equals, where two null fields compare equal.
            return	(this.m_url != null ? this.m_url.GetHashCode() : 0) +
                29 * (this.m_DownloadPath != null ? this.m_DownloadPath.GetHashCode() : 0);
        }

        public String		Url	{	get { return this.m_url;	}	set { this.m_url = value;		}	}
        public Nullable<Int64>	Length	{	get { return this.m_length;	}	set { this.m_length = value;		}	}
        public String		Type	{	get { return this.m_type;	}	set { this.m_type = value;		}	}

        public bool	Downloaded
        {
            get
            {
                // When no track is registered for the path, the enclosure counts as not
                // downloaded.
                Track track = FeedRepository.GetTrackByPath(this.LocalFileName);
                return track != null ? track.IsFullyDownloaded : false;
            }
        }
        public bool EnclosureInHistory
        {
            get
            {
                return EnclosureDownloadHistory.HasEntryFor(this.LocalFileName);
            }
        }

        public String	LocalFileName
        {
            get
            {
                return Path.Combine(m_DownloadPath, this.FileName);
            }
        }

        public String FileName
        {
            get
            {
                return CoreHelper.CreateFileNameFromUrl(this.Url);
            }
        }

        public String EnclosureSizeAsString
        {
            get
            {
                return CoreHelper.GetFileLengthAsString(this.Length);
            }
        }
        
        public Nullable<DateTime> PubDate
        {
            get
            {
                // Without a parent item there is no date, so null is returned.
                if (m_Parent != null)
                    return m_Parent.PubDate;
                return null;
            }
        }
        public RssFeedItem Parent
        {
            get
            {
                return m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }
    }
}
