/*
 * Turns a parsed feed and its Feed settings into template objects and saves them as pages.
 * BuildRssView and BuildTTSView share BuildView, which fills a DocumentTemplate with one
 * FeedTemplate and a FeedItemTemplate per shown item, built by CreateItemTemplate. Enclosure links
 * get a download or stream suffix here, and the view later tests and strips it with the public Is
 * and Decode methods. The info and error pages are single templates, and the error page can also
 * be rendered to a string in memory.
 */
using System;
using System.IO;
using System.Text;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;
using symenia.Mobile.EvviDor.FeedCore.RSS.Templates;

namespace symenia.Mobile.EvviDor.FeedCore.RSS
{
    /// <summary>
    /// Writes the pages the feed content view shows, from the templates in the install folder:
    /// the feed page (RSSTemplates, split into linked pages), its text form for text-to-speech
    /// (TTSTemplates), and the info and error pages. Enclosure links carry a suffix that tells the
    /// view to download or stream the enclosure instead of navigating to it.
    /// </summary>
    public static class RssTemplatingEngine
    {
        #region Constants
        /// <summary>
        /// Appended to an enclosure url and later recognised only by EndsWith, so the same text
        /// must be used to encode and decode; for "a.mp3" the encoded link is
        /// "a.mp3&amp;enclosure_action=download", and decoding strips its 26 characters.
        /// </summary>
        const string DOWNLOAD_KEY = "&enclosure_action=download";
        const string STREAM_KEY = "&enclosure_action=stream";
        /// <summary>
        /// Bare file names; CreateItemTemplate joins them to Configuration.RssTemplatesImagePath
        /// for the item's toggle image.
        /// </summary>
        const string ITEM_DESC_VISIBILITY_IMG_COLLAPSED = "hdr_clp.png";
        const string ITEM_DESC_VISIBILITY_IMG_EXPANDED = "hdr_exp.png";
        #endregion

        #region Feed pages
        /// <summary>
        /// Writes the feed page to savePath (further pages beside it) once it exceeds pageSize KB;
        /// hideRead leaves read items out.
        /// </summary>
        public static void BuildRssView(string savePath, RssFeed rssFeed, Feed feed, int pageSize, bool hideRead)
        {
            // Both public builders differ only in the template type, which selects the template
            // set and, per item, the description form.
            BuildView(TemplateBase.TemplateTypes.RSS, savePath, rssFeed, feed, pageSize, hideRead);
        }

        /// <summary>
        /// Writes the text form of the feed, for the text-to-speech handler.
        /// </summary>
        public static void BuildTTSView(string savePath, RssFeed rssFeed, Feed feed, int pageSize, bool hideRead)
        {
            BuildView(TemplateBase.TemplateTypes.TTS, savePath, rssFeed, feed, pageSize, hideRead);
        }

        private static void BuildView(TemplateBase.TemplateTypes type, string savePath, RssFeed rssFeed, Feed feed, int pageSize, bool hideRead)
        {
            DocumentTemplate doc = new DocumentTemplate(savePath, pageSize, type);
            doc.IsAggregateFeed = feed.IsAggregate;
            doc.HideReadItems = hideRead;
            // Aggregate feeds get neither a retrieval date nor an age.
            if (!feed.IsAggregate)
            {
                doc.LastRetrievalDate = rssFeed.LastRetrievalDate;
                // The age is whole days, truncated: a retrieval 2.9 days ago gives FeedAge 2.
                if (rssFeed.IsOld)
                    doc.FeedAge = (int)(DateTime.Now - rssFeed.LastRetrievalDate).TotalDays;
            }

            FeedTemplate feedTmpl = new FeedTemplate(type);
            feedTmpl.Title = rssFeed.Title;
            feedTmpl.Description = rssFeed.Description;
            feedTmpl.Link = rssFeed.Link;
            feedTmpl.LinkPrefix = Configuration.LinkPrefix;
            feedTmpl.LastBuildDate = CoreHelper.FormatDateTime(rssFeed.PubDate);
            // The count of new enclosures drives the download-all text and whether free space is
            // looked up at all; with 3 it reads "Download all 3 new podcasts".
            int downloadable = rssFeed.GetDownloadableEnclosures().Count;
            feedTmpl.DownloadAllText = downloadable == 0 ? String.Empty : String.Format("Download all {0} new podcasts", downloadable);
            feedTmpl.ShowAllText = feed.Tracks.Count == 0 ? String.Empty : "Show downloaded podcasts";
            // With nothing to download the free space is never queried, and a null result leaves
            // the free-space text empty.
            long? freeSpace = downloadable == 0 ? null : FlashStorageLocation.GetFreeSpaceAtFeedDownloadPath(feed);
            feedTmpl.FreeSpaceForDownload = freeSpace.HasValue ? "(" + CoreHelper.GetFileLengthAsString(freeSpace) + " free)" : String.Empty;
            doc.Feed = feedTmpl;

            // The sequence counts every item, hidden ones included, so it stays the item's
            // position in the feed: if the first two items are read and hidden, the first shown
            // item gets sequence 3.
            int sequence = 0;
            foreach (RssFeedItem item in rssFeed.Items)
            {
                sequence++;
                bool read = item.Read;
                // A hidden read item only sets HasHiddenReadItems and adds no template.
                if (hideRead && read)
                {
                    doc.HasHiddenReadItems = true;
                    continue;
                }
                doc.Items.Add(CreateItemTemplate(type, item, read, sequence));
            }

            doc.SaveAsHtml();
        }

