/*
 * Fills the list with a single General page on load, then waits for the list's PageSelected event
 * or the Open menu. A selected page opens in a modal SettingsPageHolderForm. When that form
 * returns OK and its page asks for a reload, the flag behind ShouldReloadRepository is set. The
 * flag only ever turns true, so it stays set if any opened page asked, and the caller can read it
 * after this list closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace symenia.Mobile.EvviDor.Forms.Settings
{
    /// <summary>
    /// Lists the settings pages; choosing one opens it in a SettingsPageHolderForm. The back key
    /// or Done closes the list.
    /// </summary>
    public class Settings : Form
    {
        private System.ComponentModel.IContainer components = null;
        private MainMenu SettingsMenu;
        private MenuItem menuDone;
        private MenuItem menuOpen;
        private KineticSettingsListView PageList;

        private bool m_ShouldReloadRepository;

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.SettingsMenu = new System.Windows.Forms.MainMenu();
            this.menuDone = new System.Windows.Forms.MenuItem();
            this.menuOpen = new System.Windows.Forms.MenuItem();
            this.PageList = new symenia.Mobile.EvviDor.Forms.Settings.KineticSettingsListView();
            this.SuspendLayout();
            // 
            // SettingsMenu
            // 
            this.SettingsMenu.MenuItems.Add(this.menuDone);
            this.SettingsMenu.MenuItems.Add(this.menuOpen);
            // 
            // menuDone
            // 
            this.menuDone.Text = "Done";
            this.menuDone.Click += new System.EventHandler(this.menuDone_Click);
            // 
            // menuOpen
            // 
            this.menuOpen.Text = "Open";
            this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
            // 
            // PageList
            // 
            this.PageList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PageList.Location = new System.Drawing.Point(0, 0);
            this.PageList.Name = "PageList";
            this.PageList.Size = new System.Drawing.Size(240, 268);
            this.PageList.TabIndex = 0;
            this.PageList.PageSelected += new KineticSettingsListView.PageSelectedEvent(this.OnPageSelected);
            // 
            // Settings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.PageList);
            this.Menu = this.SettingsMenu;
            this.Name = "Settings";
            this.Text = "Settings";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
        }
        #endregion

        public Settings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when a page saved with Done asks for the repository to be reloaded.
        /// </summary>
        public bool ShouldReloadRepository
        {
            get { return m_ShouldReloadRepository; }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            List<SettingPage> pages = new List<SettingPage>();
            pages.Add(new SettingPage(GeneralSettings.PageName, GeneralSettings.PageDescription, GeneralSettings.PageID));
            PageList.SetPages(pages);
            PageList.Focus();
        }

        /// <summary>
        /// The back key selects a page without a name: it closes the list.
        /// </summary>
        private void OnPageSelected(SettingPage page)
        {
            if (page.PageName == null)
            {
                Close();
                return;
            }
            SettingsPageHolderForm holder = new SettingsPageHolderForm(page.PageID);
            // Cancel, or OK from a page that needs no reload, leaves the flag as it was. The
            // holder is disposed right after, because ShowDialog does not dispose the form it
            // shows.
            if (holder.ShowDialog() == DialogResult.OK && holder.ShouldReloadRepositoryOnDone)
                m_ShouldReloadRepository = true;
            holder.Dispose();
        }

        private void menuOpen_Click(object sender, EventArgs e)
        {
            // With nothing highlighted, Open acts on the first page instead of passing no
            // selection on.
            if (PageList.SelectedIndex == -1)
                PageList.SelectedIndex = 0;
            OnPageSelected(PageList.SelectedPage);
        }

        private void menuDone_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }
    }
}
