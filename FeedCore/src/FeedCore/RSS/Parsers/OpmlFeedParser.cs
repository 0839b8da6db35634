/*
 * Builds a Feed hierarchy from OPML elements as the reader hands them in one at a time through the
 * handler table from ParserBase. The root Feed takes the document title and the first dateModified
 * value. Each outline element becomes a child Feed. Its parent is the latest outline seen one
 * depth level up, or the root when there is none. m_Parents maps XML depth to that latest outline,
 * so nesting follows element depth without an explicit stack.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace  symenia.Mobile.EvviDor.FeedCore.RSS.Parsers {

	internal class OpmlFeedParser : ParserBase {
		private readonly Feed m_Feed = new Feed(Guid.NewGuid(), null);
        private readonly Dictionary<int, Feed> m_Parents = new Dictionary<int, Feed>();
		
		public OpmlFeedParser() {
			m_handlers["opml"] = OpmlHandler;
			m_handlers["title"] = delegate(XmlReader aReader) { m_Feed.Name = ReadElementString(aReader); };
			m_handlers["dateModified"] = PubDateHandler;
            m_handlers["outline"] = ItemHandler;
		}

        private void ItemHandler(XmlReader aReader)
        {
            string title = string.Empty;
            string text = string.Empty;
            string feedUrl = string.Empty;
            AttributeCollection attribs = ReadAttributes(aReader);
            // When several URL attributes are present, later checks overwrite earlier ones, so URL
            // wins over url, url over xmlURL, and xmlURL over xmlUrl.
            if (attribs.ContainsKey("xmlUrl"))
                feedUrl = attribs["xmlUrl"];

            if (attribs.ContainsKey("xmlURL"))
                feedUrl = attribs["xmlURL"];

            if (attribs.ContainsKey("url"))
                feedUrl = attribs["url"];

            if (attribs.ContainsKey("URL"))
                feedUrl = attribs["URL"];

            if (attribs.ContainsKey("title"))
                title = attribs["title"];

            if (attribs.ContainsKey("text"))
                text = attribs["text"];

           Feed parent = GetParentFeed(aReader);

           Feed feed = new Feed(Guid.NewGuid(), parent);
           parent.Feeds.Add(feed);
           // Registering at this depth makes this outline the parent of deeper outlines until a
           // later sibling at the same depth replaces it.
           m_Parents[aReader.Depth] = feed;

            // Name falls back from title to text to the fixed "<No name>".
            if (!string.IsNullOrEmpty(title))
                feed.Name = title;
            else if (!string.IsNullOrEmpty(text))
                feed.Name = text;
            else 
                feed.Name = "<No name>";
            feed.FeedUrl = feedUrl;
        }

        private Feed GetParentFeed(XmlReader aReader) {
            if (m_Parents.ContainsKey(aReader.Depth -1))
                return m_Parents[aReader.Depth-1];
            else return m_Feed;
        }

		private static void OpmlHandler(XmlReader aReader) {
			//nothing todo
		} 

		private void PubDateHandler(XmlReader aReader) {
			string tf;
			// Only the first dateModified is kept; later ones are ignored once a value is set.
			if (!m_Feed.LastModifiedDate.HasValue)
				m_Feed.LastModifiedDate = ReadDateTime(aReader, out tf);
		}            

		public Feed Feed {
			get { return m_Feed; }
		}
	}
}
