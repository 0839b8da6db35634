using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Templates
{
    /// <summary>
    /// template for getting the previous page.
    /// </summary>
    public class PrevPageTemplate : TemplateBase
    {
        #region class vars and properties
        /// <summary>
        /// Template containing the content, one for each TemplateTypes value.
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
                    m_TemplateFileName = "PrevPage.htm";
                    m_Template[(int)m_TemplateType] = this.LoadTemplate();
                }
                return m_Template[(int)m_TemplateType];
            }
        }

        /// <summary>
        /// Gets or sets the file of the previous page.
        /// </summary>
        public string PrevPageFile
        {
            get { return this.m_Parameters["#PREV_PAGE_FILE#"]; }
            set { this.m_Parameters["#PREV_PAGE_FILE#"] = value; }
        }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">The type of template (html file)</param>
        public PrevPageTemplate(TemplateTypes type) : base(type)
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
