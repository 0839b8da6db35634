/*
 * Contract for pushing scheduled tasks to the device: the whole string-keyed set at once, or one
 * task added or removed.
 */
using System.Collections.Generic;

namespace symenia.Mobile.BeyondScheduler.Core.Objects
{
    interface ISchedulingMethod
    {
        void UpdateScheduledTasks(Dictionary<string, ScheduledTask> tasks);
        void DeleteScheduledTaskFromDevice(ScheduledTask task);
        void SetScheduledTaskToDevice(ScheduledTask task);
    }
}
