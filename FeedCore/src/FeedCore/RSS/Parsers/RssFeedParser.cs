using System;
using System.Xml;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Parsers
{
	/// <summary>
	/// Parses an RSS 2.0 channel or an Atom feed into an RssFeed; items go through
	/// RssFeedItemParser and AtomEntryParser. An OPML document raises EncounteredOpmlFeedException.
	/// </summary>
	public class RssFeedParser : ParserBase
	{
		/// <summary>
		/// How much of each item is read: title, link, date and ID; plus the enclosure; everything.
		/// </summary>
		public enum FeedParseLevel
		{
			ItemEssentials,
			ItemAndEnclosureEssentials,
			Full
		}

		private readonly RssFeed m_Feed = new RssFeed();
		private readonly string m_EnclosureDownloadPath;
		private readonly bool m_ForceUniqueEnclosureNames;
		private readonly FeedParseLevel m_ParseLevel;

		/// <summary>
		/// A parser for the channel of the given feed; enclosures resolve to the feed's folder.
		/// </summary>
		public RssFeedParser(Feed owner, FeedParseLevel parseLevel)
		{
			m_Feed.FeedID = owner.ID;
			m_EnclosureDownloadPath = owner.FeedPath;
			m_ForceUniqueEnclosureNames = owner.ForceUniqueTrackNames;
			m_ParseLevel = parseLevel;

			m_handlers["opml"] = delegate(XmlReader aReader)
			{
				throw new CoreHelper.EncounteredOpmlFeedException("The feed " + owner.FeedUrl + " is an OPML document!");
			};
			m_handlers["title"] = delegate(XmlReader aReader)
			{
				if (String.IsNullOrEmpty(m_Feed.Title))
					m_Feed.Title = ReadElementString(aReader);
			};
			m_handlers["description"] = DescriptionHandler;
			m_handlers["subtitle"] = DescriptionHandler;
			m_handlers["link"] = LinkHandler;
			m_handlers["pubDate"] = PubDateHandler;
			m_handlers["lastBuildDate"] = PubDateHandler;
			m_handlers["updated"] = PubDateHandler;
			m_handlers["ttl"] = delegate(XmlReader aReader) { m_Feed.Ttl = ReadInt(aReader); };
			m_handlers["image"] = ImageHandler;
			m_handlers["logo"] = delegate(XmlReader aReader) { m_Feed.FeedImageLink = ReadElementString(aReader); };
			m_handlers["item"] = delegate(XmlReader aReader)
			{
				RssFeedItemParser parser = new RssFeedItemParser(m_EnclosureDownloadPath, m_ForceUniqueEnclosureNames, m_ParseLevel, m_Feed);
				parser.Handle(aReader);
				m_Feed.Items.Add(parser.Item);
			};
			m_handlers["entry"] = delegate(XmlReader aReader)
			{
				AtomEntryParser parser = new AtomEntryParser(m_EnclosureDownloadPath, m_ForceUniqueEnclosureNames, m_Feed, m_ParseLevel);
				parser.Handle(aReader);
				m_Feed.Items.Add(parser.Item);
			};
		}

		public RssFeed Feed
		{
			get { return m_Feed; }
		}

		private void DescriptionHandler(XmlReader aReader)
		{
			if (String.IsNullOrEmpty(m_Feed.Description))
				m_Feed.Description = ReadElementString(aReader);
		}

		/// <summary>
		/// RSS link text, or the href of an Atom link (alternate or without rel); the first wins.
		/// </summary>
		private void LinkHandler(XmlReader aReader)
		{
			if (!String.IsNullOrEmpty(m_Feed.Link))
				return;
			string href = aReader.GetAttribute("href");
			string rel = aReader.GetAttribute("rel");
			if (href != null)
			{
				if (rel == null || rel == "alternate")
					m_Feed.Link = href;
			}
			else
				m_Feed.Link = ReadElementString(aReader);
		}

		private void PubDateHandler(XmlReader aReader)
		{
			// pubDate wins over lastBuildDate/updated
			string name = aReader.LocalName;
			string original;
			DateTime? date = ReadDateTime(aReader, out original);
			if (date.HasValue && (!m_Feed.PubDate.HasValue || name == "pubDate"))
				m_Feed.PubDate = date;
		}

		/// <summary>
		/// The channel image: the url of an RSS image element, or the href of an itunes:image.
		/// </summary>
		private void ImageHandler(XmlReader aReader)
		{
			string href = aReader.GetAttribute("href");
			if (href != null && String.IsNullOrEmpty(m_Feed.FeedImageLink))
				m_Feed.FeedImageLink = href;
			if (aReader.IsEmptyElement)
				return;

			int depth = aReader.Depth;
			while (aReader.Read() && !(aReader.NodeType == XmlNodeType.EndElement && aReader.Depth == depth))
			{
				if (aReader.NodeType == XmlNodeType.Element && aReader.LocalName == "url")
					m_Feed.FeedImageLink = ReadElementString(aReader);
			}
		}
	}
}
