/*
 * Dialog that edits the first scheduled feed-update task held by the task repository. OnLoad binds
 * the recurrence and battery-level lists to fixed key/value arrays and fills the category list. It
 * then copies the start time, interval, period, battery level and category from
 * Helpers.FirstScheduledUpdateTask into the controls. Done sets DialogResult to OK and closes.
 * OnClosing then runs CheckAndSaveSettings, which parses the interval and writes the control
 * values back into that shared task, and cancels the close if parsing fails. Cancel closes without
 * touching the task, so callers read DialogResult to know whether the task changed.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Status;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;
using symenia.Mobile.EvviDor.Objects;
using EventArgs=System.EventArgs;

namespace symenia.Mobile.EvviDor
{
    /// <summary>
    /// Holds no task reference of its own; every read and write goes through
    /// Helpers.FirstScheduledUpdateTask.
    /// </summary>
    public class AutoUpdateSettings : Form
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu TaskPropertiesMenu;
        private System.Windows.Forms.DateTimePicker ctrlStartTime;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox CategoryToUpdate;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.MenuItem menuDone;
        private System.Windows.Forms.MenuItem menuCancel;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cmbRecurrence;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbBatteryLevel;
        /// <summary>
        /// The designer sets MaxLength to 2, so at most two characters reach the parse in
        /// CheckAndSaveSettings.
        /// </summary>
        private System.Windows.Forms.TextBox txtInterval;
        private System.Windows.Forms.LinkLabel TOPMark;

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TaskPropertiesMenu = new System.Windows.Forms.MainMenu();
            this.menuDone = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.ctrlStartTime = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.CategoryToUpdate = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.cmbRecurrence = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbBatteryLevel = new System.Windows.Forms.ComboBox();
            this.txtInterval = new System.Windows.Forms.TextBox();
            this.TOPMark = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // TaskPropertiesMenu
            // 
            this.TaskPropertiesMenu.MenuItems.Add(this.menuDone);
            this.TaskPropertiesMenu.MenuItems.Add(this.menuCancel);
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
            // ctrlStartTime
            // 
            this.ctrlStartTime.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.ctrlStartTime.CustomFormat = "h:mm tt on MMM dd, yy";
            this.ctrlStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ctrlStartTime.Location = new System.Drawing.Point(15, 25);
            this.ctrlStartTime.Name = "ctrlStartTime";
            this.ctrlStartTime.Size = new System.Drawing.Size(146, 23);
            this.ctrlStartTime.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.label1.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(163, 22);
            this.label1.Text = "Start At";
            // 
            // CategoryToUpdate
            // 
            this.CategoryToUpdate.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.CategoryToUpdate.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.CategoryToUpdate.Location = new System.Drawing.Point(15, 124);
            this.CategoryToUpdate.Name = "CategoryToUpdate";
            this.CategoryToUpdate.Size = new System.Drawing.Size(146, 23);
            this.CategoryToUpdate.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.label2.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label2.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label2.Location = new System.Drawing.Point(3, 101);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(163, 20);
            this.label2.Text = "Category to Update";
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.label4.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label4.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label4.Location = new System.Drawing.Point(3, 53);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(163, 20);
            this.label4.Text = "Repeat every";
            // 
            // cmbRecurrence
            // 
            this.cmbRecurrence.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.cmbRecurrence.Location = new System.Drawing.Point(54, 76);
            this.cmbRecurrence.Name = "cmbRecurrence";
            this.cmbRecurrence.Size = new System.Drawing.Size(77, 22);
            this.cmbRecurrence.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.label3.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label3.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label3.Location = new System.Drawing.Point(3, 152);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(163, 20);
            this.label3.Text = "Run if battery level is";
            // 
            // cmbBatteryLevel
            // 
            this.cmbBatteryLevel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.cmbBatteryLevel.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.cmbBatteryLevel.Location = new System.Drawing.Point(15, 175);
            this.cmbBatteryLevel.Name = "cmbBatteryLevel";
            this.cmbBatteryLevel.Size = new System.Drawing.Size(146, 23);
            this.cmbBatteryLevel.TabIndex = 6;
            // 
            // txtInterval
            // 
            this.txtInterval.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.txtInterval.Location = new System.Drawing.Point(15, 76);
            this.txtInterval.MaxLength = 2;
            this.txtInterval.Name = "txtInterval";
            this.txtInterval.Size = new System.Drawing.Size(31, 22);
            this.txtInterval.TabIndex = 2;
            this.txtInterval.Text = "textBox1";
            // 
            // TOPMark
            // 
            this.TOPMark.Location = new System.Drawing.Point(153, 1);
            this.TOPMark.Name = "TOPMark";
            this.TOPMark.Size = new System.Drawing.Size(1, 1);
            this.TOPMark.TabIndex = 0;
            this.TOPMark.Text = "TOPMark";
            // 
            // AutoUpdateSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(169, 180);
            this.Controls.Add(this.TOPMark);
            this.Controls.Add(this.txtInterval);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbBatteryLevel);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cmbRecurrence);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.CategoryToUpdate);
            this.Controls.Add(this.ctrlStartTime);
            this.Controls.Add(this.label1);
            this.Menu = this.TaskPropertiesMenu;
            this.Name = "AutoUpdateSettings";
            this.Text = "Update Schedule";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);

        }
        #endregion

        private void OnLoad(object sender, EventArgs e)
        {

            // Each entry pairs display text with the TimeSpan unit stored as RecurrencePeriod. The
            // count typed in txtInterval is stored separately as RecurrenceInterval.
            var recurrences = new[]
                                  {
                                      new System.Collections.Generic.KeyValuePair<string, TimeSpan>("Hours", new TimeSpan(1,0,0)),
                                      new System.Collections.Generic.KeyValuePair<string, TimeSpan>("Days", new TimeSpan(1,0,0,0)),
                                      new System.Collections.Generic.KeyValuePair<string, TimeSpan>("Weeks", new TimeSpan(7,0,0,0)),
                                  };

            // The first entry, the lowest level (0), is the "Any Level" choice. The task's
            // stored level must match one of these Value members for the list to show it as
            // selected.
            var batterylevels = new[]
                                    {
                                        new System.Collections.Generic.KeyValuePair<string, BatteryLevel>("Any Level",BatteryLevel.VeryLow),
                                        new System.Collections.Generic.KeyValuePair<string, BatteryLevel>("At Least 80%",BatteryLevel.VeryHigh),
                                        new System.Collections.Generic.KeyValuePair<string, BatteryLevel>("At Least 60%",BatteryLevel.High),
                                        new System.Collections.Generic.KeyValuePair<string, BatteryLevel>("At Least 40%",BatteryLevel.Medium),
                                        new System.Collections.Generic.KeyValuePair<string, BatteryLevel>("At Least 20%",BatteryLevel.Low),
                                    };

            // DisplayMember and ValueMember are set before DataSource, so the list shows the Key
            // text and SelectedValue yields the Value as soon as the array is attached.
            cmbBatteryLevel.DisplayMember = "Key";
            cmbBatteryLevel.ValueMember = "Value";
            cmbBatteryLevel.DataSource = batterylevels;

            cmbRecurrence.DisplayMember = "Key";
            cmbRecurrence.ValueMember = "Value";
            cmbRecurrence.DataSource = recurrences;

            // Selection here is by item, not by value, so the category looked up from the task's
            // stored value must match an item of this list to appear selected.
            CategoryToUpdate.DataSource = FeedCore.CategoryManager.GetCategoriesForAutoUpdate() ;
            CategoryToUpdate.DisplayMember = "Name";
            // The cast holds because ScheduledUpdateTasks filters by the
            // OperationStartBeyondPodUpdate type and creates its default task with that operation.
            // An empty stored category is all feeds, which GetCategoryByValue does not look up.
            string category = ((OperationStartBeyondPodUpdate) Helpers.FirstScheduledUpdateTask.Operation).CategoryToUpdate;
            CategoryToUpdate.SelectedItem = category == string.Empty ? FeedCore.CategoryManager.AllFeeds : FeedCore.CategoryManager.GetCategoryByValue(category);

            // A task with no start time shows the current time instead.
            ctrlStartTime.Value = Helpers.FirstScheduledUpdateTask.Event.StartTime ?? DateTime.Now;
            ctrlStartTime.Value = ctrlStartTime.Value.AddSeconds(ctrlStartTime.Value.Second * -1);

            // Set only after the data sources are bound, because SelectedValue needs the bound
            // list to find the matching entry.
            cmbRecurrence.SelectedValue = Helpers.FirstScheduledUpdateTask.Event.RecurrencePeriod;
            txtInterval.Text = Helpers.FirstScheduledUpdateTask.Event.RecurrenceInterval.ToString();
            cmbBatteryLevel.SelectedValue = Helpers.FirstScheduledUpdateTask.MinBatteryLevelRequired;

            ctrlStartTime.Focus();

            // Switches the interval box to numeric input. The parse in CheckAndSaveSettings still
            // handles text that is not a number.
            Microsoft.WindowsCE.Forms.InputModeEditor.SetInputMode(txtInterval,Microsoft.WindowsCE.Forms.InputMode.Numeric);

        }
        
      



        /// <summary>
        /// Constructor
        /// </summary>
        public AutoUpdateSettings()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        }

        private void menuCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }


        /// <summary>
        /// Only sets OK and closes. Validation and saving happen in OnClosing, which may cancel
        /// this close.
        /// </summary>
        private void menuDone_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Returns false and leaves the task unchanged when the trimmed interval text is not an
        /// integer, for example empty or "ab". Otherwise it writes all five values and returns
        /// true. Any value int.Parse accepts is stored as is, including 0.
        /// </summary>
        private bool CheckAndSaveSettings()
        {
            int interval;
            try
            {
                interval = int.Parse(txtInterval.Text.Trim());
            } catch
            {
                UiCore.MessageBoxEx.Show("Please select a valid recurrence interval!", "Invalid Interval", MessageBoxButtons.OK, MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
                txtInterval.Focus();

                return false;
            }
            
            // These writes run only after the parse has succeeded, so a failed parse never leaves
            // the task half updated.
            Helpers.FirstScheduledUpdateTask.Event.RecurrencePeriod = (TimeSpan)cmbRecurrence.SelectedValue;
            Helpers.FirstScheduledUpdateTask.Event.RecurrenceInterval = interval;
            // The chosen time is stored in UnadjustedStartTime, while OnLoad reads
            // Event.StartTime.
            Helpers.FirstScheduledUpdateTask.Event.UnadjustedStartTime = ctrlStartTime.Value;
            Helpers.FirstScheduledUpdateTask.MinBatteryLevelRequired = (BatteryLevel)cmbBatteryLevel.SelectedValue;
            ((OperationStartBeyondPodUpdate)Helpers.FirstScheduledUpdateTask.Operation).CategoryToUpdate = ((FeedCore.FeedCategory) CategoryToUpdate.SelectedItem).Value; 
           
            return true;
        }
        

        /// <summary>
        /// Cancel leaves DialogResult set to Cancel, so only the Done path saves. A failed save
        /// keeps the dialog open with focus on the interval box.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                e.Cancel = !CheckAndSaveSettings();
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
                components.Dispose();

            base.Dispose( disposing );
        }

    }
}
