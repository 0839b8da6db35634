/*
 * Holds one item of an RSS feed: its text fields, publication date, category and optional
 * enclosure, tied to the feed that owns it. Identity comes from title, link and publication date
 * together. Equals and GetHashCode use those three fields, and ItemID is simply the hash code. The
 * Read property uses ItemID, together with the originating feed ID, as its key into the read
 * history. Changing read state also pushes a read-status refresh, either to the owning feed or,
 * for an item that came from another feed, to that feed through the cache.
 */
using System;
using System.Text.RegularExpressions;


namespace symenia.Mobile.EvviDor.FeedCore.RSS.Entities
{
    public class RssFeedItem : IEquatable<RssFeedItem>
    {
        #region Private fields

        private string m_title;
        private string m_link;
        private string m_description;
        private string m_author;
        private DateTime? m_pubDate;
        private string m_category;
        private RssEnclosure m_enclosure;

        /// <summary>
        /// Owner passed to the constructor; it supplies the default OriginatingFeedID and receives
        /// read-status sync calls.
        /// </summary>
        private readonly RssFeed m_parentFeed;
        /// <summary>
        /// Null until set explicitly; while it is null, OriginatingFeedID reports the parent feed's
        /// ID.
        /// </summary>
        private Guid? m_originatingFeedID;

        private string m_originalPubDateString;

        #endregion

        #region Constructor

        public RssFeedItem(RssFeed feed)
        {
            m_title = string.Empty;
            m_link = string.Empty;
            m_description = string.Empty;
            m_author = string.Empty;
            m_pubDate = null;
            m_category = string.Empty;
            m_enclosure = null;
            m_parentFeed = feed;
        }

        #endregion

        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        public string Link
        {
            get { return m_link; }
            set { m_link = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        /// <summary>
        /// Returns description with removed all html tags
        /// </summary>
        public string TaglessDescription
        {
            get { return CleanHtmlTags(Description); }
        }

        /// <summary>
        /// Removes every span from '&lt;' to the next '&gt;', so "&lt;b&gt;Hi&lt;/b&gt; there"
        /// becomes "Hi there"; entities in the text are left as they are.
        /// </summary>
        private static string CleanHtmlTags( string description)
        {
            Regex re = new Regex("<[^>]*>", RegexOptions.IgnoreCase);
            return re.Replace(description, string.Empty);
        }

        public string Author
        {
            get { return m_author; }
            set { m_author = value; }
        }

        public Guid OriginatingFeedID
        {
            get
            {
                if (m_originatingFeedID == null)
                {
                    return m_parentFeed.FeedID;
                }
                else
                {
                    return (Guid)m_originatingFeedID;
                }
            }
            set
            {
                m_originatingFeedID = value;
            }
        }

        public DateTime? PubDate
        {
            get { return m_pubDate; }
            set { m_pubDate = value; }
        }

        public string OriginalPubDateString
        {
            get { return m_originalPubDateString; }
            set { m_originalPubDateString = value; }
        }

        public string Category
        {
            get { return m_category; }
            set { m_category = value; }
        }

        public RssEnclosure Enclosure
        {
            get { return m_enclosure; }
            set
            {
                m_enclosure = value;
                // Sets the enclosure's Parent back to this item, so the assigned value must be
                // non-null.
                m_enclosure.Parent = this;
            }
        }

        /// <summary>
        /// Add/Remove item from Item Read History
        /// </summary>
        public bool Read
        {
            get
            {
                // With no ItemID (a hash code of zero) the item cannot be looked up, so it reports
                // unread.
                if (ItemID != null)
                    return ItemReadHistory.HasEntryFor(OriginatingFeedID, (int)ItemID);
                return false;
            }
            set
            {
                // Items without an ItemID are never recorded in the history.
                if (ItemID == null) return;
                
                if(value)
                    ItemReadHistory.AddItem(OriginatingFeedID, (int)ItemID);
                else
                    ItemReadHistory.RemoveItem(OriginatingFeedID, (int)ItemID);

                // An item of its own parent feed re-syncs that parent directly. Otherwise the
                // originating feed is looked up by ID and, if found, synced through the cache.
                if (OriginatingFeedID.Equals(m_parentFeed.FeedID))
                {
                    m_parentFeed.SyncOwnerFeedReadStatus();
                }
                else
                {
                    Feed originalFeed = FeedRepository.GetFeedById(OriginatingFeedID);

                    if (originalFeed != null)
                        RssFeedCache.SyncFeedReadStatus(originalFeed);
                }
            }
        }

        #region IEquatable<RssFeedItem> Members

        /// <summary>
        /// Compares only title, link and publication date, so two items that differ only in
        /// description, author, category or enclosure are equal.
        /// </summary>
        public bool Equals(RssFeedItem rssFeedItem)
        {
            if (rssFeedItem == null)
            {
                return false;
            }

            if (!Object.Equals(m_title, rssFeedItem.m_title ))
            {
                return false;
            }

            if (!Object.Equals(m_link, rssFeedItem.m_link ))
            {
                return false;
            }

            if (!Object.Equals(m_pubDate, rssFeedItem.m_pubDate ))
            {
                return false;
            }

            return true;

        }

        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(this, obj))
            {
                return true;
            }

            return Equals(obj as RssFeedItem);

        }

        /// <summary>
        /// Combines the same three fields as Equals with a multiplier of 29, and null fields
        /// contribute 0, so equal items always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int result = m_title != null ? m_title.GetHashCode() : 0;
            result = 29*result + (m_link != null ? m_link.GetHashCode() : 0);
            result = 29*result + (m_pubDate != null ? m_pubDate.Value.GetHashCode() : 0);
            return result;
        }

        #endregion

        /// <summary>
        /// Derived from the content hash, so it changes if title, link or publication date change
        /// after an item is marked read. A hash of exactly 0, for example when all three fields are
        /// null, yields null.
        /// </summary>
        public int? ItemID
        {
            get
            {
                int hashcode = GetHashCode();
                if (hashcode == 0)
                    return null;
                else
                    return GetHashCode();
            }
        }
    }
}