        private static FeedItemTemplate CreateItemTemplate(TemplateBase.TemplateTypes type, RssFeedItem item, bool read, int sequence)
        {
            FeedItemTemplate itemTmpl = new FeedItemTemplate(type);
            itemTmpl.Title = item.Title ?? String.Empty;
            // The text-to-speech page takes the description without tags; the feed page keeps its
            // markup.
            itemTmpl.Description = type == TemplateBase.TemplateTypes.TTS ? item.TaglessDescription : item.Description;
            itemTmpl.Link = item.Link;
            itemTmpl.LinkPrefix = Configuration.LinkPrefix;
            itemTmpl.FeedItemID = item.ItemID.ToString();
            itemTmpl.FeedItemSequenceID = sequence.ToString();
            itemTmpl.PublishedDate = CoreHelper.FormatDateTime(item.PubDate);
            itemTmpl.ReadText = read ? "Mark unread" : "Mark read";
            // Unread items take the system colour, read ones gray.
            itemTmpl.ReadStatusColor = read ? "gray" : CoreHelper.SYS_COLOR_A;

            RssEnclosure enclosure = item.Enclosure;
            if (enclosure != null)
            {
                // Downloaded and history state first: the action setters read them.
                itemTmpl.EnclosureIsDownloaded = enclosure.Downloaded;
                itemTmpl.EnclosureInHistory = enclosure.EnclosureInHistory;
                itemTmpl.EnclosureFileName = enclosure.FileName;
                // The size text is shown only when the enclosure declares a length.
                itemTmpl.EnclosureFileSize = enclosure.Length.HasValue ? "(" + enclosure.EnclosureSizeAsString + ")" : String.Empty;
                if (itemTmpl.EnclosureIsDownloaded)
                {
                    // A downloaded enclosure links to its local file through a file URI and offers
                    // play and delete but no stream link.
                    itemTmpl.EnclosureLink = Uri.UriSchemeFile + "://" + enclosure.LocalFileName;
                    itemTmpl.EnclosureAction = "Play";
                    itemTmpl.EnclosureDeleteAction = "Delete";
                    itemTmpl.EnclosureStreamLink = String.Empty;
                }
                else
                {
                    // Both links carry their suffix, which lets the view tell a download or stream
                    // request from plain navigation.
                    itemTmpl.EnclosureLink = EncodeDownloadEnclosureUrl(enclosure.Url);
                    itemTmpl.EnclosureAction = itemTmpl.EnclosureInHistory ? "Download again" : "Download";
                    itemTmpl.EnclosureDeleteAction = String.Empty;
                    itemTmpl.EnclosureStreamLink = EncodeStreamEnclosureUrl(enclosure.Url);
                }
                itemTmpl.EnclosureStreamAction = "Stream";
                itemTmpl.EnclosureVisibility = "block";
            }
            else
            {
                // Without an enclosure every enclosure text is blanked and the block is hidden.
                itemTmpl.EnclosureAction = itemTmpl.EnclosureStreamAction = itemTmpl.EnclosureDeleteAction = String.Empty;
                itemTmpl.EnclosureLink = itemTmpl.EnclosureStreamLink = String.Empty;
                itemTmpl.EnclosureFileName = itemTmpl.EnclosureFileSize = String.Empty;
                itemTmpl.EnclosureVisibility = "none";
            }

            int autoCollapseLevel = Configuration.AutoCollapseLevel;
            // An AutoCollapseLevel of -1 turns collapsing off; otherwise a description at least
            // that many characters long starts collapsed. With a level of 500, an 800 character
            // description is hidden behind a "More" toggle. The length is taken from Description
            // even for the text-to-speech page.
            bool collapsed = autoCollapseLevel != -1 && item.Description.Length >= autoCollapseLevel;
            itemTmpl.DescriptionVisibility = collapsed ? "none" : "block";
            itemTmpl.ToggleVisibility = collapsed ? "inline" : "none";
            itemTmpl.ToggleText = collapsed ? "More" : String.Empty;
            itemTmpl.DescriptionVisibilityToggleImage = Path.Combine(Configuration.RssTemplatesImagePath,
                collapsed ? ITEM_DESC_VISIBILITY_IMG_COLLAPSED : ITEM_DESC_VISIBILITY_IMG_EXPANDED);
            return itemTmpl;
        }
        #endregion

