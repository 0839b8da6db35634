/*
 * Declares the notification enums inside the OpenNETCF.Win32.Notify namespace, which Helper.cs
 * imports. Every member has an explicit value, so casting to int always gives the same number
 * whatever the declaration order. That stability matters wherever the values are stored or passed
 * on as integers. Only NotificationAction is a bit-flag set; the others hold exactly one value
 * each.
 */
using System;

namespace OpenNETCF.Win32.Notify
{
    /// <summary>
    /// Specifies the possible attributes of a notification event
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Numbering starts at 1, so default(NotificationType), which is 0, matches no named
        /// member.
        /// </summary>
        Event = 1,
        Time = 2,
        Period = 3,
        ClassicTime = 4,
    }

    /// <summary>
    /// Specifies the possible states of a notification event
    /// </summary>
    public enum NotificationStatus
    {
        /// <summary>
        /// The notification event is completed
        /// </summary>
        Inactive = 0,
        /// <summary>
        /// The system supplies processing time to the event thread
        /// </summary>
        Signalled = 1,
    }

    /// <summary>
    /// Identifies the type of notification on the device
    /// </summary>
    [Flags]
    public enum NotificationAction
    {
        /// <summary>
        /// Cell phone LED
        /// </summary> 
        Led = 1,
        /// <summary>
        /// Members are separate bits and combine with '|'. For example, Led | Vibrate is 3 and Led
        /// | Sound | Repeat is 25.
        /// </summary>
        Vibrate = 2,
        /// <summary>
        /// Dialog box
        /// </summary>
        Dialog = 4,
        /// <summary>
        /// Sound
        /// </summary>
        Sound = 8,
        /// <summary>
        /// Repeat
        /// </summary>
        Repeat = 16,
        /// <summary>
        /// Private
        /// </summary>
        Private = 32,
    }

    /// <summary>
    /// Identifies the type of event
    /// </summary>
    public enum NotificationEvent
    {
        /// <summary>
        /// No notification
        /// </summary>
        None = 0,
        /// <summary>
        /// Time change
        /// </summary>
        TimeChange = 1,
        /// <summary>
        /// Synchronization end
        /// </summary>
        SyncEnd = 2,
        /// <summary>
        /// Device connect to cradle
        /// </summary>
        OnACPower = 3,
        /// <summary>
        /// Disconnect from cradle
        /// </summary>
        OffACPower = 4,
        /// <summary>
        /// Network adapter connected
        /// </summary>
        NetConnect = 5,
        /// <summary>
        /// Network adapter disconnected
        /// </summary>
        NetDisconnect = 6,
        /// <summary>
        /// Object store device change
        /// </summary>
        DeviceChange = 7,
        /// <summary>
        /// Infrared discovered event
        /// </summary>
        IRDiscovered = 8,
        /// <summary>
        /// RS232 receive detected during suspend
        /// </summary>
        RS232Detected = 9,
        /// <summary>
        /// Restore end
        /// </summary>
        RestoreEnd = 10,
        /// <summary>
        /// Wakeup
        /// </summary>
        Wakeup = 11,
        /// <summary>
        /// Time zone change
        /// </summary>
        TimeZoneChange = 12,
        /// <summary>
        /// Machine name change
        /// </summary>
        MachineNameChange = 13,
        /// <summary>
        /// RNDIS function driver detected
        /// </summary>
        RndisFNDetected = 14,
        /// <summary>
        /// Internet proxy change
        /// </summary>
        InternetProxyChange = 15,
    }
}
