namespace symenia.Mobile.EvviDor
{
    partial class Welcome
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.Done = new System.Windows.Forms.MenuItem();
            this.BrowserCtrl = new System.Windows.Forms.WebBrowser();
            this.RootFolderPnl = new System.Windows.Forms.Panel();
            this.StorageData = new System.Windows.Forms.Label();
            this.PodcastDownloadPath = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.ChangeLocation = new System.Windows.Forms.MenuItem();
            this.RootFolderPnl.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.Done);
            // 
            // Done
            // 
            this.Done.Text = "Continue";
            this.Done.Click += new System.EventHandler(this.Done_Click);
            // 
            // BrowserCtrl
            // 
            this.BrowserCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BrowserCtrl.Location = new System.Drawing.Point(0, 0);
            this.BrowserCtrl.Name = "BrowserCtrl";
            this.BrowserCtrl.Size = new System.Drawing.Size(176, 180);
            // 
            // RootFolderPnl
            // 
            this.RootFolderPnl.BackColor = System.Drawing.Color.AliceBlue;
            this.RootFolderPnl.Controls.Add(this.StorageData);
            this.RootFolderPnl.Controls.Add(this.PodcastDownloadPath);
            this.RootFolderPnl.Controls.Add(this.label1);
            this.RootFolderPnl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RootFolderPnl.Location = new System.Drawing.Point(0, 0);
            this.RootFolderPnl.Name = "RootFolderPnl";
            this.RootFolderPnl.Size = new System.Drawing.Size(176, 180);
            // 
            // StorageData
            // 
            this.StorageData.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.StorageData.Font = new System.Drawing.Font("Segoe Condensed", 9F, System.Drawing.FontStyle.Italic);
            this.StorageData.Location = new System.Drawing.Point(3, 80);
            this.StorageData.Name = "StorageData";
            this.StorageData.Size = new System.Drawing.Size(170, 58);
            this.StorageData.Text = "Available free storage:\r\n    Main memory: 333 Mb free\r\n    Storage card: 444 MB free\r\n    Storege card 2: 999 MB free";
            // 
            // PodcastDownloadPath
            // 
            this.PodcastDownloadPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.PodcastDownloadPath.Location = new System.Drawing.Point(17, 49);
            this.PodcastDownloadPath.Name = "PodcastDownloadPath";
            this.PodcastDownloadPath.Size = new System.Drawing.Size(156, 36);
            this.PodcastDownloadPath.Text = "\\Program Files\\BeyondPod\\Download";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(170, 44);
            this.label1.Text = "Please select a location where you would like to download your podcasts ";
            // 
            // ChangeLocation
            // 
            this.ChangeLocation.Text = "Change";
            this.ChangeLocation.Click += new System.EventHandler(this.OnChangeClick);
            // 
            // Welcome
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.RootFolderPnl);
            this.Controls.Add(this.BrowserCtrl);
            this.Menu = this.mainMenu1;
            this.Name = "Welcome";
            this.Text = "Welcome";
            this.Load += new System.EventHandler(this.OnLoad);
            this.RootFolderPnl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem Done;
        private System.Windows.Forms.WebBrowser BrowserCtrl;
        private System.Windows.Forms.Panel RootFolderPnl;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label PodcastDownloadPath;
        private System.Windows.Forms.MenuItem ChangeLocation;
        private System.Windows.Forms.Label StorageData;
    }
}
