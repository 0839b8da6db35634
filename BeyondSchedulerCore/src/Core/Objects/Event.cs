/*
 * Describes when a task fires: a time of day (hour and minute), a recurrence step of period times
 * interval, and the program to wake. StartTime starts from the stored date and time, then adds
 * whole steps until the result is later than now, giving the next occurrence.
 * GetNotificationTrigger turns that time into an OpenNETCF time trigger whose argument is the task
 * ID. EventHandle records a registered notification, and a positive value means it exists on the
 * device.
 */
using System;
using OpenNETCF.Win32.Notify;

namespace symenia.Mobile.BeyondScheduler.Core.Objects
{
    public class Event 
    {
        private DateTime? _ActualStartTime;
        private string _ApplicationPath;
        protected int _EventHandle;
        protected string _EventID;
        private int _RecurrenceInterval;
        private DateTime? _StartTime;

        /// <summary>
        /// Default step of one day, used when the ID-only constructor is used.
        /// </summary>
        private TimeSpan _RecurrencePeriod = new TimeSpan(1, 0, 0, 0);

        /// <summary>
        /// Stores startTime as given, seconds included; the UnadjustedStartTime getter later drops
        /// them.
        /// </summary>
        public Event(DateTime? startTime, int interval, TimeSpan recurrencePeriod)
        {
            _RecurrenceInterval = interval;
            _RecurrencePeriod = recurrencePeriod;
            _StartTime = startTime;
        }

        /// <summary>
        /// No start time and an interval of 0, so StartTime stays null until one is set.
        /// </summary>
        public Event(string eventID)
        {
            _EventID = eventID;
        }

        public string EventID
        {
            get
            {
                return _EventID;
            }
        }

        public int EventHandle
        {
            get
            {
                return _EventHandle;
            }
            set
            {
                _EventHandle = value;
            }
        }

        public bool ExistOnDevice
        {
            get
            {
                // Zero or a negative handle means no notification is registered.
                return EventHandle > 0;
            }
        }

        public string ApplicationPath
        {
            get
            {
                // Falls back to the runner executable's path; the trigger needs a non-empty path.
                if (_ApplicationPath == null)
                    _ApplicationPath = Core.Configuration.SheduleRunnerPath;

                return _ApplicationPath;
            }
            set
            {
                _ApplicationPath = value;
            }
        }

        public int RecurrenceInterval
        {
            get
            {
                return _RecurrenceInterval;
            }
            set
            {
                _RecurrenceInterval = value;
            }
        }

        public DateTime? StartTime
        {
            get
            {
                DateTime? next = UnadjustedStartTime;

                // Step = period × interval; for example, a period of 1 day with interval 2 gives 2
                // days.
                TimeSpan step = new TimeSpan(_RecurrencePeriod.Ticks * RecurrenceInterval);

                // For example, stored 07:30, now 09:00 and a 1-day step give tomorrow at 07:30. A
                // null time or a step of zero or less skips the loop, so the result can be today's
                // time even when it has passed.
                while (step.TotalSeconds > 0 && next <= DateTime.Now)
                {
                    next = next + step;
                }
                return next;
            }
        }

        public DateTime? UnadjustedStartTime
        {
            set
            {
                if (value != null)
                {
                    // Keeps only the date, hour and minute; seconds and smaller parts are zeroed.
                    _StartTime = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day, value.Value.Hour,
                                              value.Value.Minute, 0);
                }
                else
                {
                    _StartTime = null;
                }
            }
            get
            {
                if (_StartTime == null)
                    return _StartTime;

                // Rewrites the stored field itself, so seconds and smaller parts are zeroed; the
                // stored date stays, as the anchor of the steps.
                _StartTime = new DateTime(_StartTime.Value.Year, _StartTime.Value.Month, _StartTime.Value.Day, _StartTime.Value.Hour, _StartTime.Value.Minute, 0);

                return _StartTime;
            }
        }

        public DateTime? ActualStartTime
        {
            get
            {
                return _ActualStartTime;
            }
            set
            {
                _ActualStartTime = value;
            }
        }

        public TimeSpan RecurrencePeriod
        {
            get
            {
                return _RecurrencePeriod;
            }
            set
            {
                _RecurrencePeriod = value;
            }
        }

        public bool OccursInTheFuture
        {
            get
            {
                // A null StartTime compares as false.
                return StartTime > DateTime.Now;
            }
        }

        public bool IsFor(string application)
        {
            return false;
        }

        #region GetNotificationTrigger
        public UserNotificationTrigger GetNotificationTrigger(string id)
        {
            // Returns no trigger when there is no next time, or when it is not after now, which
            // can happen with a non-positive step.
            if (StartTime==null || StartTime <= DateTime.Now)
                return null;

            if (string.IsNullOrEmpty(ApplicationPath))
                throw new ArgumentException("ApplicationPath can't be empty");

            UserNotificationTrigger ut = new UserNotificationTrigger();
            ut.Application = ApplicationPath;
            // Passes the caller's ID as the argument to the woken program.
            ut.Arguments = id;
            ut.Type = NotificationType.Time;
            ut.StartTime = StartTime.Value;


            return ut;
        }
        #endregion


        public override string ToString()
        {
            // Shows the next start time with the month abbreviation and day, or "Not Set" when
            // there is none.
            return string.Format("Start: {0} ", StartTime.HasValue ? StartTime.Value.ToString("h:mm:ss tt on MMM dd") : "Not Set");
        }
    }
}
