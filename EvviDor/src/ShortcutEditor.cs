/*
 * Keeps a working copy of the shortcut table in the list view. Each row's Tag holds its Commands
 * value, and its second subitem's Tag holds the assigned Keys value, which is set only through
 * SetItemKey. Assigning and clearing change only those rows. ShortcutKeyManager and the settings
 * file are written only when Done is chosen.
 */
using System;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.Objects;

namespace symenia.Mobile.EvviDor
{
    /// <summary>
    /// Lists the commands with their shortcut keys. Assign reads a key in the CaptureKey form (a key
    /// taken by another command moves to this one); Done writes the list to the ShortcutKeyManager
    /// and saves them, Cancel drops the changes.
    /// </summary>
    public class ShortcutEditor : Form
    {
        private System.ComponentModel.IContainer components = null;
        private MainMenu ShortcutMenu;
        private MenuItem menuDone;
        private MenuItem menuMenu;
        private MenuItem menuAssign;
        private MenuItem menuClear;
        private MenuItem menuCancel;
        private ListView CommandList;
        private ColumnHeader columnCommand;
        private ColumnHeader columnKey;

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.ShortcutMenu = new System.Windows.Forms.MainMenu();
            this.menuDone = new System.Windows.Forms.MenuItem();
            this.menuMenu = new System.Windows.Forms.MenuItem();
            this.menuAssign = new System.Windows.Forms.MenuItem();
            this.menuClear = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.CommandList = new System.Windows.Forms.ListView();
            this.columnCommand = new System.Windows.Forms.ColumnHeader();
            this.columnKey = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // ShortcutMenu
            // 
            this.ShortcutMenu.MenuItems.Add(this.menuDone);
            this.ShortcutMenu.MenuItems.Add(this.menuMenu);
            // 
            // menuDone
            // 
            this.menuDone.Text = "Done";
            this.menuDone.Click += new System.EventHandler(this.menuDone_Click);
            // 
            // menuMenu
            // 
            this.menuMenu.MenuItems.Add(this.menuAssign);
            this.menuMenu.MenuItems.Add(this.menuClear);
            this.menuMenu.MenuItems.Add(this.menuCancel);
            this.menuMenu.Text = "Menu";
            // 
            // menuAssign
            // 
            this.menuAssign.Text = "Assign Key...";
            this.menuAssign.Click += new System.EventHandler(this.menuAssign_Click);
            // 
            // menuClear
            // 
            this.menuClear.Text = "Clear Key";
            this.menuClear.Click += new System.EventHandler(this.menuClear_Click);
            // 
            // menuCancel
            // 
            this.menuCancel.Text = "Cancel";
            this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
            // 
            // CommandList
            // 
            this.CommandList.Columns.Add(this.columnCommand);
            this.CommandList.Columns.Add(this.columnKey);
            this.CommandList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CommandList.FullRowSelect = true;
            this.CommandList.Location = new System.Drawing.Point(0, 0);
            this.CommandList.Name = "CommandList";
            this.CommandList.Size = new System.Drawing.Size(240, 268);
            this.CommandList.TabIndex = 0;
            this.CommandList.View = System.Windows.Forms.View.Details;
            this.CommandList.ItemActivate += new System.EventHandler(this.menuAssign_Click);
            // 
            // columnCommand
            // 
            this.columnCommand.Text = "Command";
            this.columnCommand.Width = 140;
            // 
            // columnKey
            // 
            this.columnKey.Text = "Key";
            this.columnKey.Width = 96;
            // 
            // ShortcutEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.CommandList);
            this.Menu = this.ShortcutMenu;
            this.Name = "ShortcutEditor";
            this.Text = "Shortcut Keys";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
        }
        #endregion

        public ShortcutEditor()
        {
            InitializeComponent();
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // Adds one row per Commands value, in enum order; underscores in a name show as
            // spaces, so a value named A_B appears as "A B".
            foreach (Commands command in Enum.GetValues(typeof(Commands)))
            {
                ListViewItem item = new ListViewItem(command.ToString().Replace('_', ' '));
                item.Tag = command;
                // The key subitem must exist before SetItemKey, which writes SubItems[1].
                item.SubItems.Add(string.Empty);
                SetItemKey(item, ShortcutKeyManager.GetKey(command));
                CommandList.Items.Add(item);
            }
            CommandList.Items[0].Selected = true;
            CommandList.Focus();
        }

        private static Keys GetItemKey(ListViewItem item)
        {
            // The cast holds for every row because OnLoad runs SetItemKey on each one.
            return (Keys)item.SubItems[1].Tag;
        }

        private static void SetItemKey(ListViewItem item, Keys key)
        {
            item.SubItems[1].Tag = key;
            item.SubItems[1].Text = key == Keys.None ? string.Empty : key.ToString();
        }

        private ListViewItem SelectedItem
        {
            // Null when no row is selected; with several rows selected, the first selected index
            // is used.
            get { return CommandList.SelectedIndices.Count > 0 ? CommandList.Items[CommandList.SelectedIndices[0]] : null; }
        }

        /// <summary>
        /// Also runs when a row is activated, through the list's ItemActivate event.
        /// </summary>
        private void menuAssign_Click(object sender, EventArgs e)
        {
            ListViewItem item = SelectedItem;
            if (item == null)
            {
                Helpers.Beep();
                return;
            }

            // Escape is the back key everywhere: it cancels the capture.
            Keys captured = Keys.None;
            CaptureKey capture = new CaptureKey();
            Label prompt = new Label();
            prompt.Dock = DockStyle.Fill;
            prompt.Text = "Press the key for '" + item.Text + "'\n\n(Escape cancels)";
            prompt.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            capture.Controls.Add(prompt);
            capture.Text = "Assign Key";
            capture.KeyPreview = true;
            capture.KeyDown += delegate(object s, KeyEventArgs args)
            {
                args.Handled = true;
                captured = args.KeyCode;
                // Setting DialogResult on the modal form closes it, so the first key pressed ends
                // the capture; Escape gives Cancel and leaves the table unchanged.
                capture.DialogResult = captured == Keys.Escape ? DialogResult.Cancel : DialogResult.OK;
            };
            bool ok = capture.ShowDialog() == DialogResult.OK;
            capture.Dispose();
            if (!ok)
                return;

            // Blanks every row already holding the captured key, so a key belongs to at most one
            // command: if A had F2 and F2 is then assigned to B, A ends up with no key.
            foreach (ListViewItem other in CommandList.Items)
                if (GetItemKey(other) == captured)
                    SetItemKey(other, Keys.None);
            SetItemKey(item, captured);
        }

        private void menuClear_Click(object sender, EventArgs e)
        {
            if (SelectedItem != null)
                SetItemKey(SelectedItem, Keys.None);
        }

        private void menuDone_Click(object sender, EventArgs e)
        {
            // Works in two passes: every command is first reset to Keys.None in the manager, then
            // each one gets its row's key, which may itself be None.
            foreach (ListViewItem item in CommandList.Items)
                ShortcutKeyManager.SetKey((Commands)item.Tag, Keys.None);
            foreach (ListViewItem item in CommandList.Items)
                ShortcutKeyManager.SetKey((Commands)item.Tag, GetItemKey(item));
            ShortcutKeyManager.SaveMappings();
            // Settings are written too; SaveSettings writes the file only when some setting has
            // changed.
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
