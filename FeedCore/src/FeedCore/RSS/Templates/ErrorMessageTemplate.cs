/*
 * Adds a message text to the InfoMessageTemplate parameters and renders from ErrorMessage.htm
 * instead. Its Template getter keeps its own static cache, separate from the base class's, loaded
 * on first access for each template type; InfoMessageTemplate.RefreshTemplate does not clear it.
 */
using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates
{
    // Template control for details of error
    public class ErrorMessageTemplate : InfoMessageTemplate
    {
        // One template for each TemplateTypes value.
        private static List<KeyValuePair<string, string>>[] m_Template = new List<KeyValuePair<string, string>>[2];
        public ErrorMessageTemplate(TemplateTypes type)
            : base(type)
        {
        }
        public override List<KeyValuePair<string, string>> Template
        {
            get
            {
                if (m_Template[(int)m_TemplateType] == null)
                {
                    m_TemplateFileName = "ErrorMessage.htm";
                    m_Template[(int)m_TemplateType] = LoadTemplate();
                }

                return m_Template[(int)m_TemplateType];
            }
        }
        public string Message
        {
            get { return m_Parameters["#MESSAGE#"]; }
            set { m_Parameters["#MESSAGE#"] = value; }
        }
    }
}
