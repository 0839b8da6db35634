using System;
using System.Collections.Generic;
using System.IO;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates
{
    // Template control for message displayed when there are no feeds
    public class InfoMessageTemplate : TemplateBase
    {
        private static List<KeyValuePair<string, string>> m_Template = null;
        public InfoMessageTemplate(TemplateTypes type)
            : base(type)
        {
            m_Parameters["#SYS_COLOR_A#"] = CoreHelper.SYS_COLOR_A;
        }
        public override List<KeyValuePair<string, string>> Template
        {
            get
            {
                if (m_Template == null)
                {
                    m_TemplateFileName = "InfoMessage.htm";
                    m_Template = LoadTemplate();
                }

                return m_Template;
            }
        }
        public string FeedName
        {
            get { return m_Parameters["#FEED_NAME#"]; }
            set { m_Parameters["#FEED_NAME#"] = value; }
        }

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
            m_Template = null;
        }
    }
}
