using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates
{
    /// <summary>
    /// Class to render the next page.
    /// </summary>
    public class NextPageTemplate : TemplateBase
    {
        #region class vars and properties
        /// <summary>
        /// Template contents, one for each TemplateTypes value.
        /// </summary>
        private static List<KeyValuePair<string, string>>[] m_Template = new List<KeyValuePair<string, string>>[2];

        /// <summary>
        /// Gets the template.
        /// </summary>
        public override List<KeyValuePair<string, string>> Template
        {
            get
            {
                if (m_Template[(int)m_TemplateType] == null)
                {
                    m_TemplateFileName = "NextPage.htm";
                    m_Template[(int)m_TemplateType] = this.LoadTemplate();
                }
                return m_Template[(int)m_TemplateType];
            }
        }

        /// <summary>
        /// Gets or sets the file of the next page.
        /// </summary>
        public string NextPageFile
        {
            get { return this.m_Parameters["#NEXT_PAGE_FILE#"]; }
            set { this.m_Parameters["#NEXT_PAGE_FILE#"] = value; }
        }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">The template file type</param>
        public NextPageTemplate(TemplateTypes type) : base(type)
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
