/*
 * Dialog that edits one scheduled task in place: which operation it runs (one of the operations
 * the scheduler offers, set up through its own dialog where it is configurable), the start time,
 * the repeat interval and period, the minimum battery level and whether it is active. Done checks
 * the values and writes them into the task; Cancel leaves the task as it was.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Status;
using symenia.Mobile.BeyondScheduler.Core.Objects;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;

namespace symenia.Mobile.BeyondScheduler.UI
{
    /// <summary>
    /// SetCurrentTask must run before the dialog is shown: it stores the task and fills every
    /// control from it. Done only sets DialogResult to OK, and the closing handler then runs
    /// CheckAndSaveSettings, which checks the controls and copies them into the task, or cancels
    /// the close so the dialog stays open. Cancel closes with DialogResult.Cancel, which the
    /// closing handler does not check, so no field is written. The operation list holds operation
    /// objects, so Configure acts on the selected object itself, and Done then assigns that same
    /// object to the task.
    /// </summary>
    public class TaskProperties : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu TaskPropertiesMenu;
        private System.Windows.Forms.MenuItem menuDone;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuConfigure;
        private System.Windows.Forms.MenuItem menuCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbOperation;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker ctrlStartTime;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtInterval;
        private System.Windows.Forms.ComboBox cmbRecurrence;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbBatteryLevel;
        private System.Windows.Forms.CheckBox chkActive;

        /// <summary>
        /// Set by SetCurrentTask and written by CheckAndSaveSettings, so pressing Done without a
        /// prior SetCurrentTask throws on the first write.
        /// </summary>
        private ScheduledTask _Task;

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.TaskPropertiesMenu = new System.Windows.Forms.MainMenu();
            this.menuDone = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuConfigure = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbOperation = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ctrlStartTime = new System.Windows.Forms.DateTimePicker();
            this.label4 = new System.Windows.Forms.Label();
            this.txtInterval = new System.Windows.Forms.TextBox();
            this.cmbRecurrence = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbBatteryLevel = new System.Windows.Forms.ComboBox();
            this.chkActive = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // TaskPropertiesMenu
            // 
            this.TaskPropertiesMenu.MenuItems.Add(this.menuDone);
            this.TaskPropertiesMenu.MenuItems.Add(this.menuItem2);
            // 
            // menuDone
            // 
            this.menuDone.Text = "Done";
            this.menuDone.Click += new System.EventHandler(this.menuDone_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.MenuItems.Add(this.menuConfigure);
            this.menuItem2.MenuItems.Add(this.menuCancel);
            this.menuItem2.Text = "Menu";
            this.menuItem2.Popup += new System.EventHandler(this.OnMenuPopUp);
            // 
            // menuConfigure
            // 
            this.menuConfigure.Text = "Configure Task...";
            this.menuConfigure.Click += new System.EventHandler(this.menuConfigure_Click);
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
            this.label1.Text = "Task";
            // 
            // cmbOperation
            // 
            this.cmbOperation.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.cmbOperation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOperation.Location = new System.Drawing.Point(15, 25);
            this.cmbOperation.Name = "cmbOperation";
            this.cmbOperation.Size = new System.Drawing.Size(146, 23);
            this.cmbOperation.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(3, 53);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(163, 20);
            this.label2.Text = "Start At";
            // 
            // ctrlStartTime
            // 
            this.ctrlStartTime.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.ctrlStartTime.CustomFormat = "h:mm tt on MMM dd, yy";
            this.ctrlStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ctrlStartTime.Location = new System.Drawing.Point(15, 75);
            this.ctrlStartTime.Name = "ctrlStartTime";
            this.ctrlStartTime.Size = new System.Drawing.Size(146, 23);
            this.ctrlStartTime.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label4.Location = new System.Drawing.Point(3, 103);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(163, 20);
            this.label4.Text = "Repeat every";
            // 
            // txtInterval
            // 
            this.txtInterval.Location = new System.Drawing.Point(15, 125);
            this.txtInterval.MaxLength = 2;
            this.txtInterval.Name = "txtInterval";
            this.txtInterval.Size = new System.Drawing.Size(31, 22);
            this.txtInterval.TabIndex = 2;
            // 
            // cmbRecurrence
            // 
            this.cmbRecurrence.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRecurrence.Location = new System.Drawing.Point(54, 125);
            this.cmbRecurrence.Name = "cmbRecurrence";
            this.cmbRecurrence.Size = new System.Drawing.Size(77, 22);
            this.cmbRecurrence.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Segoe Condensed", 12F, System.Drawing.FontStyle.Bold);
            this.label3.Location = new System.Drawing.Point(3, 152);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(163, 20);
            this.label3.Text = "Run if battery level is";
            // 
            // cmbBatteryLevel
            // 
            this.cmbBatteryLevel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.cmbBatteryLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBatteryLevel.Location = new System.Drawing.Point(15, 175);
            this.cmbBatteryLevel.Name = "cmbBatteryLevel";
            this.cmbBatteryLevel.Size = new System.Drawing.Size(146, 23);
            this.cmbBatteryLevel.TabIndex = 4;
            // 
            // chkActive
            // 
            this.chkActive.Location = new System.Drawing.Point(15, 205);
            this.chkActive.Name = "chkActive";
            this.chkActive.Size = new System.Drawing.Size(146, 22);
            this.chkActive.TabIndex = 5;
            this.chkActive.Text = "Active";
            // 
            // TaskProperties
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 230);
            this.Controls.Add(this.chkActive);
            this.Controls.Add(this.cmbBatteryLevel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbRecurrence);
            this.Controls.Add(this.txtInterval);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.ctrlStartTime);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbOperation);
            this.Controls.Add(this.label1);
            this.Menu = this.TaskPropertiesMenu;
            this.Name = "TaskProperties";
            this.Text = "Task Properties";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            this.ResumeLayout(false);
        }
        #endregion

        public TaskProperties()
        {
            InitializeComponent();

            cmbRecurrence.DisplayMember = "Key";
            cmbRecurrence.ValueMember = "Value";
            // Each entry pairs a label with the length of one period. The count comes from
            // txtInterval and is stored apart, so 3 with Weeks stores an interval of 3 and a
            // period of 7 days.
            cmbRecurrence.DataSource = new[]
                {
                    new KeyValuePair<string, TimeSpan>("Hours", new TimeSpan(1, 0, 0)),
                    new KeyValuePair<string, TimeSpan>("Days", new TimeSpan(1, 0, 0, 0)),
                    new KeyValuePair<string, TimeSpan>("Weeks", new TimeSpan(7, 0, 0, 0)),
                };

            cmbBatteryLevel.DisplayMember = "Key";
            cmbBatteryLevel.ValueMember = "Value";
            // SetCurrentTask picks the entry whose enum value equals the task's level, so each
            // level appears under the label paired with it here.
            cmbBatteryLevel.DataSource = new[]
                {
                    new KeyValuePair<string, BatteryLevel>("Any Level", BatteryLevel.VeryLow),
                    new KeyValuePair<string, BatteryLevel>("At Least 80%", BatteryLevel.VeryHigh),
                    new KeyValuePair<string, BatteryLevel>("At Least 60%", BatteryLevel.High),
                    new KeyValuePair<string, BatteryLevel>("At Least 40%", BatteryLevel.Medium),
                    new KeyValuePair<string, BatteryLevel>("At Least 20%", BatteryLevel.Low),
                };
            // The operation list is bound per task in SetCurrentTask, and each item shows its
            // Description.
            cmbOperation.DisplayMember = "Description";
        }

        /// <summary>
        /// Shows the task's values. Its own operation stands in the list in place of the offered
        /// operation it equals, so its settings are kept.
        /// </summary>
        public void SetCurrentTask(ScheduledTask task)
        {
            _Task = task;
            List<OperationBase> operations = TaskRepository.GetAvailableOperations();
            // IndexOf uses the operations' own equality. If the task's operation equals an offered
            // one, the task's instance takes its slot. If none matches, the operation is inserted
            // first and current becomes 0, so it is still selected.
            int current = operations.IndexOf(task.Operation);
            if (current >= 0)
                operations[current] = task.Operation;
            else
                operations.Insert(current = 0, task.Operation);
            cmbOperation.DataSource = operations;
            cmbOperation.SelectedIndex = current;

            // A task with no start time shows the current time, which Done would then save as its
            // start.
            ctrlStartTime.Value = task.Event.StartTime ?? DateTime.Now;
            txtInterval.Text = task.Event.RecurrenceInterval.ToString();
            // Selection works by value, so the period must equal one of the three TimeSpans bound
            // in the constructor.
            cmbRecurrence.SelectedValue = task.Event.RecurrencePeriod;
            cmbBatteryLevel.SelectedValue = task.MinBatteryLevelRequired;
            chkActive.Checked = task.Active;
        }

        private OperationBase SelectedOperation
        {
            get { return (OperationBase)cmbOperation.SelectedItem; }
        }

        private void OnMenuPopUp(object sender, EventArgs e)
        {
            // Rechecked on every popup because the selection can change between openings.
            menuConfigure.Enabled = SelectedOperation != null && SelectedOperation.IsConfigurable;
        }

        private void menuConfigure_Click(object sender, EventArgs e)
        {
            if (SelectedOperation != null && SelectedOperation.IsConfigurable)
                SelectedOperation.ShowConfigurationUI(this);
        }

        private void menuDone_Click(object sender, EventArgs e)
        {
            // Setting the result closes the dialog, unless OnClosing cancels it.
            DialogResult = DialogResult.OK;
        }

        private void menuCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Writes the values into the task; false, with the task unchanged, when no operation is
        /// chosen or the interval is not a number.
        /// </summary>
        private bool CheckAndSaveSettings()
        {
            // An operation whose type ID is Guid.Empty counts as no choice, the same as an empty
            // selection.
            if (SelectedOperation == null || SelectedOperation.OperationTypeID == Guid.Empty)
            {
                MessageBox.Show("Please select the task to run!", "No Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                cmbOperation.Focus();
                return false;
            }
            int interval;
            // Surrounding spaces are allowed and zero passes. MaxLength 2 limits typed input to at
            // most 99, and "-5" fails the sign check.
            if (!int.TryParse(txtInterval.Text.Trim(), out interval) || interval < 0)
            {
                MessageBox.Show("Please select a valid recurrence interval!", "Invalid Interval", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                txtInterval.Focus();
                return false;
            }

            // Fields are written only after both checks pass, so a rejected Done leaves the task
            // as it was.
            _Task.Operation = SelectedOperation;
            _Task.Event.UnadjustedStartTime = ctrlStartTime.Value;
            _Task.Event.RecurrenceInterval = interval;
            _Task.Event.RecurrencePeriod = (TimeSpan)cmbRecurrence.SelectedValue;
            _Task.MinBatteryLevelRequired = (BatteryLevel)cmbBatteryLevel.SelectedValue;
            _Task.Active = chkActive.Checked;
            return true;
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only an OK close is checked. A false result cancels the close, and the user can
            // correct the value.
            if (DialogResult == DialogResult.OK)
                e.Cancel = !CheckAndSaveSettings();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
