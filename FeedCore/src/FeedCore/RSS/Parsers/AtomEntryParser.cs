/*
 * Builds one RssFeedItem from an Atom entry by registering handlers, keyed by element name, in the
 * inherited m_handlers table. Each handler reads from the XmlReader it is given and writes into
 * the single item exposed by Item. The title, link and published handlers are always present,
 * while summary, content and name handlers exist only at the Full parse level. Link elements fill
 * either the item's Link or its enclosure, depending on their rel attribute.
 */
using System;
using System.Xml;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Parsers
{
	/// <summary>
	/// Parses an Atom entry element.
	/// </summary>
	internal class AtomEntryParser : ParserBase
	{
	    private readonly RssFeedItem m_Item;
	    private readonly string m_EnclosureDownloadPath;
	    private readonly bool m_ForceUniqueEnclosureNames;


	    public AtomEntryParser(string i_EnclosureDownloadPath,
			bool i_forceUniqueNames, RssFeed feed, RssFeedParser.FeedParseLevel parseLevel)
	    {
			// Only the first non-empty title is kept, and a later title element leaves it
			// unchanged.
			m_handlers["title"] =		delegate(XmlReader aReader)
			{
				if (String.IsNullOrEmpty(m_Item.Title))
					m_Item.Title = ReadElementString(aReader);
			};
			
			m_handlers["link"] =		LinkHandler;

			m_handlers["published"] =		delegate(XmlReader aReader)
			{
                string tmp;
				// ReadDateTime returns the parsed date and passes back the raw text through tmp,
				// which is kept alongside it.
				m_Item.PubDate			= ReadDateTime(aReader, out tmp);
                m_Item.OriginalPubDateString = tmp;
			};

			this.m_EnclosureDownloadPath = i_EnclosureDownloadPath; 
			this.m_ForceUniqueEnclosureNames = i_forceUniqueNames;

            // Below Full, these elements have no handler, so Description and Author stay unset.
            if (parseLevel == RssFeedParser.FeedParseLevel.Full)
            {
                m_handlers["summary"] = DescriptionHandler;
                m_handlers["content"] = DescriptionHandler;
                m_handlers["name"] = AutorHandler;
            }

	        // The handlers above read m_Item only when they are invoked, so creating it after
	        // registration works as long as none of them runs during construction.
	        m_Item = new RssFeedItem(feed);
	    }

	    public RssFeedItem Item
	    {
	        get
	        {
	            return m_Item;
	        }
	    }

        private void DescriptionHandler(XmlReader aReader)
        {
            // keep the first of summary or content that is found
            if (String.IsNullOrEmpty(m_Item.Description))
                m_Item.Description = ReadElementString(aReader);
        }

        private void LinkHandler(XmlReader aReader)
        {
            // An href with no rel, or with rel="alternate", becomes Link, and each such link
            // overwrites the previous one. For rel="enclosure" with href=x, the first test fails,
            // so x becomes only the enclosure URL.
            AttributeCollection atts = ReadAttributes(aReader);

            // first process the usual link handling for non enclosure links
            if (atts.ContainsKey("href"))
                if (!atts.ContainsKey("rel") || (atts.ContainsKey("rel") && atts["rel"] == "alternate"))
                    m_Item.Link = atts["href"];
                
            // now check for enclosures, treatment is similar to RSS 2.0
            if (atts.ContainsKey("href") && atts.ContainsKey("rel") && atts["rel"] == "enclosure")
            {
                RssEnclosure e = new RssEnclosure(
                    this.m_EnclosureDownloadPath,
                    this.m_ForceUniqueEnclosureNames);
                e.Url = atts["href"];

                if (atts.ContainsKey("length"))
					e.Length = ReadInt(atts["length"]);

                if (atts.ContainsKey("type"))
                    e.Type = atts["type"];

                // Each enclosure link replaces the previous one, so the last one in the entry is
                // kept.
                m_Item.Enclosure = e;
            }
        }

        private void AutorHandler(XmlReader aReader)
        {
            // Every name element read overwrites Author, so the last one wins.
            m_Item.Author = ReadElementString(aReader);
        }
    }
}
