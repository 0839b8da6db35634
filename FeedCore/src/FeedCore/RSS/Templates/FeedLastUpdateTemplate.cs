/*
 * Renders the last-update notice from FeedLastUpdate.htm, loaded once per TemplateType into a
 * static array that all instances share. LastUpdateDate keeps its text in m_Parameters under
 * #FEED_LAST_UPDATE_DATE#. DocumentTemplate fills that key before calling ToHtml. RefreshTemplate
 * clears the array, so the next Template access reloads the file.
 */
using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates {
    public class FeedLastUpdateTemplate : TemplateBase {

        // One template for each TemplateTypes value.
        private static List<KeyValuePair<string, string>>[] m_Template = new List<KeyValuePair<string, string>>[2];

        public FeedLastUpdateTemplate(TemplateBase.TemplateTypes type) : base(type) {}

        public override List<KeyValuePair<string, string>> Template {
            get {
                if (FeedLastUpdateTemplate.m_Template[(int)m_TemplateType] == null) {
                    m_TemplateFileName = "FeedLastUpdate.htm";
                    FeedLastUpdateTemplate.m_Template[(int)m_TemplateType] = base.LoadTemplate();
                }
                return FeedLastUpdateTemplate.m_Template[(int)m_TemplateType];
            }
        }

        public string LastUpdateDate {
            get { return m_Parameters["#FEED_LAST_UPDATE_DATE#"]; }
            set { m_Parameters["#FEED_LAST_UPDATE_DATE#"] = value; }
        }

        public static void RefreshTemplate() {
            FeedLastUpdateTemplate.m_Template = new List<KeyValuePair<string, string>>[2];
        }
    }
}
