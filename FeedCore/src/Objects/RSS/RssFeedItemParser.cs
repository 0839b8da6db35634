/*
 * Fills a single RssFeedItem from the child elements of an RSS item. The constructor registers a
 * handler in m_handlers for each element name, and each handler reads its element into a field of
 * m_Item. The enclosure handler builds an RssEnclosure from the element's attributes, using the
 * download path given to the constructor.
 */
using System;
using System.Xml;

namespace symenia.Mobile.EvviDor.Objects.RSS
{
	internal class RssFeedItemParser : ParserBase
	{
		private string m_EnclosureDownloadPath;

		public RssFeedItemParser(string i_EnclosureDownloadPath)
		{
			m_handlers["title"]		= delegate(XmlReader aReader) {	m_Item.Title = ReadElementString(aReader); };
			m_handlers["link"]		= delegate(XmlReader aReader) {	m_Item.Link = ReadElementString(aReader); };
			m_handlers["description"] = delegate(XmlReader aReader) {  m_Item.Description = ReadElementString(aReader); };
			m_handlers["category"]	= delegate(XmlReader aReader) {	m_Item.Category = ReadElementString(aReader); };
			m_handlers["pubDate"]	= delegate(XmlReader aReader) {	m_Item.PubDate = ReadDateTime(aReader); };
			m_handlers["author"]	= delegate(XmlReader aReader) {	m_Item.Author = ReadElementString(aReader); };
			m_handlers["enclosure"] = delegate(XmlReader aReader) { EnclosureHandler(aReader); };

			m_EnclosureDownloadPath = i_EnclosureDownloadPath;
		}


		/// <summary>
		/// Created once per parser, so one instance collects one item; a repeated element
		/// overwrites the earlier value.
		/// </summary>
		RssFeedItem	m_Item = new RssFeedItem();
		public RssFeedItem Item { get { return m_Item; } }


		private void EnclosureHandler(XmlReader aReader)
		{
			RssEnclosure enclosure = new RssEnclosure(m_EnclosureDownloadPath);

			AttributeCollection attributes = ReadAttributes(aReader);
			// Each attribute is applied only when present, so absent ones keep the RssEnclosure
			// defaults.
			if (attributes.ContainsKey("url"))		enclosure.Url = attributes["url"];
			if (attributes.ContainsKey("length"))	enclosure.Length = ReadInt(attributes["length"]);
			if (attributes.ContainsKey("type"))		enclosure.Type = attributes["type"];

			// A later enclosure element replaces any earlier one on the item.
			m_Item.Enclosure = enclosure;
		}
	}
}
