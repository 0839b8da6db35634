/*
 * Fills the InfoMessage.htm template with a feed name and a system color, and can write the
 * rendered page to a file. As in the sibling templates, the parsed template is cached statically
 * per template type and reloaded after RefreshTemplate. ErrorMessageTemplate derives from it and
 * adds a message.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates
{
    // Template control for message displayed when there are no feeds
    public class InfoMessageTemplate : TemplateBase
    {
        // One template for each TemplateTypes value.
        private static List<KeyValuePair<string, string>>[] m_Template = new List<KeyValuePair<string, string>>[2];
        public InfoMessageTemplate(TemplateTypes type)
            : base(type)
        {
            // Set for every instance, so derived templates also carry the color key.
            m_Parameters["#SYS_COLOR_A#"] = CoreHelper.SYS_COLOR_A;
        }
        public override List<KeyValuePair<string, string>> Template
        {
            get
            {
                if (m_Template[(int)m_TemplateType] == null)
                {
                    m_TemplateFileName = "InfoMessage.htm";
                    m_Template[(int)m_TemplateType] = LoadTemplate();
                }

                return m_Template[(int)m_TemplateType];
            }
        }
        public string FeedName
        {
            get { return m_Parameters["#FEED_NAME#"]; }
            set { m_Parameters["#FEED_NAME#"] = value; }
        }

        /// <summary>
        /// Creates or overwrites the file, renders it through ToHtml, and returns false after
        /// logging any exception; closing the writer in finally also closes the file stream.
        /// </summary>
        public bool SaveAsHtml(string SavePath)
        {
            StreamWriter w = null;
            try
            {
                FileStream fs = new FileStream(SavePath, FileMode.Create, FileAccess.Write, FileShare.Read);
                w = new StreamWriter(fs);
                ToHtml(w);
                return true;
            }
            catch (Exception ex)
            {
                CoreHelper.WriteLogEntry(string.Concat("Unable to write to ", SavePath, "! Reason: ", ex));
                return false;
            }
            finally
            {
                if (w != null)
                    w.Close();
            }
        }

        public static void RefreshTemplate()
        {
            // Clears only this class's cache; ErrorMessageTemplate keeps its own.
            m_Template = new List<KeyValuePair<string, string>>[2];
        }
    }
}
