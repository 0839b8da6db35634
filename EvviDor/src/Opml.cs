/*
 * Opml reads the OPML document kept in the feed cache for OpmlFeed and lists every feed with a URL
 * as a check-box row, prefixed by the name of the outline that groups it. OpmlFeed has to be set
 * before the form loads, because OnLoad reads it. When there is no feed, the file cannot be read,
 * or it holds no feeds, the form shows a message and closes. Import turns the checked rows into
 * new feeds under the repository root and sets DialogResult to OK, while Cancel sets it to Cancel.
 */
using System;
using System.IO;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using symenia.Mobile.EvviDor.Properties;
using symenia.Mobile.EvviDor.UiCore;

namespace symenia.Mobile.EvviDor
{
    /// <summary>
    /// Lists the feeds of an OPML feed's downloaded document; Import adds the checked ones that are
    /// not in the repository yet under the root feed, each in the category its outline names.
    /// </summary>
    public class Opml : Form
    {
        private System.ComponentModel.IContainer components = null;
        private MainMenu OpmlMenu;
        private MenuItem menuImport;
        private MenuItem menuMenu;
        private MenuItem menuSelectAll;
        private MenuItem menuSelectNone;
        private MenuItem menuCancel;
        private ListView FeedList;
        private ColumnHeader columnName;

        private Feed m_OpmlFeed;

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.OpmlMenu = new System.Windows.Forms.MainMenu();
            this.menuImport = new System.Windows.Forms.MenuItem();
            this.menuMenu = new System.Windows.Forms.MenuItem();
            this.menuSelectAll = new System.Windows.Forms.MenuItem();
            this.menuSelectNone = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.FeedList = new System.Windows.Forms.ListView();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // OpmlMenu
            // 
            this.OpmlMenu.MenuItems.Add(this.menuImport);
            this.OpmlMenu.MenuItems.Add(this.menuMenu);
            // 
            // menuImport
            // 
            this.menuImport.Text = "Import";
            this.menuImport.Click += new System.EventHandler(this.menuImport_Click);
            // 
            // menuMenu
            // 
            this.menuMenu.MenuItems.Add(this.menuSelectAll);
            this.menuMenu.MenuItems.Add(this.menuSelectNone);
            this.menuMenu.MenuItems.Add(this.menuCancel);
            this.menuMenu.Text = "Menu";
            // 
            // menuSelectAll
            // 
            this.menuSelectAll.Text = "Select All";
            this.menuSelectAll.Click += new System.EventHandler(this.menuSelectAll_Click);
            // 
            // menuSelectNone
            // 
            this.menuSelectNone.Text = "Select None";
            this.menuSelectNone.Click += new System.EventHandler(this.menuSelectNone_Click);
            // 
            // menuCancel
            // 
            this.menuCancel.Text = "Cancel";
            this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
            // 
            // FeedList
            // 
            this.FeedList.CheckBoxes = true;
            this.FeedList.Columns.Add(this.columnName);
            this.FeedList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FeedList.FullRowSelect = true;
            this.FeedList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.FeedList.Location = new System.Drawing.Point(0, 0);
            this.FeedList.Name = "FeedList";
            this.FeedList.Size = new System.Drawing.Size(240, 268);
            this.FeedList.TabIndex = 0;
            this.FeedList.View = System.Windows.Forms.View.Details;
            // 
            // columnName
            // 
            this.columnName.Text = "Feed";
            this.columnName.Width = 236;
            // 
            // Opml
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.FeedList);
            this.Menu = this.OpmlMenu;
            this.Name = "Opml";
            this.Text = "Import Feeds";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
        }
        #endregion

        public Opml()
        {
            InitializeComponent();
        }

        public Feed OpmlFeed
        {
            get { return m_OpmlFeed; }
            set { m_OpmlFeed = value; }
        }

        /// <summary>
        /// The downloaded document of the OPML feed: the feed cache keeps it beside the temp file
        /// its update downloads to.
        /// </summary>
        private string OpmlFilePath
        {
            get
            {
                if (m_OpmlFeed == null || m_OpmlFeed.FeedUri == null)
                    return null;
                // Passing null to ChangeExtension drops the extension, so a temp path
                // "cache\x.tmp" becomes "cache\x".
                return Path.ChangeExtension(RssFeedCache.GetFeedTempPath(m_OpmlFeed.FeedUri), null);
            }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            if (m_OpmlFeed != null)
                Text = m_OpmlFeed.Name;
            Feed opml;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // A null path leaves opml null, so the list stays empty and the empty-feed message
                // below closes the form instead.
                opml = OpmlFilePath == null ? null : OpmlManager.LoadOpml(OpmlFilePath);
            }
            catch (Exception ex)
            {
                // The cursor is reset before the message box so the dialog does not appear under
                // the wait cursor.
                Cursor.Current = Cursors.Default;
                MessageBoxEx.Show(ex.Message, Resources.GenericExceptionTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                Close();
                return;
            }
            if (opml != null)
                AddFeeds(opml, null);
            Cursor.Current = Cursors.Default;

            if (FeedList.Items.Count == 0)
            {
                MessageBoxEx.Show(Resources.OpmlFeedIsEmpty, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                Close();
                return;
            }
            // Selecting and focusing the first row lets the keypad move through the list right
            // away.
            FeedList.Items[0].Selected = true;
            FeedList.Focus();
        }

        /// <summary>
        /// Lists the feeds with an url under an outline, the outline's name before theirs; the ones
        /// already in the repository start unchecked.
        /// </summary>
        private void AddFeeds(Feed outline, string group)
        {
            foreach (Feed feed in outline.Feeds)
            {
                if (feed.HasUrl)
                {
                    ListViewItem item = new ListViewItem(group == null ? feed.Name : group + ": " + feed.Name);
                    item.Tag = feed;
                    // Rows start checked only for URLs the repository does not know yet, so Select
                    // All can still tick feeds that are already there.
                    item.Checked = FeedRepository.GetFeedByUrl(feed.FeedUrl) == null;
                    FeedList.Items.Add(item);
                }
                // Feeds with a URL pass the current group down, while outlines without a URL
                // become the group of their children and replace the outer name. An outline "News"
                // holding an outline "Tech" that holds feed "X" lists "Tech: X".
                AddFeeds(feed, feed.HasUrl ? group : feed.Name);
            }
        }

        private void menuImport_Click(object sender, EventArgs e)
        {
            int imported = 0;
            foreach (ListViewItem item in FeedList.Items)
            {
                Feed source = (Feed)item.Tag;
                // The repository is checked again here, so a row the user ticked for a feed that
                // already exists is skipped rather than added twice.
                if (!item.Checked || FeedRepository.GetFeedByUrl(source.FeedUrl) != null)
                    continue;
                Feed f = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
                f.Name = source.Name;
                f.FeedUrl = source.FeedUrl;
                // The outline it stands under names its category, as the export writes them.
                FeedCategory category = CategoryManager.GetCategoryByValue(source.ParentFeed.Name);
                if (category != CategoryManager.CategoryNull)
                    f.Categories.Primary = category;
                FeedRepository.RootFeed.Feeds.Add(f);
                imported++;
            }
            // The repository is refreshed and saved only when at least one feed was added.
            if (imported > 0)
            {
                FeedRepository.Refresh();
                FeedRepository.AutoSaveRepository();
            }
            // OK is returned even when nothing was imported, for example when every row was
            // unchecked.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void menuSelectAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in FeedList.Items)
                item.Checked = true;
        }

        private void menuSelectNone_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in FeedList.Items)
                item.Checked = false;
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
