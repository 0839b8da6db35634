using System;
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
            Assert.Equal(passed.Date.AddDays(1).AddHours(passed.Hour).AddMinutes(passed.Minute), daily.StartTime);

            // Without a step, a time that has passed gives no notification.
            ScheduledTask once = new ScheduledTask(new Event(passed, 0, new TimeSpan(1, 0, 0, 0)), new OperationWiFi());
            TaskRepository.RegisterTask(once);
            TaskRepository.SetScheduledTaskToDevice(once);
            Assert.False(once.Event.ExistOnDevice);
        }

        [Fact]
        public void UnregisteringATaskClearsItsNotification()
        {
            ScheduledTask task = new ScheduledTask(new Event(DateTime.Now.AddHours(2), 1, new TimeSpan(1, 0, 0)), new OperationFlightMode(OperationFlightMode.FMAction.On));
            TaskRepository.RegisterTask(task);
            TaskRepository.SetScheduledTaskToDevice(task);
            int handle = task.Event.EventHandle;

            TaskRepository.UnregisterTask(task);
            Assert.Null(TaskRepository.GetTaskById(task.TaskID));
            Assert.Null(DeviceStubs.DeviceState.Get("notifications.txt", handle.ToString(), null));
            Assert.Empty(TaskRepository.GetTasksByOperationType(typeof(OperationFlightMode)));
        }
    }
}
