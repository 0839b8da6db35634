/*
 * The list of scheduled tasks on the Schedule form: one row a task with its operation, next start
 * time and active state, the next to start first. Reload reads the tasks again from the
 * TaskRepository and keeps the selection. Activating a row (Enter, or a double tap) raises Select
 * with its task.
 */
using System;
using System.Windows.Forms;
using symenia.Mobile.BeyondScheduler.Core.Objects;

namespace symenia.Mobile.BeyondScheduler.UI
{
    public class TaskView : Control
    {
        public delegate void SelectEvent(ScheduledTask task);

        /// <summary>
        /// Raised when the user activates a task in the list.
        /// </summary>
        public new event SelectEvent Select;

        private readonly ListView lstTasks;

        public TaskView()
        {
            lstTasks = new ListView();
            lstTasks.Dock = DockStyle.Fill;
            lstTasks.View = View.Details;
            lstTasks.FullRowSelect = true;
            lstTasks.MultiSelect = false;
            lstTasks.HideSelection = false;
            lstTasks.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lstTasks.Columns.Add("Task", 70, HorizontalAlignment.Left);
            lstTasks.Columns.Add("Start", 70, HorizontalAlignment.Left);
            lstTasks.Columns.Add("Active", 36, HorizontalAlignment.Left);
            lstTasks.ItemActivate += new EventHandler(OnItemActivate);
            Controls.Add(lstTasks);
        }

        public ScheduledTask SelectedTask
        {
            get { return lstTasks.SelectedItems.Count > 0 ? (ScheduledTask)lstTasks.SelectedItems[0].Tag : null; }
        }

        public void Reload()
        {
            ScheduledTask selected = SelectedTask;
            lstTasks.BeginUpdate();
            lstTasks.Items.Clear();
            foreach (ScheduledTask task in TaskRepository.GetAllTasks())
            {
                DateTime? start = task.Event.StartTime;
                ListViewItem item = new ListViewItem(new string[]
                    {
                        task.Operation.Name,
                        start.HasValue ? start.Value.ToString("h:mm tt, MMM dd") : "Not Set",
                        task.Active ? "Yes" : "No"
                    });
                item.Tag = task;
                item.Selected = task == selected;
                lstTasks.Items.Add(item);
            }
            if (lstTasks.SelectedItems.Count == 0 && lstTasks.Items.Count > 0)
                lstTasks.Items[0].Selected = true;
            lstTasks.EndUpdate();
        }

        private void OnItemActivate(object sender, EventArgs e)
        {
            if (Select != null && SelectedTask != null)
                Select(SelectedTask);
        }
    }
}
