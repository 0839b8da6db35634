using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates
{
    /// <summary>
    /// Template for feed old content.
    /// </summary>
    public class FeedOldTemplate : TemplateBase
    {
        #region class vars and properties
        /// <summary>
        /// Template content, one for each TemplateTypes value.
        /// </summary>
        private static List<KeyValuePair<string, string>>[] m_Template = new List<KeyValuePair<string, string>>[2];

        /// <summary>
        /// Gets the content.
        /// </summary>
        public override List<KeyValuePair<string, string>> Template
        {
            get
            {
                if (m_Template[(int)m_TemplateType] == null)
                {
                    m_TemplateFileName = "FeedOld.htm";
                    m_Template[(int)m_TemplateType] = this.LoadTemplate();
                }
                return m_Template[(int)m_TemplateType];
            }
        }

        /// <summary>
        /// Days old property.
        /// </summary>
        public string DaysOld
        {
            get { return this.m_Parameters["#FEED_AGE#"]; }
            set { this.m_Parameters["#FEED_AGE#"] = value; }
        }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">The type of template (html file)</param>
        public FeedOldTemplate(TemplateTypes type) : base(type)
        {
        }

        /// <summary>
        /// Refreshes the template.
        /// </summary>
        public static void RefreshTemplate()
        {
            m_Template = new List<KeyValuePair<string, string>>[2];
        }
    }
}
