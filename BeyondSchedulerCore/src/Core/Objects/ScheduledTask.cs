/*
 * Pairs a timing Event with the OperationBase to run, along with an active flag and a minimum
 * battery level. Assigning the operation links it back to this task, and operations read the task
 * number through that link. CheckIfCanExecute gates a run: an inactive task is always refused, and
 * otherwise the task runs while the device is charging or when battery strength is at least the
 * minimum. Compare orders tasks by their next start time, with unset times first.
 */
using System;
using Microsoft.WindowsMobile.Status;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;

namespace symenia.Mobile.BeyondScheduler.Core.Objects
{
    public class ScheduledTask 
    {
        private Event _Event;
        private BatteryLevel _MinBatteryLevelRequired;
        private OperationBase _Operation;
        private string _TaskID;

        protected bool _Active=true;

        /// <summary>
        /// Assigns through the Operation property so the owner link is set, which means operation
        /// must not be null.
        /// </summary>
        public ScheduledTask(Event @event, OperationBase operation)
        {
            _Event = @event;
            Operation = operation;
        }

        /// <summary>
        /// Leaves Event and Operation null until they are set later.
        /// </summary>
        public ScheduledTask(string taskID)
        {
            _TaskID = taskID;
        }

        public string TaskID
        {
            get
            {
                // Generated on first read and reused after that, so the ID stays fixed for the
                // life of the object.
                if (_TaskID == null)
                    _TaskID = TaskRepository.GenerateUniqueTaskID();
                return _TaskID;
            }
        }

        public int TaskNumber
        {
            get
            {
                // Recomputed from the ID through the repository on every read.
                return TaskRepository.GetTaskNumberFromID(TaskID);
            }
        }

        public bool Active
        {
            get
            {
                return _Active;
            }
            set
            {
                _Active = value;
            }
        }

        public Event Event
        {
            get
            {
                return _Event;
            }
            set
            {
                _Event = value;
            }
        }

        public OperationBase Operation
        {
            get
            {
                return _Operation;
            }
            set
            {
                _Operation = value;
                // Back-reference that operations use, for example for Owner.TaskNumber.
                value.Owner = this;
            }
        }

        public BatteryLevel MinBatteryLevelRequired
        {
            get
            {
                return _MinBatteryLevelRequired;
            }
            set
            {
                _MinBatteryLevelRequired = value;
            }
        }

        public bool CheckIfCanExecute()
        {
            if (!Active)
            {
                CoreHelper.WriteLogEntry(String.Format(" Task {0} is Inactive!", this));
                return false;
            }
            // Compares the BatteryLevel setting and the current strength as plain integers.
            int RequiredBattery = (int)MinBatteryLevelRequired;
            int CurrentBattery = (int)SystemState.PowerBatteryStrength;
            // Charging skips the battery check but not the Active check above.
            if (SystemState.PowerBatteryState == BatteryState.Charging)
                return true;

            if (CurrentBattery < RequiredBattery)
            {
                CoreHelper.WriteLogEntry(String.Format(" Task {0} requires battery level of at least {1} %! Current battery level: {2} %!",
                    this,
                    RequiredBattery,
                    CurrentBattery));
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            // Reads Event.EventHandle, so Event must be set when the task is formatted, including
            // in the log messages above.
            return String.Format("{0}, {1}, {2} ({3}-{4})", Operation, this.Event,Active?"":"Inactive!", Event.EventHandle, TaskID);
        }

        public static int Compare(ScheduledTask lhs, ScheduledTask rhs)
        {
            // Both unset gives 0, only the left unset gives -1 and only the right unset gives 1;
            // otherwise the next start times are compared. StartTime is recalculated against the
            // current time on each call.
            if (lhs.Event == null || lhs.Event.StartTime == null)
            {
                if (rhs.Event == null || rhs.Event.StartTime == null)
                    return 0;
            }
            if (lhs.Event == null || lhs.Event.StartTime == null)
                return -1;
            if (rhs.Event == null || rhs.Event.StartTime == null)
                return 1;
            return DateTime.Compare(lhs.Event.StartTime.Value, rhs.Event.StartTime.Value);
        }
    }
}
