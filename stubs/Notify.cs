/*
 * Stand-in for OpenNETCF.Win32.Notify: the device's table of user notifications. Compiled into
 * the scheduler core beside its Enums.cs. A notification set here is kept in notifications.txt
 * in the device-state folder as "handle=type|start time|application|arguments", the application's
 * path with this platform's separator so it can be run as written (the last handle
 * given out in notifications.txt.last, so no handle is given twice). What the device
 * does at that time, start the application with the arguments, is done by hand with the runner
 * (see README).
 */
using System;
using System.Globalization;
using DeviceStubs;

namespace OpenNETCF.Win32.Notify
{
    public class UserNotificationTrigger
    {
        private string _Application;
        private string _Arguments;
        private NotificationType _Type;
        private DateTime _StartTime;

        public string Application
        {
            get { return _Application; }
            set { _Application = value; }
        }

        public string Arguments
        {
            get { return _Arguments; }
            set { _Arguments = value; }
        }

        public NotificationType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public DateTime StartTime
        {
            get { return _StartTime; }
            set { _StartTime = value; }
        }
    }

    public static class Notify
    {
        private const string TableFile = "notifications.txt";

        /// <summary>
        /// Registers the trigger and returns its handle (positive), as the device does.
        /// </summary>
        public static int SetUserNotification(UserNotificationTrigger trigger)
        {
            int handle = int.Parse(DeviceState.Get(TableFile + ".last", "handle", "0")) + 1;
            DeviceState.Set(TableFile + ".last", "handle", handle.ToString());
            DeviceState.Set(TableFile, handle.ToString(), string.Format("{0}|{1}|{2}|{3}",
                trigger.Type, trigger.StartTime.ToString("s", CultureInfo.InvariantCulture), trigger.Application.Replace('\\', System.IO.Path.DirectorySeparatorChar), trigger.Arguments));
            return handle;
        }

        /// <summary>
        /// Removes the notification; false when the handle is not in the table.
        /// </summary>
        public static bool ClearUserNotification(int handle)
        {
            if (DeviceState.Get(TableFile, handle.ToString(), null) == null)
                return false;
            DeviceState.Set(TableFile, handle.ToString(), null);
            return true;
        }
    }
}
