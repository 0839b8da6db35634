/*
 * Checks the task runner with a task whose operation runs /bin/touch on a marker file. The task is
 * registered, then run through ScheduleRunner.exe or ExecuteTaskFor. The tests read the marker,
 * the log, the saved repository XML and the notification stub. They cover a normal run with its
 * rescheduling, runs with nothing to do, the battery threshold and inactive tasks.
 */
using System;
using System.IO;
using System.Xml;
using DeviceStubs;
using Microsoft.WindowsMobile.Status;
using symenia.Mobile.BeyondScheduler.Core;
using symenia.Mobile.BeyondScheduler.Core.Objects;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;
using Xunit;

namespace Scheduler.Tests
{
    public class RunnerTests : SchedulerTestBase
    {
        private static ScheduledTask RegisterStartApplicationTask(string marker, BatteryLevel minBattery)
        {
            // touch creates the marker file, so its existence shows the program ran.
            OperationStartApplication operation = (OperationStartApplication)new OperationStartApplication().CreateInstance("/bin/touch|" + marker);
            ScheduledTask task = new ScheduledTask(new Event(DateTime.Now.AddHours(1), 1, new TimeSpan(1, 0, 0, 0)), operation);
            task.MinBatteryLevelRequired = minBattery;
            TaskRepository.RegisterTask(task);
            TaskRepository.SetScheduledTaskToDevice(task);
            TaskRepository.SaveRepository();
            return task;
        }

        [Fact]
        public void ScheduledRunExecutesTheTaskAndSchedulesItsNextOccurrence()
        {
            string marker = Path.Combine(Path.GetTempPath(), "runner-marker-" + Guid.NewGuid());
            ScheduledTask task = RegisterStartApplicationTask(marker, BatteryLevel.Low);
            int firstHandle = task.Event.EventHandle;
            // Setting the task on the device gives its event a positive notification handle.
            Assert.True(firstHandle > 0);

            RunProgram("ScheduleRunner.exe", task.TaskID);

            // Waits up to 5 seconds (50 × 100 ms) for the runner's program.
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(marker), "the task's program did not run");
            File.Delete(marker);
            Assert.Contains("Starting scheduled run for: " + task.TaskID, Log);
            Assert.Contains("Scheduled run completed!", Log);

            // The runner saved the task with the handle of its next notification.
            XmlDocument doc = new XmlDocument();
            doc.Load(Configuration.RepositoryFilePath);
            // The runner is another process, so the new handle is read from the saved repository
            // file, on the Event element of the task with this ID.
            int newHandle = int.Parse(((XmlElement)doc.SelectSingleNode("//Task[@ID='" + task.TaskID + "']/Event")).GetAttribute("EventHandle"));
            Assert.True(TaskRepository.WasRepositoryModifiedExternally());
            Assert.NotEqual(firstHandle, newHandle);
            // The old notification is gone, and the new one triggers the runner from the install
            // folder with the task ID after a |.
            Assert.Null(DeviceState.Get("notifications.txt", firstHandle.ToString(), null));
            string trigger = DeviceState.Get("notifications.txt", newHandle.ToString(), null);
            Assert.EndsWith(Path.Combine(Configuration.ApplicationInstallPath, "ScheduleRunner.exe") + "|" + task.TaskID, trigger);
        }

        [Fact]
        public void RunnerLogsWhenThereIsNothingToRun()
        {
            // An ID not in the repository and an empty command line each log their own message.
            RunProgram("ScheduleRunner.exe", "Task999");
            Assert.Contains("Nothing to do!", Log);
            RunProgram("ScheduleRunner.exe", string.Empty);
            Assert.Contains("Scheduler was started with no command line parameters!", Log);
        }

        [Fact]
        public void LowBatterySkipsTheOperationUnlessCharging()
        {
            string marker = Path.Combine(Path.GetTempPath(), "runner-marker-" + Guid.NewGuid());
            ScheduledTask task = RegisterStartApplicationTask(marker, BatteryLevel.High);
            // Medium is below the High the task requires; the log reports them as 41 % and 61 %.
            DeviceState.Set("battery.txt", "strength", "Medium");

            // ExecuteTaskFor returns true even when the operation is skipped.
            Assert.True(TaskRepository.ExecuteTaskFor(task.TaskID));
            Assert.Contains("requires battery level of at least 61 %! Current battery level: 41 %", Log);
            Assert.DoesNotContain("Executing: ", Log);
            Assert.True(task.Event.ExistOnDevice, "the next occurrence is scheduled all the same");

            // While charging, the battery level no longer blocks the operation.
            DeviceState.Set("battery.txt", "state", "Charging");
            Assert.True(TaskRepository.ExecuteTaskFor(task.TaskID));
            Assert.Contains("Executing: ", Log);
        }

        [Fact]
        public void InactiveTaskIsNeitherRunNorRescheduled()
        {
            ScheduledTask task = RegisterStartApplicationTask(Path.Combine(Path.GetTempPath(), "runner-marker-" + Guid.NewGuid()), BatteryLevel.VeryLow);
            task.Active = false;
            // The task is taken off the device first, so the final check shows the run did not put
            // it back.
            TaskRepository.DeleteScheduledTaskFromDevice(task);

            Assert.True(TaskRepository.ExecuteTaskFor(task.TaskID));
            Assert.Contains("is Inactive!", Log);
            Assert.False(task.Event.ExistOnDevice);
        }
    }
}
