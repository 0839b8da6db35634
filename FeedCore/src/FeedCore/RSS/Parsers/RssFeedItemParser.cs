/*
 * Builds one RssFeedItem from an RSS item element by registering handlers, keyed by element name,
 * whose set depends on the parse level. Title, link, pubDate and originatingFeedID are always
 * handled. Enclosure is handled at ItemAndEnclosureEssentials or Full, and description, category
 * and author only at Full. Each handler overwrites its field, so a repeated element keeps its last
 * value, unlike the Atom entry title.
 */
using System;
using System.Xml;
using symenia.Mobile.EvviDor.FeedCore.RSS.Parsers;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Parsers
{
	/// <summary>
	/// Parses item element.
	/// </summary>
	internal class RssFeedItemParser : ParserBase
	{
	    private readonly string m_EnclosureDownloadPath;
	    private readonly bool m_ForceUniqueEnclosureNames;
	    private readonly RssFeedItem m_Item;

	    public RssFeedItemParser (string i_EnclosureDownloadPath, 
            bool i_forceUniqueNames, RssFeedParser.FeedParseLevel parseLevel, RssFeed feed)
		{
			m_handlers["title"] =		delegate(XmlReader aReader)
			{
				m_Item.Title = ReadElementString(aReader);
			};

			m_handlers["link"] =		delegate(XmlReader aReader) 
			{	
				m_Item.Link = ReadElementString(aReader);
			};
			
			m_handlers["pubDate"] =		delegate(XmlReader aReader)
			{
                string tmp;
				// The raw date text comes back through tmp and is stored next to the parsed date.
				m_Item.PubDate			= ReadDateTime(aReader, out tmp);
                m_Item.OriginalPubDateString = tmp;
			};

			m_handlers["originatingFeedID"] =		delegate(XmlReader aReader)
			{
				m_Item.OriginatingFeedID = ReadGuid(aReader);
			};

            // The download path and unique-name flag are stored only at these levels; at other
            // levels they keep null and false, and no enclosure handler exists to use them.
            if (parseLevel == RssFeedParser.FeedParseLevel.ItemAndEnclosureEssentials || parseLevel == RssFeedParser.FeedParseLevel.Full)
            {
			    m_handlers["enclosure"] =	EnclosureHandler;   
                m_EnclosureDownloadPath = i_EnclosureDownloadPath; 
                m_ForceUniqueEnclosureNames = i_forceUniqueNames;
            }

            if (parseLevel == RssFeedParser.FeedParseLevel.Full)
            {
			    m_handlers["description"] =	delegate(XmlReader aReader)
			    {
				    m_Item.Description = ReadElementString(aReader);
			    };
			    m_handlers["category"] =	delegate(XmlReader aReader)
			    {
				    m_Item.Category = ReadElementString(aReader);
			    };
			    m_handlers["author"] =		delegate(XmlReader aReader)
			    {
				    m_Item.Author = ReadElementString(aReader);
			    };
            }

            // Handlers read m_Item only when invoked, so creating it after registering them works
            // as long as none runs during construction.
            m_Item = new RssFeedItem(feed);
		}

	    public RssFeedItem Item
	    {
	        get
	        {
	            return m_Item;
	        }
	    }

        /// <summary>
        /// Handle the enclosure element and create an Enclosure object
        /// </summary>
        /// <param name="aReader"></param>
        private void EnclosureHandler(XmlReader aReader)
        {
            RssEnclosure aEnclosure = new RssEnclosure(m_EnclosureDownloadPath, m_ForceUniqueEnclosureNames);

            AttributeCollection atts = ReadAttributes(aReader);

            // A missing url, length or type attribute leaves that enclosure property as
            // RssEnclosure initialises it; length is converted by ReadInt.
            if (atts.ContainsKey("url"))
                aEnclosure.Url = atts["url"];

            if (atts.ContainsKey("length"))
                aEnclosure.Length = ReadInt(atts["length"]);

            if (atts.ContainsKey("type"))
                aEnclosure.Type = atts["type"];

            // Each enclosure element replaces the previous one, so the item keeps the last.
            m_Item.Enclosure = aEnclosure;
        }
	}
}
