/*
 * Wraps one settings page control, picked by enum value, in a scrollable dialog. On load the page
 * fills in its fields. Done asks the page to check and save its entries, then writes the whole
 * configuration and returns OK. Cancel returns without saving. The owner reads
 * ShouldReloadRepositoryOnDone after the dialog returns.
 */
using System;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore;

namespace symenia.Mobile.EvviDor.Forms.Settings
{
    /// <summary>
    /// Shows one settings page, scrolled when taller than the screen. Done saves the page (a page
    /// that refuses its entries stays open); Cancel leaves the settings as they were.
    /// </summary>
    public class SettingsPageHolderForm : Form
    {
        public enum SettingsPages
        {
            General
        }

        private System.ComponentModel.IContainer components = null;
        private MainMenu PageMenu;
        private MenuItem menuDone;
        private MenuItem menuCancel;

        private readonly ISettingsPage m_Page;

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.PageMenu = new System.Windows.Forms.MainMenu();
            this.menuDone = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // PageMenu
            // 
            this.PageMenu.MenuItems.Add(this.menuDone);
            this.PageMenu.MenuItems.Add(this.menuCancel);
            // 
            // menuDone
            // 
            this.menuDone.Text = "Done";
            this.menuDone.Click += new System.EventHandler(this.menuDone_Click);
            // 
            // menuCancel
            // 
            this.menuCancel.Text = "Cancel";
            this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
            // 
            // SettingsPageHolderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Menu = this.PageMenu;
            this.Name = "SettingsPageHolderForm";
            this.Text = "Settings";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
        }
        #endregion

        public SettingsPageHolderForm(SettingsPages page)
        {
            InitializeComponent();
            // The page created here must also be a Control, since it is cast and added to this
            // form below.
            switch (page)
            {
                case SettingsPages.General:
                    m_Page = new GeneralSettings();
                    Text = GeneralSettings.PageName;
                    break;
            }
            Control pageControl = (Control)m_Page;
            pageControl.Location = new System.Drawing.Point(0, 0);
            // Taking off the scroll bar width keeps the page clear of the bar that AutoScroll adds
            // for a tall page. The right anchor lets the page resize with the form.
            pageControl.Width = ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
            pageControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(pageControl);
        }

        /// <summary>
        /// Whether the saved page changed what the repository shows.
        /// </summary>
        public bool ShouldReloadRepositoryOnDone
        {
            get { return m_Page.ShouldReloadRepositoryOnDone; }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            m_Page.LoadPageSettings();
        }

        private void menuDone_Click(object sender, EventArgs e)
        {
            // A false result leaves the form open with DialogResult unset, so the user can correct
            // the entries. The global save runs only after the page has accepted them.
            if (!m_Page.CheckAndSaveSettings())
                return;
            Configuration.SaveSettings();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void menuCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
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
