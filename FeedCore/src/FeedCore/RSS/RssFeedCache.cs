using System;
using System.IO;
using System.Xml;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;
using symenia.Mobile.EvviDor.FeedCore.RSS.Parsers;

namespace symenia.Mobile.EvviDor.FeedCore.RSS
{
    /// <summary>
    /// The downloaded feed documents, one file per feed url under Configuration.RssCachePath. An
    /// update downloads to the feed's temp file, which then replaces the cached one; the cached
    /// file's time is the feed's last retrieval.
    /// </summary>
    public static class RssFeedCache
    {
        /// <summary>
        /// A reader for a feed or OPML file that does not fetch DTDs or other external resources.
        /// </summary>
        public static XmlReader CreateReader(string file)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            settings.IgnoreComments = true;
            return XmlReader.Create(file, settings);
        }

        /// <summary>
        /// The cache file of a feed url: its host and a stable hash of the whole url.
        /// </summary>
        private static string GetFeedCachePath(Uri feedUri)
        {
            if (!Directory.Exists(Configuration.RssCachePath))
                Directory.CreateDirectory(Configuration.RssCachePath);
            return Path.Combine(Configuration.RssCachePath, String.Format("{0}_{1:X8}.xml", CoreHelper.MakeValidFileName(feedUri.Host), CoreHelper.GetStableHash(feedUri.AbsoluteUri)));
        }

        public static string GetFeedTempPath(Uri feedUri)
        {
            return GetFeedCachePath(feedUri) + ".tmp";
        }

        /// <summary>
        /// Size of the cached document of a feed url; -1 when there is none.
        /// </summary>
        public static long GetCachedFileSize(Uri feedUri)
        {
            FileInfo fi = new FileInfo(GetFeedCachePath(feedUri));
            return fi.Exists ? fi.Length : -1;
        }

        public static void DeleteTempFeedCacheFor(Feed feed)
        {
            if (feed.FeedUri != null && File.Exists(GetFeedTempPath(feed.FeedUri)))
                File.Delete(GetFeedTempPath(feed.FeedUri));
        }

        /// <summary>
        /// Marks the cached document as retrieved now (the server had nothing newer).
        /// </summary>
        public static void TouchFeedCacheFor(Feed feed)
        {
            string path = GetFeedCachePath(feed.FeedUri);
            if (File.Exists(path))
                File.SetLastWriteTime(path, DateTime.Now);
        }

        /// <summary>
        /// The downloaded temp file becomes the feed's cached document.
        /// </summary>
        public static void CopyTempToPrimaryForFeed(Feed feed)
        {
            string temp = GetFeedTempPath(feed.FeedUri);
            if (!File.Exists(temp))
                return;
            File.Copy(temp, GetFeedCachePath(feed.FeedUri), true);
            File.SetLastWriteTime(GetFeedCachePath(feed.FeedUri), DateTime.Now);
            File.Delete(temp);
        }

        /// <summary>
        /// Parses the cached document of a feed at the given level; null when nothing is cached.
        /// Throws EncounteredOpmlFeedException when the document is OPML.
        /// </summary>
        public static RssFeed PeekFromCache(Feed feed, RssFeedParser.FeedParseLevel parseLevel)
        {
            if (feed.FeedUri == null)
                return null;
            string path = GetFeedCachePath(feed.FeedUri);
            if (!File.Exists(path))
                return null;

            RssFeedParser parser = new RssFeedParser(feed, parseLevel);
            XmlReader reader = CreateReader(path);
            try
            {
                while (reader.Read())
                    parser.Handle(reader);
            }
            finally
            {
                reader.Close();
            }
            parser.Feed.LastRetrievalDate = File.GetLastWriteTime(path);
            return parser.Feed;
        }

        /// <summary>
        /// The whole cached document of a feed; null when nothing is cached.
        /// </summary>
        public static RssFeed LoadFromCache(Feed feed)
        {
            return PeekFromCache(feed, RssFeedParser.FeedParseLevel.Full);
        }

        /// <summary>
        /// Sets the feed's unread state from its cached items.
        /// </summary>
        public static void SyncFeedReadStatus(Feed feed)
        {
            RssFeed rss = PeekFromCache(feed, RssFeedParser.FeedParseLevel.ItemEssentials);
            if (rss != null)
                rss.SyncOwnerFeedReadStatus();
        }

        public static void DeleteFeedCacheFor(Feed feed)
        {
            if (feed.FeedUri == null)
                return;
            DeleteTempFeedCacheFor(feed);
            if (File.Exists(GetFeedCachePath(feed.FeedUri)))
                File.Delete(GetFeedCachePath(feed.FeedUri));
        }

        /// <summary>
        /// Deletes the cached documents of all feeds (the image cache stays).
        /// </summary>
        public static void DeleteCacheForAllFeeds()
        {
            if (!Directory.Exists(Configuration.RssCachePath))
                return;
            foreach (string file in Directory.GetFiles(Configuration.RssCachePath))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    CoreHelper.WriteLogEntry("Unable to delete " + file + "! " + ex.Message);
                }
            }
        }
    }
}
