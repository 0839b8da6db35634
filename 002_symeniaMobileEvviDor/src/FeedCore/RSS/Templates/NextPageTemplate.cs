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
        /// Template contents.
        /// </summary>
        private static List<KeyValuePair<string, string>> m_Template;

        /// <summary>
        /// Gets the template.
        /// </summary>
        public override List<KeyValuePair<string, string>> Template
        {
            get
            {
                if (m_Template == null)
                {
                    m_TemplateFileName = "NextPage.htm";
                    m_Template = this.LoadTemplate();
                }
                return m_Template;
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
            m_Template = null;
        }
    }
}
