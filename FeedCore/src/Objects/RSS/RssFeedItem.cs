/*
 * Holds one RSS item's fields as plain properties: the constructor sets every string to empty,
 * PubDate to no value and Enclosure to null, and assigning an enclosure links it back to this
 * item.
 */
using System;

namespace symenia.Mobile.EvviDor.Objects.RSS
{
    // Summary:
    //     Represents an item from an RSS 2.0 feed.
    public class RssFeedItem
    {
        private string m_title;
        private string m_link;
        private string m_description;
        /// <summary>
        /// Nullable, so an item without a publication date can be told apart from any real date.
        /// </summary>
        private DateTime? m_pubDate;
        private string m_author;
        private string m_category;
        /// <summary>
        /// Stays null until set through Enclosure, whose setter makes the item and the enclosure
        /// refer to each other.
        /// </summary>
        private RssEnclosure m_enclosure;

        // Summary:
        //     Initializes a new instance of the RssFeedItem class.
        public RssFeedItem()
        {
            this.m_title = String.Empty;
            this.m_link = String.Empty;
            this.m_description = String.Empty;
            this.m_author = String.Empty;
            this.m_pubDate = null;
            this.m_category = String.Empty;
            this.m_enclosure = null;
        }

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

        public string Author
        {
            get { return m_author; }
            set { m_author = value; }
        }

        public DateTime? PubDate
        {
            get { return m_pubDate; }
            set { m_pubDate = value; }
        }

        public string Category
        {
            get { return m_category; }
            set { m_category = value; }
        }

        public RssEnclosure Enclosure
        {
            // The assigned value is used directly to set its Parent to this item, so the enclosure
            // can reach the item it belongs to.
            set
            {
                m_enclosure = value;
                m_enclosure.Parent = this;
            }
            get { return m_enclosure; }
        }
    }
}
