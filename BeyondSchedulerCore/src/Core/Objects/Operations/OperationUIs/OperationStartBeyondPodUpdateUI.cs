/*
 * Dialog that picks the feed category a podcast-update operation updates. The list comes from
 * CategoryManagerLite.Load(); its first entry, "All feeds", stands for every feed and is kept as
 * an empty category.
 */
using System;
using System.Windows.Forms;

namespace symenia.Mobile.BeyondScheduler.Core.Objects.Operations.OperationUIs
{
    public class OperationStartBeyondPodUpdateUI : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuDone;
        private System.Windows.Forms.MenuItem menuCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox lstCategories;

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuDone = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.lstCategories = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuDone);
            this.mainMenu.MenuItems.Add(this.menuCancel);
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
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(163, 20);
            this.label1.Text = "Category to Update";
            // 
            // lstCategories
            // 
            this.lstCategories.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lstCategories.Location = new System.Drawing.Point(15, 26);
            this.lstCategories.Name = "lstCategories";
            this.lstCategories.Size = new System.Drawing.Size(146, 146);
            this.lstCategories.TabIndex = 0;
            // 
            // OperationStartBeyondPodUpdateUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.lstCategories);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu;
            this.Name = "OperationStartBeyondPodUpdateUI";
            this.Text = "Update Feeds";
            this.ResumeLayout(false);
        }
        #endregion

        public OperationStartBeyondPodUpdateUI()
        {
            InitializeComponent();
            // Binding comes after InitializeComponent, once lstCategories exists. The order
            // returned by Load fixes the indexes that SelectedCategory depends on, with index 0 as
            // the all-feeds entry.
            lstCategories.DataSource = CategoryManagerLite.Load();
        }

        /// <summary>
        /// The chosen category; "" for all feeds. A category not in the list selects "All feeds".
        /// </summary>
        public string SelectedCategory
        {
            // Index 0 (all feeds) and -1 (nothing selected) both give the empty string. A higher
            // index returns that entry, and the cast assumes Load supplies strings.
            get { return lstCategories.SelectedIndex > 0 ? (string)lstCategories.SelectedItem : string.Empty; }
            // Null is looked up as the empty string. Any value IndexOf cannot find gives -1, which
            // Math.Max raises to 0, so an unknown category selects the all-feeds entry.
            set { lstCategories.SelectedIndex = Math.Max(0, lstCategories.Items.IndexOf(value ?? string.Empty)); }
        }

        private void menuDone_Click(object sender, EventArgs e)
        {
            // OK is the value ShowDialog returns, which tells the caller that SelectedCategory
            // holds a confirmed choice.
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
