/*
 * A list of scheduled tasks; TaskRepository returns task queries in this type.
 */
using System.Collections.Generic;

namespace symenia.Mobile.BeyondScheduler.Core.Objects
{
    public class ScheduledTaskList : List<ScheduledTask>
    {
    }
}
