namespace symenia.Mobile.EvviDor.Forms.Settings
{
    /// <summary>
    /// A settings page as the settings list shows it: its name, what it sets and which page it is.
    /// </summary>
    public class SettingPage
    {
        private readonly string m_PageName;
        private readonly string m_PageDescription;
        private readonly SettingsPageHolderForm.SettingsPages m_PageID;

        public SettingPage(string name, string description, SettingsPageHolderForm.SettingsPages id)
        {
            m_PageName = name;
            m_PageDescription = description;
            m_PageID = id;
        }

        public string PageName
        {
            get { return m_PageName; }
        }

        public string PageDescription
        {
            get { return m_PageDescription; }
        }

        public SettingsPageHolderForm.SettingsPages PageID
        {
            get { return m_PageID; }
        }
    }
}
