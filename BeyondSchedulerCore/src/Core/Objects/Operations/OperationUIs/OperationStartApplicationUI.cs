/*
 * Dialog that edits the program and the arguments of a start-application operation. The caller
 * fills and reads the two text boxes; Done closes with OK, Cancel with Cancel.
 */
using System;
using System.Windows.Forms;

namespace symenia.Mobile.BeyondScheduler.Core.Objects.Operations.OperationUIs
{
    public class OperationStartApplicationUI : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuDone;
        private System.Windows.Forms.MenuItem menuCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        public System.Windows.Forms.TextBox Application;
        public System.Windows.Forms.TextBox Arguments;

        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the menu, two labels and two text boxes. The boxes are anchored left and right,
        /// so they widen with the form, and Application's tab index of 0 puts it first in tab
        /// order.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuDone = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.Application = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.Arguments = new System.Windows.Forms.TextBox();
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
            this.label1.Text = "Application";
            // 
            // Application
            // 
            this.Application.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.Application.Location = new System.Drawing.Point(15, 26);
            this.Application.Name = "Application";
            this.Application.Size = new System.Drawing.Size(146, 22);
            this.Application.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(3, 53);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(163, 20);
            this.label2.Text = "Arguments";
            // 
            // Arguments
            // 
            this.Arguments.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.Arguments.Location = new System.Drawing.Point(15, 76);
            this.Arguments.Name = "Arguments";
            this.Arguments.Size = new System.Drawing.Size(146, 22);
            this.Arguments.TabIndex = 1;
            // 
            // OperationStartApplicationUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.Arguments);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.Application);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu;
            this.Name = "OperationStartApplicationUI";
            this.Text = "Start Application";
            this.ResumeLayout(false);
        }
        #endregion

        public OperationStartApplicationUI()
        {
            InitializeComponent();
        }

        private void menuDone_Click(object sender, EventArgs e)
        {
            // DialogResult is set before Close so that ShowDialog hands OK back to the caller.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void menuCancel_Click(object sender, EventArgs e)
        {
            // Cancel is returned the same way, so the caller can tell a dismissed dialog from a
            // confirmed one.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Disposes the designer container when one exists, then lets the base form release itself
        /// and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
