/*
 * Checks TaskRepository and Event against the rules the scheduler relies on: task IDs map to
 * numbers and back, and an Event's start moves to its first step after now. It also checks that a
 * repository file read half-written is logged and read again on the next lookup. Times are built
 * from the current clock with whole minutes, because the expected start times drop seconds.
 */
using System;
using System.IO;
using System.Reflection;
using symenia.Mobile.BeyondScheduler.Core;
using symenia.Mobile.BeyondScheduler.Core.Objects;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;
using Xunit;

namespace Scheduler.Tests
{
    public class TaskRepositoryTests : SchedulerTestBase
    {
        [Fact]
        public void TaskIdsAndNumbersMapBothWays()
        {
            // Two generated IDs differ, and an ID converted to a number and back is unchanged;
            // text that is not a task ID gives -1, and a number with no registered task gives no
            // task.
            string id = TaskRepository.GenerateUniqueTaskID();
            Assert.NotEqual(id, TaskRepository.GenerateUniqueTaskID());
            Assert.Equal(id, TaskRepository.GetTaskIDFromNumber(TaskRepository.GetTaskNumberFromID(id)));
            Assert.Equal(-1, TaskRepository.GetTaskNumberFromID("not a task"));
            Assert.Null(TaskRepository.GetTaskById(TaskRepository.GetTaskIDFromNumber(12345)));
        }

        [Fact]
        public void NextOccurrenceIsTheFirstStepAfterNow()
        {
            DateTime passed = DateTime.Now.AddMinutes(-30);
            Event daily = new Event(passed, 1, new TimeSpan(1, 0, 0, 0));
            // Worked example: passed at 09:40 today with a daily step gives a start of 09:40
            // tomorrow; seconds are dropped.
            Assert.Equal(passed.Date.AddDays(1).AddHours(passed.Hour).AddMinutes(passed.Minute), daily.StartTime);
            // The steps count from the stored date: every other day from yesterday, and a start days ahead stays.
            DateTime anchor = passed.Date.AddHours(passed.Hour).AddMinutes(passed.Minute);
            // Stepping every 2 days from yesterday at 09:40 lands on 09:40 tomorrow, not today.
            Assert.Equal(anchor.AddDays(1), new Event(anchor.AddDays(-1), 2, new TimeSpan(1, 0, 0, 0)).StartTime);
            Assert.Equal(anchor.AddDays(3), new Event(anchor.AddDays(3), 1, new TimeSpan(1, 0, 0, 0)).StartTime);

            // Without a step, a time that has passed gives no notification.
            ScheduledTask once = new ScheduledTask(new Event(passed, 0, new TimeSpan(1, 0, 0, 0)), new OperationWiFi());
            TaskRepository.RegisterTask(once);
            TaskRepository.SetScheduledTaskToDevice(once);
            Assert.False(once.Event.ExistOnDevice);
        }

        [Fact]
        public void ATaskFileReadWhileBeingWrittenIsReadAgainLater()
        {
            // The step unit here is one hour, with interval 1.
            ScheduledTask task = new ScheduledTask(new Event(DateTime.Now.AddHours(2), 1, new TimeSpan(1, 0, 0)), new OperationWiFi());
            TaskRepository.RegisterTask(task);
            TaskRepository.SaveRepository();
            string written = File.ReadAllText(Configuration.RepositoryFilePath);

            // Another process starts with the file half written.
            File.WriteAllText(Configuration.RepositoryFilePath, written.Substring(0, written.Length / 2));
            // Clearing the static task cache forces the next lookup to load the file again.
            typeof(TaskRepository).GetField("m_Tasks", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Loading the truncated file fails, so the lookup finds nothing and the failure is
            // logged.
            Assert.Null(TaskRepository.GetTaskById(task.TaskID));
            Assert.Contains("Unable to load the scheduled tasks!", Log);

            File.WriteAllText(Configuration.RepositoryFilePath, written);
            // The failed load did not keep an empty list in the cache, so this lookup reads the
            // now complete file.
            Assert.NotNull(TaskRepository.GetTaskById(task.TaskID));
        }
    }
}
