/*
 * Drives the Schedule form by calling its non-public menu handlers through reflection and reading
 * its controls through reflected fields or properties. Answer starts a 100 ms timer and then runs
 * a handler that opens a modal dialog; the tick fires while that dialog's message loop runs,
 * records the texts of the first modal form that was not open beforehand, and hands the form to an
 * answering action. That action may itself call Answer for a dialog opened from the dialog.
 * AddTask registers a task, puts it on the device, reloads the view and selects its first row so
 * the handlers have a selection to act on.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DeviceStubs;
using symenia.Mobile.BeyondScheduler.Core;
using symenia.Mobile.BeyondScheduler.Core.Objects;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;
using symenia.Mobile.BeyondScheduler.UI;
using Xunit;

namespace Scheduler.Tests
{
    /// <summary>
    /// Drives the Schedule form through its own menu handlers; the dialogs they open are answered
    /// by a timer, as a user would answer them.
    /// </summary>
    public class ScheduleFormTests : SchedulerTestBase, IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets a fresh form.
        /// </summary>
        private readonly Schedule _Form = new Schedule();

        public ScheduleFormTests()
        {
            _Form.Show();
        }

        /// <summary>
        /// xUnit calls Dispose after each test because the class implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            _Form.Close();
        }

        /// <summary>
        /// Looks for an instance field of that name first, public or not, then falls back to a
        /// property; if neither exists, GetProperty returns null and the call throws.
        /// </summary>
        private static object Member(object target, string name)
        {
            FieldInfo field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return field != null ? field.GetValue(target)
                : target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target, null);
        }

        /// <summary>
        /// Calls the handler with the event-handler argument pair (sender, EventArgs.Empty); only
        /// non-public methods are searched, so a public handler would not be found.
        /// </summary>
        private static void Click(object target, string handler)
        {
            target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { target, EventArgs.Empty });
        }

        /// <summary>
        /// Runs open, and answer on the modal form it shows; returns that form's texts.
        /// </summary>
        private static string Answer(Action open, Action<Form> answer)
        {
            // Stays null if no new modal form appears before open returns.
            string shown = null;
            // The snapshot lets the tick skip the main form and, in a nested Answer, the outer
            // dialog, which is also modal, so only the newly opened dialog is answered.
            System.Collections.Generic.List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            // This Windows Forms timer ticks on the UI thread through the message loop, which the
            // modal dialog keeps pumping while open() is blocked inside it.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (!form.Modal || before.Contains(form))
                        continue;
                    // Stopped before answering, so a later tick cannot answer the same dialog
                    // again while the answer runs.
                    timer.Stop();
                    // A message box paints its text: read it from the box's own fields.
                    shown = form.Text;
                    // Only string fields declared on the dialog's own class are read; each is
                    // appended after a space.
                    foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.FieldType == typeof(string))
                            shown += " " + field.GetValue(form);
                    // The answer must close the dialog; that ends its loop and lets open() return.
                    answer(form);
                    return;
                }
            };
            timer.Start();
            open();
            // If no dialog ever appeared, the timer was never stopped; disposing it here stops it.
            timer.Dispose();
            return shown;
        }

        private static void Done(Form dialog)
        {
            Click(dialog, "menuDone_Click");
        }

        private ListView List
        {
            // TasksView is a control whose first child is the ListView; the cast throws if that
            // child is anything else.
            get { return (ListView)((Control)Member(_Form, "TasksView")).Controls[0]; }
        }

        private ScheduledTask AddTask(OperationBase operation, DateTime start, int interval)
        {
            // The interval multiplies the one-day step, so 1 means daily and 0 means no repeat.
            ScheduledTask task = new ScheduledTask(new Event(start, interval, new TimeSpan(1, 0, 0, 0)), operation);
            TaskRepository.RegisterTask(task);
            TaskRepository.SetScheduledTaskToDevice(task);
            ((TaskView)Member(_Form, "TasksView")).Reload();
            // The base constructor emptied the repository, so row 0 is the task just added.
            List.Items[0].Selected = true;
            return task;
        }

        [Fact]
        public void AddingATaskConfiguresItsOperationAndSchedulesIt()
        {
            Answer(() => Click(_Form, "menuAddTask_Click"), dialog =>
            {
                ComboBox operations = (ComboBox)Member(dialog, "cmbOperation");
                // FindStringExact gives the index of the entry whose text matches exactly,
                // selecting the operation by its display name.
                operations.SelectedIndex = operations.FindStringExact("Start BeyondPod Update");
                Answer(() => Click(dialog, "menuConfigure_Click"), categories =>
                {
                    ((ListBox)Member(categories, "lstCategories")).SelectedItem = "News";
                    Done(categories);
                });
                ((TextBox)Member(dialog, "txtInterval")).Text = "1";
                Done(dialog);
            });

            // Single also fails if the dialog created more than one task of this type.
            ScheduledTask task = Assert.Single(TaskRepository.GetTasksByOperationType(typeof(OperationStartBeyondPodUpdate)));
            Assert.Equal("News", ((OperationStartBeyondPodUpdate)task.Operation).CategoryToUpdate);
            Assert.True(task.Event.ExistOnDevice);
            // The dialog's Done saves the repository file, which must now contain the new task's
            // ID.
            Assert.Contains(task.TaskID, File.ReadAllText(Configuration.RepositoryFilePath));
            Assert.Equal("Start BeyondPod Update", Assert.Single(List.Items.Cast<ListViewItem>()).Text);
        }

        [Fact]
        public void SelectingATaskEditsItAndCancelKeepsIt()
        {
            // A unique file that the configured command creates, so Run Now can be observed.
            string output = Path.Combine(Path.GetTempPath(), "ui-" + Guid.NewGuid().ToString("N"));
            ScheduledTask task = AddTask(new OperationStartApplication(), DateTime.Now.AddHours(1), 1);

            // The base constructor deleted the repository file; it is still absent, so neither
            // AddTask nor a cancelled edit writes it.
            Answer(() => Click(_Form, "menuEditTask_Click"), dialog => Click(dialog, "menuCancel_Click"));
            Assert.False(File.Exists(Configuration.RepositoryFilePath));

            // Activating a list item opens the same edit dialog as the menu; OnItemActivate is
            // invoked by reflection with a null sender.
            Answer(() => ((TaskView)Member(_Form, "TasksView")).GetType().GetMethod("OnItemActivate", BindingFlags.Instance | BindingFlags.NonPublic)
                                                                  .Invoke(Member(_Form, "TasksView"), new object[] { null, EventArgs.Empty }), dialog =>
            {
                Answer(() => Click(dialog, "menuConfigure_Click"), ui =>
                {
                    ((TextBox)Member(ui, "Application")).Text = "/bin/touch";
                    ((TextBox)Member(ui, "Arguments")).Text = output;
                    Done(ui);
                });
                ((CheckBox)Member(dialog, "chkActive")).Checked = false;
                Done(dialog);
            });
            // The saved operation holds the application and its arguments joined by "|".
            Assert.Contains("/bin/touch|" + output, File.ReadAllText(Configuration.RepositoryFilePath));
            // a task disabled in the dialog is not put back on the device
            Assert.False(task.Event.ExistOnDevice);

            Click(_Form, "menuExecute_Click");
            // Polls up to 50 times at 100 ms, about 5 seconds, for the command to create the file.
            for (int i = 0; i < 50 && !File.Exists(output); i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(output), "Run Now did not run the task");
        }

        [Fact]
        public void DisablingClearsTheNotificationAndAPassedTimeCannotBeEnabled()
        {
            // Starts 5 minutes ago with interval 0, so there is no step to move the start into the
            // future.
            ScheduledTask task = AddTask(new OperationWiFi(), DateTime.Now.AddMinutes(-5), 0);
            // Gives the event a handle as if a notification were on the device, so disabling has
            // one to clear.
            task.Event.EventHandle = 7;

            Click(_Form, "menuEnableDisable_Click");
            Assert.False(task.Active);
            Assert.False(task.Event.ExistOnDevice);

            List.Items[0].Selected = true;
            // Enabling a task whose time has passed shows a message box instead; closing it
            // returns its text.
            string message = Answer(() => Click(_Form, "menuEnableDisable_Click"), box => box.Close());
            Assert.Contains("Invalid Start TIme", message);
            Assert.False(task.Active);
        }

        [Fact]
        public void DeletingATaskRemovesItAndItsNotification()
        {
            ScheduledTask task = AddTask(new OperationFlightMode(), DateTime.Now.AddHours(1), 1);
            // The handle is read before deletion so the notification entry stored under it can be
            // checked afterwards.
            int handle = task.Event.EventHandle;

            Click(_Form, "menuDeleteTask_Click");
            Assert.Null(TaskRepository.GetTaskById(task.TaskID));
            Assert.Null(DeviceState.Get("notifications.txt", handle.ToString(), null));
            Assert.Equal(0, List.Items.Count);
        }

        [Fact]
        public void AboutShowsTheVersions()
        {
            string message = Answer(() => Click(_Form, "menuAbout_Click"), box => box.Close());
            Assert.Contains("Version: 1.0.0.0", message);
        }
    }
}
