/*
 * Builds the HTML pages for an RSS feed view and for error and info messages by filling template
 * objects and asking them to render. BuildRssView creates a DocumentTemplate and sets the feed's
 * age when it is old. LoadFeedList then attaches a FeedTemplate header, copies out one page of
 * items and hands it to LoadFeedItemList, which adds one FeedItemTemplate per item. Enclosure
 * links that are not yet on disk get a marker appended, which the Encode, Decode and IsEncoded
 * helpers add, strip and detect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using symenia.Mobile.EvviDor.FeedCore;

namespace symenia.Mobile.EvviDor.Objects.RSS
{
    public class RssTemplatingEngine
    {
        /// <summary>
        /// One shared instance per message kind is reused on every call, and its Message is
        /// overwritten each time before rendering.
        /// </summary>
        static readonly ErrorMessageTemplate m_ErrorTmpl = new ErrorMessageTemplate();
        static readonly InfoMessageTemplate m_InfoTmpl = new InfoMessageTemplate();
        /// <summary>
        /// Marker appended to remote enclosure URLs so a later request for that link can be
        /// recognised as a download action.
        /// </summary>
        const string ENCODE_KEY = "&beyondpod_action=download";
        const string ITEM_DESC_VISIBILITY_IMG_COLLAPSED = @"..\RSSTemplates\img\hdr_clp.png";
        const string ITEM_DESC_VISIBILITY_IMG_EXPANDED = @"..\RSSTemplates\img\hdr_exp.png";

        /// <summary>
        /// convert error message into HTML.
        /// </summary>
        /// <param name="anError"></param>
        /// <returns></returns>
        public static StringBuilder TransformError(string anError)
        {
            // The static template keeps this message until the next call replaces it.
            m_ErrorTmpl.Message = anError;
            return m_ErrorTmpl.ToHtml();
        }
        /// <summary>
        /// convert info message into HTML.
        /// </summary>
        /// <param name="anInfo"></param>
        /// <returns></returns>
        public static StringBuilder TransformInfo(string anInfo)
        {
            m_InfoTmpl.Message = anInfo;
            return m_InfoTmpl.ToHtml();
        }

        /// <summary>
        /// Constructs the HTML content to display RSS information into.
        /// </summary>
        /// <returns>HTML content</returns>
        public static StringBuilder BuildRssView(RssFeed feed, bool hasLocalTracks, int pageStart, int pageSize)
        {
            // Use a templating engine to build the HTML for the page
            DocumentTemplate doc = new DocumentTemplate();
            // FeedAge is left unset for feeds that are not old, and the cast drops the fraction,
            // so 2.9 days gives 2.
            if (feed.IsOld)
                doc.FeedAge = (int)(DateTime.Now - feed.LastRetrievalDate).TotalDays;
            LoadFeedList(doc, feed, hasLocalTracks, pageStart, pageSize);
            return doc.ToHtml();
        }

        public static string EncodeEnclosureUrl(string i_url)
        {
            return i_url + ENCODE_KEY;
        }

        public static string DecodeEnclosureUrl(string i_url)
        {
            // Replace strips every occurrence of the marker, not only a trailing one, so the
            // result is the URL before encoding when it held no marker of its own.
            return i_url.Replace(ENCODE_KEY, string.Empty);
        }

        public static bool IsEncodedEnclosureUrl(string i_url)
        {
            // Only a URL that ends with the marker counts as encoded, which matches how
            // EncodeEnclosureUrl appends it.
            return i_url.EndsWith(ENCODE_KEY);
        }

        /// <summary>
        /// Loads an RSS feed into the template, adding the feed header
        /// and the feed items of the requested page.
        /// </summary>
        /// <param name="i_doc">RSS template document</param>
        /// <param name="i_feed">Source of RSS information</param>
        /// <param name="hasLocalTracks">True if the feed has local podcasts</param>
        /// <param name="pageStart">Index of the first feed item to include</param>
        /// <param name="pageSize">The maximum number of feed items to include</param>
        static void LoadFeedList(DocumentTemplate i_doc, RssFeed i_feed, bool hasLocalTracks, int pageStart, int pageSize)
        {
            FeedTemplate feedTmpl = new FeedTemplate();

            feedTmpl.Title = i_feed.Title;
            feedTmpl.Description = i_feed.Description;
            feedTmpl.Link = i_feed.Link;
            feedTmpl.LastBuildDate = (i_feed.PubDate.HasValue ? i_feed.PubDate.ToString() : String.Empty);
            // The text stays empty when nothing is downloadable, so the template shows no button;
            // with 3 enclosures it reads "Download All 3 New Podcasts".
            feedTmpl.DownloadAllText = i_feed.GetDownloadableEnclosures().Count == 0 ? String.Empty : String.Format("Download All {0} New Podcasts", i_feed.GetDownloadableEnclosures().Count);
            // Empty text hides the local-podcasts link when the feed has no local tracks.
            feedTmpl.ShowAllText = hasLocalTracks ? "View Local Podcasts" : String.Empty;

            i_doc.Feed = feedTmpl;

            RssFeedItem[] items;

            // A start at or past the item count adds no items, leaving only the feed header on the
            // page.
            if (pageStart < i_feed.Items.Count)
            {
                // The page is clamped to the items that remain: with 25 items, start 20 and size
                // 10, only 5 items (indexes 20 to 24) are copied.
                pageSize = Math.Min(pageSize, i_feed.Items.Count - pageStart);
                // A requested size of zero or less yields no items.
                if (pageSize > 0)
                {
                    items = new RssFeedItem[pageSize];
                    i_feed.Items.CopyTo(pageStart, items, 0, pageSize);
                    LoadFeedItemList(i_doc, items);
                }
            }
        }

        /// <summary>
        /// Iterates through a list of feed items extracting the desired
        /// information and adding it to the template document
        /// </summary>
        /// <param name="i_doc">The template document to modify</param>
        /// <param name="items">The feed items to iterate through</param>
        static void LoadFeedItemList(DocumentTemplate i_doc, RssFeedItem[] items)
        {
            // Returns early so an empty page leaves the document's item list untouched.
            if (items.Length == 0)
                return;

            // A level of -1 turns auto-collapse off; otherwise any description at least this many
            // characters long starts collapsed.
            int autoCollapseLevel = Configuration.AutoCollapseLevel;

            // Numbering restarts at 1 on every call, so element ids are unique only within one
            // rendered page.
            int seq = 1;
            foreach (RssFeedItem item in items)
            {
                FeedItemTemplate itemTmpl = new FeedItemTemplate();

                itemTmpl.Title = item.Title;
                itemTmpl.Description = item.Description;
                itemTmpl.Link = item.Link;

                if (item.Enclosure != null)
                {
                    itemTmpl.EnclosureInHistory = item.Enclosure.EnclosureInHistory;
                    // Only allow downloads of enclosures we don't already have
                    if (item.Enclosure.Downloaded == true)
                    {
                        itemTmpl.EnclosureDownloadedIndicator = true;
                        // Downloaded enclosures link straight to the local copy, built as
                        // "file:\\" followed by the local file name, and are offered for playing.
                        itemTmpl.EnclosureLink = Uri.UriSchemeFile + @":\\" + item.Enclosure.LocalFileName;
                        itemTmpl.EnclosureAction = "Play";
                    }
                    else
                    {
                        // Remote enclosures get the marked URL, so following the link can be told
                        // apart from an ordinary link and treated as a download.
                        itemTmpl.EnclosureLink =
                            EncodeEnclosureUrl(item.Enclosure.Url);
                        // An enclosure already recorded in history is offered as "Download Again"
                        // instead of "Download".
                        if (!item.Enclosure.EnclosureInHistory)
                            itemTmpl.EnclosureAction = "Download";
                        else
                            itemTmpl.EnclosureAction = "Download Again";
                    }
                    // The size is wrapped in parentheses only when there is one, so no empty "()"
                    // is shown.
                    if (String.IsNullOrEmpty(item.Enclosure.EnclosureSizeAsString))
                        itemTmpl.EnclosureFileSize = string.Empty;
                    else
                        itemTmpl.EnclosureFileSize = "(" + item.Enclosure.EnclosureSizeAsString + ")";

                    itemTmpl.EnclosureFileName = item.Enclosure.FileName;
                    itemTmpl.EnclosureVisibility = "block";
                }
                else
                {
                    // Items without an enclosure have every enclosure field cleared and the
                    // enclosure block hidden, so no values from other items appear.
                    itemTmpl.EnclosureAction = itemTmpl.EnclosureFileName = itemTmpl.EnclosureFileSize = itemTmpl.EnclosureLink = String.Empty;
                    itemTmpl.EnclosureVisibility = "none";
                }
                itemTmpl.FeedItemID = "bpoditem" + seq;
                // With a level of 200, a 250-character description is hidden and its toggle shown
                // with the collapsed image; a 150-character one stays visible with the toggle
                // hidden.
                if (autoCollapseLevel != -1 && item.Description.Length >= autoCollapseLevel)
                {
                    itemTmpl.DescriptionVisibility = "none";
                    itemTmpl.DescriptionVisibilityToggleImage = ITEM_DESC_VISIBILITY_IMG_COLLAPSED;
                    itemTmpl.DescriptionVisibilityToggleVisibility = "block";
                }
                else
                {
                    itemTmpl.DescriptionVisibility = "block";
                    itemTmpl.DescriptionVisibilityToggleVisibility = "none";
                }

                itemTmpl.PublishedDate = (item.PubDate.HasValue ? item.PubDate.ToString() : String.Empty);

                i_doc.Items.Add(itemTmpl);
                seq++;
            }
        }
    }
    public class FeedTemplate : TemplateBase
    {
        /// <summary>
        /// Static, so the template text is loaded once and shared by every FeedTemplate instance.
        /// </summary>
        static string m_Template;

        public override string Template
        {
            get
            {
                if (m_Template == null)
                {
                    // The file name is assigned before LoadTemplate is called, and later reads
                    // return the cached text without loading again.
                    m_TemplateFileName = "RSSFeed.htm";
                    m_Template = LoadTemplate();
                }
                return m_Template;
            }
        }

        /// <summary>
        /// Each property reads or writes one placeholder key in m_Parameters, such as
        /// "#FEED_TITLE#", which the template text is filled from.
        /// </summary>
        public string Title
        {
            get
            {
                return m_Parameters["#FEED_TITLE#"];
            }
            set
            {
                m_Parameters["#FEED_TITLE#"] = value;
            }
        }

        public string Description
        {
            get
            {
                return m_Parameters["#FEED_DESCRIPTION#"];
            }
            set
            {
                m_Parameters["#FEED_DESCRIPTION#"] = value;
            }
        }

        public string Link
        {
            get
            {
                return m_Parameters["#FEED_LINK#"];
            }
            set
            {
                m_Parameters["#FEED_LINK#"] = value;
            }
        }

        public string LastBuildDate
        {
            get
            {
                return m_Parameters["#FEED_LAST_BUILD_DATE#"];
            }
            set
            {
                m_Parameters["#FEED_LAST_BUILD_DATE#"] = value;
            }
        }

        public string DownloadAllText
        {
            get
            {
                return m_Parameters["#DOWNLOAD_ALL#"];
            }
            set
            {
                m_Parameters["#DOWNLOAD_ALL#"] = value;
            }
        }
        public string ShowAllText
        {
            get
            {
                return m_Parameters["#SHOW_ALL#"];
            }
            set
            {
                m_Parameters["#SHOW_ALL#"] = value;
            }
        }
    }
}
