/*
 * Holds the feed-level placeholder values, such as title, description, link, free space and
 * download texts, for pages rendered from RSSFeed.htm. Each property maps to one #...# key in
 * m_Parameters. The parsed template is cached statically per template type and loaded on the first
 * Template access; RefreshTemplate discards the cache so the file is read again.
 */
using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates
{
    // Template control for feeds in data viewer template (i.e displays Feed)
    public class FeedTemplate : TemplateBase
    {
        // One template for each TemplateTypes value.
        private static List<KeyValuePair<string, string>>[] m_Template = new List<KeyValuePair<string, string>>[2];

        public FeedTemplate(TemplateTypes type)
            : base(type)
        {
        }
        public override List<KeyValuePair<string, string>> Template
        {
            get
            {
                // Loaded lazily per template type; m_TemplateFileName must be set before
                // LoadTemplate picks the file.
                if (m_Template[(int)m_TemplateType] == null)
                {
                    m_TemplateFileName = "RSSFeed.htm";
                    m_Template[(int)m_TemplateType] = LoadTemplate();
                }

                return m_Template[(int)m_TemplateType];
            }
        }
        public string Title
        {
            get { return m_Parameters["#FEED_TITLE#"]; }
            set { m_Parameters["#FEED_TITLE#"] = value; }
        }
        public string Description
        {
            get { return m_Parameters["#FEED_DESCRIPTION#"]; }
            set { m_Parameters["#FEED_DESCRIPTION#"] = value; }
        }
        public string Link
        {
            get { return m_Parameters["#FEED_LINK#"]; }
            set { m_Parameters["#FEED_LINK#"] = value; }
        }
        public string FreeSpaceForDownload
        {
            get { return m_Parameters["#FREE_SPACE_FOR_DOWNLOAD#"]; }
            set { m_Parameters["#FREE_SPACE_FOR_DOWNLOAD#"] = value; }
        }
        public string LastBuildDate
        {
            get { return m_Parameters["#FEED_LAST_BUILD_DATE#"]; }
            set { m_Parameters["#FEED_LAST_BUILD_DATE#"] = value; }
        }
        public string DownloadAllText
        {
            get { return m_Parameters["#DOWNLOAD_ALL#"]; }
            set { m_Parameters["#DOWNLOAD_ALL#"] = value; }
        }
        public string ShowAllText
        {
            get { return m_Parameters["#SHOW_ALL#"]; }
            set { m_Parameters["#SHOW_ALL#"] = value; }
        }
        /// <summary>
        /// Uses the same key name as FeedItemTemplate.LinkPrefix.
        /// </summary>
        public string LinkPrefix
        {
            get { return m_Parameters["#FEEDITEM_LINK_PREFIX#"]; }
            set { m_Parameters["#FEEDITEM_LINK_PREFIX#"] = value; }
        }
        public static void RefreshTemplate()
        {
            m_Template = new List<KeyValuePair<string, string>>[2];
        }
    }
}
