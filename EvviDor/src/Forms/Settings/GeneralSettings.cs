/*
 * Settings page that copies values from Configuration into its controls in LoadPageSettings and
 * writes them back in CheckAndSaveSettings. Saving also turns every task in
 * Helpers.ScheduledUpdateTasks on or off, both in the task list and on the device, and then saves
 * TaskRepository. The auto-update checkbox is not stored anywhere itself. On load it is rebuilt
 * from the tasks' Active flags.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using symenia.Mobile.EvviDor.UiCore;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.BeyondScheduler.Core.Objects;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.Objects;

namespace symenia.Mobile.EvviDor.Forms.Settings
{
    public class GeneralSettings : UserControl, ISettingsPage
    {
        private IContainer components;
        private LinkLabel UpdateSchedule;
        private CheckBox EnableAutoUpdate;
        private Label label23;
        private Label label17;
        private ComboBox TracksSortOrder;
        private Label label18;
        private Label label15;
        private ComboBox FeedSortOrder;
        private Label label16;
        private Label label8;
        private LinkLabel SetRootFolder;
        private TextBox RootDirectory;
        private Label label1;
        private Label label2;
        private CheckBox EnableUpdateOnFeedOpen;
        private CheckBox EnableUpdateOnStartup;
        private LinkLabel AdvancedScheduling;
        private CheckBox EnableScreenTransitions;
        private Label label3;
        private ComboBox AllowAutoDeletions;
        private Label label4;
        private Label label5;
        private CheckBox AllowCellularConnection;
        private Label label6;
        private Label label7;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls sit at fixed vertical positions on a 150x762 surface. The order of combo items
        /// matters because indexes are cast to and from stored values.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralSettings));
            this.UpdateSchedule = new System.Windows.Forms.LinkLabel();
            this.EnableAutoUpdate = new System.Windows.Forms.CheckBox();
            this.label23 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.TracksSortOrder = new System.Windows.Forms.ComboBox();
            this.label18 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.FeedSortOrder = new System.Windows.Forms.ComboBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.SetRootFolder = new System.Windows.Forms.LinkLabel();
            this.RootDirectory = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.EnableUpdateOnFeedOpen = new System.Windows.Forms.CheckBox();
            this.EnableUpdateOnStartup = new System.Windows.Forms.CheckBox();
            this.AdvancedScheduling = new System.Windows.Forms.LinkLabel();
            this.EnableScreenTransitions = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.AllowAutoDeletions = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.AllowCellularConnection = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // UpdateSchedule
            //
            this.UpdateSchedule.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.UpdateSchedule.Font = new System.Drawing.Font("Segoe Condensed", 9F, System.Drawing.FontStyle.Underline);
            this.UpdateSchedule.Location = new System.Drawing.Point(3, 487);
            this.UpdateSchedule.Name = "UpdateSchedule";
            this.UpdateSchedule.Size = new System.Drawing.Size(144, 22);
            this.UpdateSchedule.TabIndex = 8;
            this.UpdateSchedule.Text = "Set Schedule...";
            this.UpdateSchedule.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.UpdateSchedule.Click += new System.EventHandler(this.OnUpdateScheduleClicked);
            //
            // EnableAutoUpdate
            //
            this.EnableAutoUpdate.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.EnableAutoUpdate.Location = new System.Drawing.Point(10, 465);
            this.EnableAutoUpdate.Name = "EnableAutoUpdate";
            this.EnableAutoUpdate.Size = new System.Drawing.Size(136, 22);
            this.EnableAutoUpdate.TabIndex = 7;
            this.EnableAutoUpdate.Text = "Update on Schedule";
            this.EnableAutoUpdate.CheckStateChanged += new System.EventHandler(this.OnEnableAutoUpdatesChanged);
            //
            // label23
            //
            this.label23.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label23.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label23.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label23.Location = new System.Drawing.Point(3, 404);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(144, 22);
            this.label23.Text = "Automatic Updates";
            //
            // label17
            //
            this.label17.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label17.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Italic);
            this.label17.Location = new System.Drawing.Point(8, 275);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(139, 30);
            this.label17.Text = "Select the desired default sort order for podcasts in all feeds";
            //
            // TracksSortOrder
            //
            this.TracksSortOrder.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.TracksSortOrder.BackColor = System.Drawing.SystemColors.Control;
            this.TracksSortOrder.ForeColor = System.Drawing.SystemColors.ControlText;
            this.TracksSortOrder.Items.Add("Name (A-Z)");
            this.TracksSortOrder.Items.Add("Name (Z-A)");
            this.TracksSortOrder.Items.Add("Date (Oldest on Top)");
            this.TracksSortOrder.Items.Add("Date (Newest on Top)");
            this.TracksSortOrder.Location = new System.Drawing.Point(8, 246);
            this.TracksSortOrder.Name = "TracksSortOrder";
            this.TracksSortOrder.Size = new System.Drawing.Size(139, 22);
            this.TracksSortOrder.TabIndex = 3;
            //
            // label18
            //
            this.label18.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label18.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label18.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label18.Location = new System.Drawing.Point(3, 221);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(144, 22);
            this.label18.Text = "Sort Podcasts By";
            //
            // label15
            //
            this.label15.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label15.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Italic);
            this.label15.Location = new System.Drawing.Point(8, 192);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(139, 27);
            this.label15.Text = "Select the desired sort order for feeds";
            //
            // FeedSortOrder
            //
            this.FeedSortOrder.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.FeedSortOrder.BackColor = System.Drawing.SystemColors.Control;
            this.FeedSortOrder.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FeedSortOrder.Items.Add("Name (A-Z)");
            this.FeedSortOrder.Items.Add("Name (Z-A)");
            this.FeedSortOrder.Items.Add("Date (Oldest on Top)");
            this.FeedSortOrder.Items.Add("Date (Newest on Top)");
            this.FeedSortOrder.Location = new System.Drawing.Point(8, 167);
            this.FeedSortOrder.Name = "FeedSortOrder";
            this.FeedSortOrder.Size = new System.Drawing.Size(139, 22);
            this.FeedSortOrder.TabIndex = 2;
            //
            // label16
            //
            this.label16.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label16.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label16.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label16.Location = new System.Drawing.Point(3, 142);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(144, 22);
            this.label16.Text = "Sort Feeds By";
            //
            // label8
            //
            this.label8.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label8.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Italic);
            this.label8.Location = new System.Drawing.Point(8, 49);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(139, 76);
            this.label8.Text = "Set to a folder that will hold the podcast folders for your feeds. (For each feed" +
                " BeyondPod will automatically create a subfolder to download and store feed\'s po" +
                "dcasts)";
            //
            // SetRootFolder
            //
            this.SetRootFolder.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.SetRootFolder.Font = new System.Drawing.Font("Segoe Condensed", 9F, System.Drawing.FontStyle.Underline);
            this.SetRootFolder.Location = new System.Drawing.Point(8, 122);
            this.SetRootFolder.Name = "SetRootFolder";
            this.SetRootFolder.Size = new System.Drawing.Size(139, 22);
            this.SetRootFolder.TabIndex = 1;
            this.SetRootFolder.Text = "Browse...";
            this.SetRootFolder.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.SetRootFolder.Click += new System.EventHandler(this.SetRootFolder_Click);
            //
            // RootDirectory
            //
            this.RootDirectory.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.RootDirectory.BackColor = System.Drawing.SystemColors.Control;
            this.RootDirectory.ForeColor = System.Drawing.SystemColors.ControlText;
            this.RootDirectory.Location = new System.Drawing.Point(8, 23);
            this.RootDirectory.Multiline = true;
            this.RootDirectory.Name = "RootDirectory";
            this.RootDirectory.ReadOnly = true;
            this.RootDirectory.Size = new System.Drawing.Size(139, 22);
            this.RootDirectory.TabIndex = 0;
            //
            // label1
            //
            this.label1.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label1.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(144, 22);
            this.label1.Text = "Podcast Download Folder";
            //
            // label2
            //
            this.label2.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label2.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Italic);
            this.label2.Location = new System.Drawing.Point(6, 525);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(139, 49);
            this.label2.Text = "BeyondScheduler will let you set more complex schedules such as turning Bluetooth" +
                " or WiFi on/off on update etc.";
            //
            // EnableUpdateOnFeedOpen
            //
            this.EnableUpdateOnFeedOpen.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.EnableUpdateOnFeedOpen.Location = new System.Drawing.Point(10, 445);
            this.EnableUpdateOnFeedOpen.Name = "EnableUpdateOnFeedOpen";
            this.EnableUpdateOnFeedOpen.Size = new System.Drawing.Size(136, 22);
            this.EnableUpdateOnFeedOpen.TabIndex = 6;
            this.EnableUpdateOnFeedOpen.Text = "Update on Open Feed";
            //
            // EnableUpdateOnStartup
            //
            this.EnableUpdateOnStartup.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.EnableUpdateOnStartup.Location = new System.Drawing.Point(10, 425);
            this.EnableUpdateOnStartup.Name = "EnableUpdateOnStartup";
            this.EnableUpdateOnStartup.Size = new System.Drawing.Size(136, 22);
            this.EnableUpdateOnStartup.TabIndex = 5;
            this.EnableUpdateOnStartup.Text = "Update All Feeds on Startup";
            //
            // AdvancedScheduling
            //
            this.AdvancedScheduling.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.AdvancedScheduling.Font = new System.Drawing.Font("Segoe Condensed", 9F, System.Drawing.FontStyle.Underline);
            this.AdvancedScheduling.Location = new System.Drawing.Point(3, 506);
            this.AdvancedScheduling.Name = "AdvancedScheduling";
            this.AdvancedScheduling.Size = new System.Drawing.Size(144, 22);
            this.AdvancedScheduling.TabIndex = 9;
            this.AdvancedScheduling.Text = "Launch BeyondScheduler...";
            this.AdvancedScheduling.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.AdvancedScheduling.Click += new System.EventHandler(this.AdvancedScheduling_Click);
            //
            // EnableScreenTransitions
            //
            this.EnableScreenTransitions.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.EnableScreenTransitions.Location = new System.Drawing.Point(10, 601);
            this.EnableScreenTransitions.Name = "EnableScreenTransitions";
            this.EnableScreenTransitions.Size = new System.Drawing.Size(136, 22);
            this.EnableScreenTransitions.TabIndex = 10;
            this.EnableScreenTransitions.Text = "Enable Screen Transitions";
            //
            // label3
            //
            this.label3.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label3.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label3.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label3.Location = new System.Drawing.Point(3, 580);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(144, 22);
            this.label3.Text = "View Settings";
            //
            // AllowAutoDeletions
            //
            this.AllowAutoDeletions.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.AllowAutoDeletions.BackColor = System.Drawing.SystemColors.Control;
            this.AllowAutoDeletions.ForeColor = System.Drawing.SystemColors.ControlText;
            this.AllowAutoDeletions.Items.Add("Yes");
            this.AllowAutoDeletions.Items.Add("No");
            this.AllowAutoDeletions.Location = new System.Drawing.Point(12, 649);
            this.AllowAutoDeletions.Name = "AllowAutoDeletions";
            this.AllowAutoDeletions.Size = new System.Drawing.Size(136, 20);
            this.AllowAutoDeletions.TabIndex = 11;
            //
            // label4
            //
            this.label4.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label4.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label4.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label4.Location = new System.Drawing.Point(3, 627);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(144, 22);
            this.label4.Text = "Allow Podcast Deletions";
            //
            // label5
            //
            this.label5.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label5.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Italic);
            this.label5.Location = new System.Drawing.Point(1, 678);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(144, 79);
            this.label5.Text = @"When this feature is turned on, BeyondPod will automatically delete podcasts when space on the device becomes limited. Order of podcast deletions depends primarily on your tracks sort settings. BeyondPod will try to be smart and will first delete podcasts that have been listened to (and are marked as read).";
            //
            // AllowCellularConnection
            //
            this.AllowCellularConnection.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.AllowCellularConnection.Location = new System.Drawing.Point(10, 325);
            this.AllowCellularConnection.Name = "AllowCellularConnection";
            this.AllowCellularConnection.Size = new System.Drawing.Size(136, 22);
            this.AllowCellularConnection.TabIndex = 4;
            this.AllowCellularConnection.Text = "Allow use of GPRS/EDGE/3G";
            //
            // label6
            //
            this.label6.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label6.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label6.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label6.Location = new System.Drawing.Point(3, 304);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(144, 22);
            this.label6.Text = "Internet Connection";
            //
            // label7
            //
            this.label7.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right);
            this.label7.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Italic);
            this.label7.Location = new System.Drawing.Point(6, 347);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(139, 53);
            this.label7.Text = "Check if you allow BeyondPod to use your cellular GPRS/EDGE/3G connection for fee" +
                "d updates and podcast downloads.";
            //
            // GeneralSettings
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.label7);
            this.Controls.Add(this.AllowCellularConnection);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.AllowAutoDeletions);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.EnableScreenTransitions);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.AdvancedScheduling);
            this.Controls.Add(this.EnableUpdateOnStartup);
            this.Controls.Add(this.EnableUpdateOnFeedOpen);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.SetRootFolder);
            this.Controls.Add(this.UpdateSchedule);
            this.Controls.Add(this.EnableAutoUpdate);
            this.Controls.Add(this.label23);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.TracksSortOrder);
            this.Controls.Add(this.label18);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.FeedSortOrder);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.RootDirectory);
            this.Controls.Add(this.label1);
            this.Name = "GeneralSettings";
            this.Size = new System.Drawing.Size(150, 762);
            this.ResumeLayout(false);
        }

        public GeneralSettings()
        {
            InitializeComponent();
        }

        public static string PageName
        {
            get { return "General Settings"; }
        }

        public static string PageDescription
        {
            get { return "Set Download Folder, Sort, Auto Update... "; }
        }

        public static SettingsPageHolderForm.SettingsPages PageID
        {
            get { return SettingsPageHolderForm.SettingsPages.General; }
        }

        public bool CheckAndSaveSettings()
        {
            // SelectedIndex is cast straight to SortOrder, so the combo items must stay in the
            // same order as the enum values. LoadPageSettings does the reverse cast.
            Configuration.FeedsSortOrder = (CoreHelper.SortOrder)FeedSortOrder.SelectedIndex;            
            Configuration.TracksSortOrder = (CoreHelper.SortOrder)TracksSortOrder.SelectedIndex;
            Configuration.UpdateOnStartup = EnableUpdateOnStartup.Checked;
            Configuration.UpdateOnFeedOpen = EnableUpdateOnFeedOpen.Checked;
            Configuration.EnableScreenTransitions = EnableScreenTransitions.Checked;

            //Validate Directory exists
            String path = RootDirectory.Text.Trim();
            // An empty path skips the check and is saved as it is. A missing folder asks the user,
            // with No as the default. If the user declines, the method returns false and nothing
            // below is applied, but the values above are already written to Configuration.
            if (!String.IsNullOrEmpty(path) && !System.IO.Directory.Exists(path))
            {
                if (MessageBoxEx.Show(Properties.Resources.InvalidFeedsFolderMsg,
                    Properties.Resources.InvalidFeedsFolderTitle,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return false;
                }
            }

            Configuration.EnclosureDownloadPath = path;
            // Points the feed repository at the folder that was just saved.
            FeedRepository.RootPath = Configuration.EnclosureDownloadPath;

            //Set scheduled tasks
            foreach (ScheduledTask task in Helpers.ScheduledUpdateTasks)
            {
                // When enabled, a task already on the device is removed first and then registered
                // again, so the device ends up with one current copy. When disabled, the task is
                // deactivated and removed from the device.
                if (EnableAutoUpdate.Checked)
                {
                    task.Active = true;
                    if (task.Event.ExistOnDevice) TaskRepository.DeleteScheduledTaskFromDevice(task);
                    TaskRepository.SetScheduledTaskToDevice(task);
                }
                else
                {
                    task.Active = false;
                    TaskRepository.DeleteScheduledTaskFromDevice(task);
                }
            }
            // The repository is only saved when nothing else has changed it; otherwise the only
            // feedback is a beep.
            if (!TaskRepository.WasRepositoryModifiedExternally())
            {
                TaskRepository.SaveRepository();
            }
            else
                Helpers.Beep();

            // Index 0 is "Yes", so Yes maps to true. LoadPageSettings maps true back to 0.
            Configuration.AllowAutoTrackDeletions = (AllowAutoDeletions.SelectedIndex == 0);
            Configuration.AllowCellularConnections = AllowCellularConnection.Checked;

            return true;
        }

        public void LoadPageSettings()
        {
            RootDirectory.Text = Configuration.EnclosureDownloadPath;
            FeedSortOrder.SelectedIndex = (int)Configuration.FeedsSortOrder;
            TracksSortOrder.SelectedIndex = (int)Configuration.TracksSortOrder;
            EnableUpdateOnStartup.Checked = Configuration.UpdateOnStartup;
            EnableUpdateOnFeedOpen.Checked = Configuration.UpdateOnFeedOpen;
            EnableScreenTransitions.Checked = Configuration.EnableScreenTransitions;

            //Check if settings exist
            EnableAutoUpdate.Checked = false;
            foreach (ScheduledTask task in Helpers.ScheduledUpdateTasks)
                if (task.Active)
                {
                    EnableAutoUpdate.Checked = true;
                    break;
                }
            // The schedule link works only when auto update is on and exactly one task exists;
            // OnEnableAutoUpdatesChanged applies the same rule.
            UpdateSchedule.Enabled = EnableAutoUpdate.Checked && (Helpers.ScheduledUpdateTasks.Count == 1);

            AllowAutoDeletions.SelectedIndex = Configuration.AllowAutoTrackDeletions ? 0 : 1;
            AllowCellularConnection.Checked = Configuration.AllowCellularConnections;
        }

        public bool ShouldReloadRepositoryOnDone
        {
            get
            {
                // Always true, whatever was changed on this page.
                return true;
            }
        }

        /// <summary>
        /// RootDirectory is read-only, so this dialog and LoadPageSettings are the only ways its
        /// text changes. Cancelling keeps the current text.
        /// </summary>
        private void SetRootFolder_Click(object sender, EventArgs e)
        {
            OpenNETCF.Windows.Forms.FolderBrowserDialog dlg = new OpenNETCF.Windows.Forms.FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            if (dlg.ShowDialog() == DialogResult.OK)	
            {
                RootDirectory.Text = dlg.SelectedPath;
            }
        }

        private void OnEnableAutoUpdatesChanged(object sender, EventArgs e)
        {
            UpdateSchedule.Enabled = EnableAutoUpdate.Checked && (Helpers.ScheduledUpdateTasks.Count == 1);

        }

        private void OnUpdateScheduleClicked(object sender, EventArgs e)
        {
            // The dialog is modal and is disposed once it closes.
            AutoUpdateSettings form = new AutoUpdateSettings();
            form.ShowDialog();
            form.Dispose();
        }

        private void AdvancedScheduling_Click(object sender, EventArgs e)
        {
            // Runs the executable found in the application install folder.
            CommandManager.CmdExecuteCommandLine(System.IO.Path.Combine(Configuration.ApplicationInstallPath, "BeyondScheduler.exe"));
        }
    }
}
