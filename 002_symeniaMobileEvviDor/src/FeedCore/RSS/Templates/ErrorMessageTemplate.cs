using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates
{
    // Template control for details of error
    public class ErrorMessageTemplate : InfoMessageTemplate
    {
        private static List<KeyValuePair<string, string>> m_Template = null;
        public ErrorMessageTemplate(TemplateTypes type)
            : base(type)
        {
        }
        public override List<KeyValuePair<string, string>> Template
        {
            get
            {
                if (m_Template == null)
                {
                    m_TemplateFileName = "ErrorMessage.htm";
                    m_Template = LoadTemplate();
                }

                return m_Template;
            }
        }
        public string Message
        {
            get { return m_Parameters["#MESSAGE#"]; }
            set { m_Parameters["#MESSAGE#"] = value; }
        }
    }
}
