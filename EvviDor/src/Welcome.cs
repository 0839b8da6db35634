/*
 * Welcome screen for first run. On load it shows a welcome page in the browser and fills the
 * hidden folder panel with the current download path and free space per storage location. The
 * Continue item does two jobs: the first press swaps the browser for the folder panel, and the
 * second press checks the chosen path, saves it to the configuration and closes the form.
 */
using System;
using System.Windows.Forms;
using System.IO;
using OpenNETCF.Windows.Forms;
using symenia.Mobile.EvviDor.UiCore;
using symenia.Mobile.EvviDor.Properties;

namespace symenia.Mobile.EvviDor
{
    public partial class Welcome : Form
    {
        public Welcome()
        {
            InitializeComponent();
        }

        private void Done_Click(object sender, EventArgs e)
        {
            // The browser's visibility tells which step is current. ChangeLocation is added only
            // here, so it appears just once.
            if( BrowserCtrl.Visible)
            {
                BrowserCtrl.Visible = false;
                RootFolderPnl.Visible = true;
                mainMenu1.MenuItems.Add( ChangeLocation );
            }
            else
            {
                string downloadPath = PodcastDownloadPath.Text.Trim();
                // An empty path skips the existence check and is saved as is.
                if (!String.IsNullOrEmpty(downloadPath) && !Directory.Exists(downloadPath))
                {
                    if (MessageBoxEx.Show(Resources.InvalidFeedsFolderMsg,
                                          Resources.InvalidFeedsFolderTitle, MessageBoxButtons.YesNo,
                                          MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) !=
                        DialogResult.Yes)
                    {
                        // Any answer but Yes (No is the default button) keeps the form open so
                        // another folder can be chosen.
                        return;
                    }
                }
                FeedCore.Configuration.EnclosureDownloadPath = downloadPath;
                Close();
            }
                
        }

        private void OnLoad(object sender, EventArgs e)
        {
            try
            {
                BrowserCtrl.Url = FeedCore.Configuration.WelcomeFilePath;
            }
            catch { }
            BrowserCtrl.Visible = true;
            RootFolderPnl.Visible = false;
            PodcastDownloadPath.Text = FeedCore.Configuration.EnclosureDownloadPath;
            // Replaces the designer's sample text with one line per available location.
            StorageData.Text = "Available Locations:\n";
            foreach (FeedCore.Helpers.FlashStorageLocation location in FeedCore.Helpers.FlashStorageLocation.GetAvailableStorageLocations())
            {
                StorageData.Text += String.Format("    {0}: {1} free\n", location.FriendlyLocationName, location.AvailableSpaceAsString);
            }
        }

        private void OnChangeClick(object sender, EventArgs e)
        {
            OpenNETCF.Windows.Forms.FolderBrowserDialog fld = new OpenNETCF.Windows.Forms.FolderBrowserDialog();
            fld.ShowNewFolderButton = true;

            if (fld.ShowDialog() == DialogResult.OK)
            {
                PodcastDownloadPath.Text = fld.SelectedPath;
            }
            fld.Dispose();
            
        }
 

   }
}
