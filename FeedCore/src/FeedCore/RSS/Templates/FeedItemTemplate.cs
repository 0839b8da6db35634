/*
 * Holds the placeholder values for one feed item rendered from RSSFeedItem.htm; each string
 * property reads or writes one #...# key in m_Parameters. The parsed template is cached statically
 * per template type and shared by all instances until RefreshTemplate drops it. The enclosure
 * action setters build icon-plus-text HTML whose icon depends on EnclosureIsDownloaded and
 * EnclosureInHistory at the moment of assignment. Those flags must therefore be set before the
 * action strings.
 */
using System;
using System.Collections.Generic;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;
using Microsoft.WindowsMobile.Status;
using symenia.Mobile.EvviDor;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates
{
    // Template control for each feed Item fo multiple feeds (i.e All feeds page mode)
    public class FeedItemTemplate : TemplateBase
    {
        private bool m_Downloaded = false;
        private bool m_InHistory = false;
        /// <summary>
        /// Read once for the class and copied into each instance's #OWNER_EMAIL# by the
        /// constructor.
        /// </summary>
        private static readonly string m_OwnerEmail = Microsoft.WindowsMobile.Status.SystemState.OwnerEmail;

        // One template for each TemplateTypes value.
        private static List<KeyValuePair<string, string>>[] m_Template = new List<KeyValuePair<string, string>>[2];
        public override List<KeyValuePair<string, string>> Template
        {
            get
            {
                // Setting m_TemplateFileName before LoadTemplate selects the file to parse; the
                // result is stored for this template type only.
                if (m_Template[(int)m_TemplateType] == null)
                {
                    m_TemplateFileName = "RSSFeedItem.htm";
                    m_Template[(int)m_TemplateType] = LoadTemplate();
                }

                return m_Template[(int)m_TemplateType];
            }
        }

        public FeedItemTemplate(TemplateTypes type)
            : base(type)
        {
            OwnerEmail = m_OwnerEmail;
        }

        public string Title
        {
            get { return m_Parameters["#FEEDITEM_TITLE#"]; }
            set
            {
                m_Parameters["#FEEDITEM_TITLE#"] = value;
                // value must not be null; ampersands and double quotes become spaces, so Q&A
                // "live" yields Q A  live  under the encoded key.
                m_Parameters["#FEEDITEM_TITLE_URLENCODED#"] = value.Replace("&", " ").Replace("\"", " ");
            }
        }
        public string Description
        {
            get { return m_Parameters["#FEEDITEM_DESCRIPTION#"]; }
            set { m_Parameters["#FEEDITEM_DESCRIPTION#"] = value; }
        }
        public string Link
        {
            get { return m_Parameters["#FEEDITEM_LINK#"]; }
            set { m_Parameters["#FEEDITEM_LINK#"] = value; }
        }
        public string FeedItemID
        {
            get { return m_Parameters["#FEED_ITEM_ID#"]; }
            set { m_Parameters["#FEED_ITEM_ID#"] = value; }
        }

        public string EnclosureLink
        {
            get { return m_Parameters["#FEEDITEM_ENCLOSURELINK#"]; }
            set { m_Parameters["#FEEDITEM_ENCLOSURELINK#"] = value; }
        }
        public string EnclosureStreamLink
        {
            get { return m_Parameters["#FEEDITEM_ENCLOSURE_STREAM_LINK#"]; }
            set { m_Parameters["#FEEDITEM_ENCLOSURE_STREAM_LINK#"] = value; }
        }
        public string EnclosureFileName
        {
            get { return m_Parameters["#FEEDITEM_ENCLOSURE_FILE_NAME#"]; }
            set { m_Parameters["#FEEDITEM_ENCLOSURE_FILE_NAME#"] = value; }
        }
        public string ImageFolder
        {
            get { return m_Parameters["#IMAGE_FOLDER#"]; }
            set { m_Parameters["#IMAGE_FOLDER#"] = value; }
        }
        public string LinkPrefix
        {
            get { return m_Parameters["#FEEDITEM_LINK_PREFIX#"]; }
            set { m_Parameters["#FEEDITEM_LINK_PREFIX#"] = value; }
        }
        public string EnclosureFileSize
        {
            get { return m_Parameters["#FEEDITEM_ENCLOSURE_FILE_SIZE#"]; }
            set { m_Parameters["#FEEDITEM_ENCLOSURE_FILE_SIZE#"] = value; }
        }
        public string EnclosureAction
        {
            get { return m_Parameters["#FEEDITEM_ENCLOSURE_ACTION#"]; }
            set {
                // Both not-downloaded cases show the download icon, and a downloaded enclosure
                // shows the play icon; a null or empty value stores an empty string instead of
                // markup. Example: value Get on a downloaded enclosure stores <img src='{image
                // path}/play.png'/>&nbsp;Get.
                if (!EnclosureIsDownloaded && !EnclosureInHistory)
                    m_Parameters["#FEEDITEM_ENCLOSURE_ACTION#"] = string.IsNullOrEmpty(value) ? string.Empty : string.Format("<img src='{0}/download.png'/>&nbsp;{1}", Configuration.RssTemplatesImagePath, value);
                else if (!EnclosureIsDownloaded && EnclosureInHistory)
                    m_Parameters["#FEEDITEM_ENCLOSURE_ACTION#"] = string.IsNullOrEmpty(value) ? string.Empty : string.Format("<img src='{0}/download.png'/>&nbsp;{1}", Configuration.RssTemplatesImagePath, value);
                else
                    m_Parameters["#FEEDITEM_ENCLOSURE_ACTION#"] = string.IsNullOrEmpty(value) ? string.Empty : string.Format("<img src='{0}/play.png'/>&nbsp;{1}", Configuration.RssTemplatesImagePath, value);
            }
        }

        public string EnclosureStreamAction
        {
            get { return m_Parameters["#FEEDITEM_ENCLOSURE_STREAM_ACTION#"]; }
            set
            {
                // Streaming is offered only while the enclosure is not downloaded; otherwise the
                // key is emptied whatever value is given.
                if (!EnclosureIsDownloaded)
                    m_Parameters["#FEEDITEM_ENCLOSURE_STREAM_ACTION#"] = string.IsNullOrEmpty(value) ? string.Empty : string.Format("<img src='{0}/play.png'/>&nbsp;{1}", Configuration.RssTemplatesImagePath, value);
                else
                    m_Parameters["#FEEDITEM_ENCLOSURE_STREAM_ACTION#"] = string.Empty;
            }
        }

        public string EnclosureDeleteAction
        {
            get { return m_Parameters["#FEEDITEM_ENCLOSURE_DELETE_ACTION#"]; }
            set {
                // The delete action appears only for a downloaded enclosure.
                if (EnclosureIsDownloaded)
                    m_Parameters["#FEEDITEM_ENCLOSURE_DELETE_ACTION#"] = string.IsNullOrEmpty(value) ? string.Empty : string.Format("<img src='{0}/delete.png'/>&nbsp;{1}", Configuration.RssTemplatesImagePath, value);
                else
                    m_Parameters["#FEEDITEM_ENCLOSURE_DELETE_ACTION#"] = String.Empty;
            }
        }

        public bool EnclosureIsDownloaded
        {
            get { return m_Downloaded; }
            // The indicator key is set to an empty string whatever the flag; the flag itself only
            // steers the action setters.
            set { m_Downloaded = value; m_Parameters["#FEEDITEM_ENCLOSURE_IS_DOWNLOADED_IND#"] = string.Empty; }
        }

        /// <summary>
        /// Affects only EnclosureAction, and only while the enclosure is not downloaded.
        /// </summary>
        public bool EnclosureInHistory
        {
            get { return m_InHistory; }
            set { m_InHistory = value; }
        }

        public string PublishedDate
        {
            get { return m_Parameters["#FEEDITEM_PUBDATE#"]; }
            set { m_Parameters["#FEEDITEM_PUBDATE#"] = value; }
        }
        public string FeedItemSequenceID
        {
            get { return m_Parameters["#FEED_ITEM_SEQUENCE_ID#"]; }
            set { m_Parameters["#FEED_ITEM_SEQUENCE_ID#"] = value; }
        }
        public string FeedPageItemID
        {
            get { return m_Parameters["#FEED_PAGE_ITEM_ID#"]; }
            set { m_Parameters["#FEED_PAGE_ITEM_ID#"] = value; }
        }

        public string DescriptionVisibility
        {
            get { return m_Parameters["#DESCRIPTION_VISIBILITY#"]; }
            set { m_Parameters["#DESCRIPTION_VISIBILITY#"] = value; }
        }
        public string DescriptionVisibilityToggleImage
        {
            get { return m_Parameters["#TOGGLE_IMG#"]; }
            set { m_Parameters["#TOGGLE_IMG#"] = value; }
        }
        public string ToggleVisibility
        {
            get { return m_Parameters["#TOGGLE_VISIBILITY#"]; }
            set { m_Parameters["#TOGGLE_VISIBILITY#"] = value; }

        }
        public string EnclosureVisibility
        {
            get { return m_Parameters["#FEEDITEM_ENCLOSURE_VISIBILITY#"]; }
            set { m_Parameters["#FEEDITEM_ENCLOSURE_VISIBILITY#"] = value; }
        }
        public string ToggleText
        {
            get { return m_Parameters["#TOGGLE_TEXT#"]; }
            set { m_Parameters["#TOGGLE_TEXT#"] = value; }
        }
        public string ReadText
        {
            get { return m_Parameters["#READ_TEXT#"]; }
            set { m_Parameters["#READ_TEXT#"] = value; }
        }

        public string ReadStatusColor
        {
            get { return m_Parameters["#ITEM_READ_STATUS_COLOR#"]; }
            set { m_Parameters["#ITEM_READ_STATUS_COLOR#"] = value; }
        }
        public string OwnerEmail
        {
            get { return m_Parameters["#OWNER_EMAIL#"]; }
            set { m_Parameters["#OWNER_EMAIL#"] = value; }
        }

        /// <summary>
        /// Replaces the per-type cache so the next Template access reloads RSSFeedItem.htm;
        /// existing instances keep their parameters.
        /// </summary>
        public static void RefreshTemplate()
        {
            m_Template = new List<KeyValuePair<string, string>>[2];
        }
    }
}
