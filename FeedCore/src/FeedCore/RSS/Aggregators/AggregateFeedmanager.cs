/*
 * Builds an RSS 2.0 file for an aggregate feed. It gathers items through CategoryAggregate for the
 * feed's URI, puts them newest first, and writes a channel titled with the feed's name. The output
 * goes to the temp path that RssFeedCache gives for that URI, and each call replaces that file's
 * earlier content.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Aggregators {
    /// <summary>
    /// Builds the content of aggregate ("what is new") feeds.
    /// </summary>
    public static class AggregateFeedmanager {
        /// <summary>
        /// Writes the unread items of the feeds in the aggregate feed's category, newest first, as an
        /// RSS 2.0 document to the feed's temp cache file; each item names its feed in
        /// originatingFeedID.
        /// </summary>
        /// <returns>The path of the written document.</returns>
        public static string GenerateContent(Feed aggregateFeed) {
            List<RssFeedItem> items = new CategoryAggregate(aggregateFeed.FeedUri).GetAggregateRssItems();
            // The arguments are swapped to get a descending order, and Nullable.Compare ranks null
            // below any date, so undated items come last: day 1, none, day 5 sorts as day 5, day
            // 1, none. List.Sort is not stable, so items with equal dates may come in any order.
            items.Sort(delegate(RssFeedItem x, RssFeedItem y) {
                return Nullable.Compare(y.PubDate, x.PubDate);
            });

            string path = RssFeedCache.GetFeedTempPath(aggregateFeed.FeedUri);
            XmlTextWriter w = new XmlTextWriter(path, Encoding.UTF8);
            try {
                w.WriteStartDocument();
                w.WriteStartElement("rss");
                w.WriteAttributeString("version", "2.0");
                w.WriteStartElement("channel");
                w.WriteElementString("title", aggregateFeed.Name);
                // The "r" pattern does not convert time zones and always labels the text GMT,
                // which is why UtcNow is used here.
                w.WriteElementString("pubDate", DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture));
                foreach (RssFeedItem item in items) {
                    w.WriteStartElement("item");
                    w.WriteElementString("title", item.Title);
                    w.WriteElementString("link", item.Link);
                    w.WriteElementString("description", item.Description);
                    w.WriteElementString("author", item.Author);
                    w.WriteElementString("category", item.Category);
                    if (item.PubDate.HasValue)
                        w.WriteElementString("pubDate", item.PubDate.Value.ToString("r", CultureInfo.InvariantCulture));
                    // This is not an RSS 2.0 element; it carries the item's source feed ID as
                    // text.
                    w.WriteElementString("originatingFeedID", item.OriginatingFeedID.ToString());
                    if (item.Enclosure != null) {
                        w.WriteStartElement("enclosure");
                        w.WriteAttributeString("url", item.Enclosure.Url);
                        // The length attribute appears only when the size is known, while type
                        // below is always written, as an empty string if unset.
                        if (item.Enclosure.Length.HasValue)
                            w.WriteAttributeString("length", item.Enclosure.Length.Value.ToString(CultureInfo.InvariantCulture));
                        w.WriteAttributeString("type", item.Enclosure.Type ?? String.Empty);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
            } finally {
                // Closing in finally releases the file even when writing throws; in that case the
                // exception propagates and no path is returned.
                w.Close();
            }
            return path;
        }
    }
}
