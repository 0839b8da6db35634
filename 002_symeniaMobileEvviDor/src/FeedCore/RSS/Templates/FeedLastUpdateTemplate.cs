using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates {
    public class FeedLastUpdateTemplate : TemplateBase {

        private static List<KeyValuePair<string, string>> m_Template;

        public FeedLastUpdateTemplate(TemplateBase.TemplateTypes type) : base(type) {}

        public override List<KeyValuePair<string, string>> Template {
            get {
                if (FeedLastUpdateTemplate.m_Template == null) {
                    m_TemplateFileName = "FeedLastUpdate.htm";
                    FeedLastUpdateTemplate.m_Template = base.LoadTemplate();
                }
                return FeedLastUpdateTemplate.m_Template;
            }
        }

        public string LastUpdateDate {
            get { return m_Parameters["#FEED_LAST_UPDATE_DATE#"]; }
            set { m_Parameters["#FEED_LAST_UPDATE_DATE#"] = value; }
        }

        public static void RefreshTemplate() {
            FeedLastUpdateTemplate.m_Template = null;
        }
    }
}