        #region Info and error pages
        /// <summary>
        /// Writes the page shown while a feed that has nothing cached is being updated.
        /// </summary>
        public static bool TransformNoCachedFeedInfo(string feedName, string savePath)
        {
            // Passes on SaveAsHtml's result, so the caller learns whether the page was written.
            InfoMessageTemplate info = new InfoMessageTemplate(TemplateBase.TemplateTypes.RSS);
            info.FeedName = feedName;
            return info.SaveAsHtml(savePath);
        }

        /// <summary>
        /// The error page of a feed that failed to load, as HTML text.
        /// </summary>
        public static string FormatFeedLoadError(string feedName, string message)
        {
            // Renders into memory as UTF-8 without a byte order mark, so the string does not start
            // with one; the flush must come before the buffer is read, or buffered text would be
            // lost.
            MemoryStream ms = new MemoryStream();
            StreamWriter w = new StreamWriter(ms, new UTF8Encoding(false));
            CreateErrorTemplate(feedName, message).ToHtml(w);
            w.Flush();
            return Encoding.UTF8.GetString(ms.ToArray(), 0, (int)ms.Length);
        }

        /// <summary>
        /// Writes the error page of a feed that failed to load to savePath; false if it could not.
        /// </summary>
        public static bool TransformFeedLoadError(string feedName, string message, string savePath)
        {
            // Same template as FormatFeedLoadError, written to a file instead of returned.
            return CreateErrorTemplate(feedName, message).SaveAsHtml(savePath);
        }

        /// <summary>
        /// Shared by both error outputs so the two always carry the same name and message.
        /// </summary>
        private static ErrorMessageTemplate CreateErrorTemplate(string feedName, string message)
        {
            ErrorMessageTemplate error = new ErrorMessageTemplate(TemplateBase.TemplateTypes.RSS);
            error.FeedName = feedName;
            error.Message = message;
            return error;
        }
        #endregion

        #region Enclosure links
        private static string EncodeDownloadEnclosureUrl(string url)
        {
            return url + DOWNLOAD_KEY;
        }

        public static bool IsDownloadEncodedEnclosureUrl(string url)
        {
            // Needs a non-null url; only the exact suffix at the end counts.
            return url.EndsWith(DOWNLOAD_KEY);
        }

        public static string DecodeDownloadEnclosureUrl(string url)
        {
            // A url without the suffix comes back unchanged, so the view can pass any link
            // through.
            return IsDownloadEncodedEnclosureUrl(url) ? url.Substring(0, url.Length - DOWNLOAD_KEY.Length) : url;
        }

        private static string EncodeStreamEnclosureUrl(string url)
        {
            return url + STREAM_KEY;
        }

        public static bool IsStreamEncodedEnclosureUrl(string url)
        {
            return url.EndsWith(STREAM_KEY);
        }

        /// <summary>
        /// Strips the 24 character stream suffix; "a.mp3&amp;enclosure_action=stream" gives
        /// "a.mp3".
        /// </summary>
        public static string DecodeStreamEnclosureUrl(string url)
        {
            return IsStreamEncodedEnclosureUrl(url) ? url.Substring(0, url.Length - STREAM_KEY.Length) : url;
        }
        #endregion
    }
}
