/*
 * Shows the scheduled tasks in a TaskView and routes each menu action to the static
 * TaskRepository, which holds the tasks, registers them with the device and saves them. Adding,
 * editing and picking a task in the list all go through one properties dialog that changes the
 * task object in place. Every change reloads the view first and then saves the repository. A
 * task's device entry is always deleted before it is set again, so re-saving a task replaces its
 * schedule rather than adding a second one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using symenia.Mobile.BeyondScheduler.Core.Objects;
using symenia.Mobile.BeyondScheduler.Core;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;
using symenia.Mobile.BeyondScheduler.UI.Properties;
using System.Reflection;

namespace symenia.Mobile.BeyondScheduler.UI
{
    public class Schedule : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu MainMenu;
        private TaskView TasksView;
        private System.Windows.Forms.MenuItem menuExecute;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuAddTask;
        private System.Windows.Forms.MenuItem menuDeleteTask;
        private System.Windows.Forms.MenuItem menuExit;
        private System.Windows.Forms.MenuItem menuEditTask;
        private System.Windows.Forms.MenuItem menuEnableDisable;
        private System.Windows.Forms.MenuItem menuAbout;

        /// <summary>
        /// Disposes the designer container only on an explicit Dispose, not during finalization,
        /// then lets the base form release its own handles.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the two-entry main menu: Run Now on one side and a Menu popup on the other. Every
        /// time the popup opens, OnRMenuPopUp refreshes which of its items are enabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.MainMenu = new System.Windows.Forms.MainMenu();
            this.menuExecute = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuAddTask = new System.Windows.Forms.MenuItem();
            this.menuEditTask = new System.Windows.Forms.MenuItem();
            this.menuEnableDisable = new System.Windows.Forms.MenuItem();
            this.menuDeleteTask = new System.Windows.Forms.MenuItem();
            this.menuExit = new System.Windows.Forms.MenuItem();
            this.TasksView = new TaskView();
            this.menuAbout = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // MainMenu
            // 
            this.MainMenu.MenuItems.Add(this.menuExecute);
            this.MainMenu.MenuItems.Add(this.menuItem2);
            // 
            // menuExecute
            // 
            this.menuExecute.Text = "Run Now";
            this.menuExecute.Click += new System.EventHandler(this.menuExecute_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.MenuItems.Add(this.menuAddTask);
            this.menuItem2.MenuItems.Add(this.menuEditTask);
            this.menuItem2.MenuItems.Add(this.menuEnableDisable);
            this.menuItem2.MenuItems.Add(this.menuDeleteTask);
            this.menuItem2.MenuItems.Add(this.menuAbout);
            this.menuItem2.MenuItems.Add(this.menuExit);
            this.menuItem2.Text = "Menu";
            this.menuItem2.Popup += new System.EventHandler(this.OnRMenuPopUp);
            // 
            // menuAddTask
            // 
            this.menuAddTask.Text = "Add New Task";
            this.menuAddTask.Click += new System.EventHandler(this.menuAddTask_Click);
            // 
            // menuEditTask
            // 
            this.menuEditTask.Text = "Edit Task";
            this.menuEditTask.Click += new System.EventHandler(this.menuEditTask_Click);
            // 
            // menuEnableDisable
            // 
            this.menuEnableDisable.Text = "Enable Task";
            this.menuEnableDisable.Click += new System.EventHandler(this.menuEnableDisable_Click);
            // 
            // menuDeleteTask
            // 
            this.menuDeleteTask.Text = "Delete Task";
            this.menuDeleteTask.Click += new System.EventHandler(this.menuDeleteTask_Click);
            // 
            // menuExit
            // 
            this.menuExit.Text = "Exit";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // TasksView
            // 
            this.TasksView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TasksView.Location = new System.Drawing.Point(0, 0);
            this.TasksView.Name = "TasksView";
            this.TasksView.Size = new System.Drawing.Size(176, 180);
            this.TasksView.TabIndex = 0;
            this.TasksView.Text = "actionsView1";
            this.TasksView.Select += new TaskView.SelectEvent(this.OnTaskSelected);
            // 
            // menuAbout
            // 
            this.menuAbout.Text = "About";
            this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
            // 
            // Schedule
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.TasksView);
            this.Menu = this.MainMenu;
            this.Name = "Schedule";
            this.Text = "Scheduled Tasks";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
        }

        public Schedule()
        {
            InitializeComponent();
        }
        private void OnTaskSelected(ScheduledTask task)
        {
            OpenPropertiesDialog(task);
        }

        /// <summary>
        /// Edits the given task in the properties dialog and persists it only when the dialog
        /// returns OK. A cancelled dialog registers, schedules and saves nothing.
        /// </summary>
        private void OpenPropertiesDialog(ScheduledTask task)
        {
            TaskProperties frmProp = new TaskProperties();
            frmProp.SetCurrentTask(task);
            frmProp.ShowDialog();
            if (frmProp.DialogResult == DialogResult.OK)
            {
                // A task made by menuAddTask has an ID that is not yet in the repository, so it is
                // registered here. An edited task is already known and is not added twice.
                if (TaskRepository.GetTaskById(task.TaskID) == null)
                {
                    TaskRepository.RegisterTask(task);
                }
                if(task.Event.ExistOnDevice)
                {
                    TaskRepository.DeleteScheduledTaskFromDevice(task);
                }
                // Only an active task goes back on the device.
                if (task.Active)
                    TaskRepository.SetScheduledTaskToDevice(task);
                TasksView.Reload();
                TaskRepository.SaveRepository();
            }
            frmProp.Dispose();
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Removes the selection at once, with no confirmation. With nothing selected, the click
        /// does nothing.
        /// </summary>
        private void menuDeleteTask_Click(object sender, EventArgs e)
        {
            if (TasksView.SelectedTask != null)
            {
                TaskRepository.UnregisterTask(TasksView.SelectedTask);
                TasksView.Reload();
                TaskRepository.SaveRepository();
            }
        }


        private void OnLoad(object sender, EventArgs e)
        {
            TasksView.Reload();
            // Appends the abbreviated weekday, the abbreviated month and the day, with no leading
            // zero, to the title.
            this.Text = "Scheduled Tasks - " + System.DateTime.Now.ToString("ddd, MMM d");
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void menuExecute_Click(object sender, EventArgs e)
        {
            if (TasksView.SelectedTask != null)
            {
                try
                {
                    // DoEvents lets the wait cursor paint before Execute blocks the UI thread.
                    Cursor.Current = Cursors.WaitCursor;
                    Application.DoEvents();
                    TasksView.SelectedTask.Operation.Execute();
                }
                catch (Exception ex)
                {
                    // The operation's ToString names it in the message. The exception is shown to
                    // the user, not rethrown.
                    string msg = string.Format("Failed to execute {0}!\nReason: {1}",
                                                TasksView.SelectedTask.Operation,
                                                ex.Message);
                    MessageBox.Show(msg, "Operation Failed",
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Exclamation,
                                            MessageBoxDefaultButton.Button1);
                }
                finally
                {
                    // Runs on success and on failure, so the cursor never stays busy.
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        private void menuAddTask_Click(object sender, EventArgs e)
        {
            // The new task is only registered if the dialog returns OK. On cancel, the generated
            // ID is simply dropped.
            ScheduledTask task = new ScheduledTask(TaskRepository.GenerateUniqueTaskID());
            // The interval argument is one day (1 day, 0 hours, 0 minutes, 0 seconds).
            task.Event = new Event(DateTime.Now, 0, new TimeSpan(1, 0, 0, 0));
            // A do-nothing operation stays in place until the user picks a real one in the dialog.
            task.Operation = new OperationNull();
            OpenPropertiesDialog(task);
        }

        private void menuEditTask_Click(object sender, EventArgs e)
        {
            if (TasksView.SelectedTask != null)
            {
                OpenPropertiesDialog(TasksView.SelectedTask);
            }
        }

        /// <summary>
        /// Items that need a selection are disabled when none exists. The toggle's text shows the
        /// action a click would take.
        /// </summary>
        private void OnRMenuPopUp(object sender, EventArgs e)
        {
            if (TasksView.SelectedTask == null)
            {
                menuEditTask.Enabled = false;
                menuDeleteTask.Enabled = false;
                menuEnableDisable.Enabled = false;
            }
            else
            {
                menuEditTask.Enabled = true;
                menuDeleteTask.Enabled = true;
                menuEnableDisable.Enabled = true;
                if (TasksView.SelectedTask.Active)
                {
                    menuEnableDisable.Text = "Disable Task";
                }
                else
                {
                    menuEnableDisable.Text = "Enable Task";
                }
            }
        }

        /// <summary>
        /// Disabling removes the device entry. Enabling re-registers the task, but only for a
        /// future start time.
        /// </summary>
        private void menuEnableDisable_Click(object sender, EventArgs e)
        {
            ScheduledTask task = TasksView.SelectedTask;
            if (task == null)
                return;

            try
            {
                if (task.Active)
                {
                    if (task.Event.ExistOnDevice)
                    {
                        TaskRepository.DeleteScheduledTaskFromDevice(task);
                    }
                    task.Active = false;
                }
                else
                {
                    // A start time equal to the current instant also counts as passed. The early
                    // return then skips both the save and the reload.
                    if (task.Event.StartTime <= System.DateTime.Now)
                    {
                        MessageBox.Show("The scheduled time for this task has passed!\nPlease check the task Start Date/Time!"
                            , "Invalid Start TIme"
                            , MessageBoxButtons.OK
                            , MessageBoxIcon.Exclamation
                            , MessageBoxDefaultButton.Button1);
                        return;
                    }
                    task.Active = true;
                    TaskRepository.SetScheduledTaskToDevice(task);
                }
                TaskRepository.SaveRepository();
            }
            catch (Exception ex)
            {
                // When a device call throws, the repository is not saved. The Active flag may
                // already have changed in memory, and the reload below shows that state.
                MessageBox.Show("Unable to update device Data!\n" + ex.Message
                    , "Invalid Start Time"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Exclamation
                    , MessageBoxDefaultButton.Button1);
            }
            TasksView.Reload();
        }

        private void menuAbout_Click(object sender, EventArgs e)
        {
            // The resource format string receives the assembly version as {0}, the OS version as
            // {1} and the memory-use text as {2}.
            string msg = string.Format(Resources.AboutBeyondSync,
                            Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                            Environment.OSVersion,
                            CoreHelper.GetTotalMemoryUsedAsString());
            MessageBox.Show(msg, "About BeyondSchedule"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Asterisk
                    , MessageBoxDefaultButton.Button1);
        }
    }
}
