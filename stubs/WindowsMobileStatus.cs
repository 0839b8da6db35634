/*
 * Stand-in for Microsoft.WindowsMobile.Status: the device's status store. The battery is read
 * from battery.txt in the device-state folder (keys strength = BatteryLevel name, state =
 * BatteryState name; a fresh device reads VeryHigh, Normal). The phone radio, the network
 * connections and the owner's e-mail come from status.txt (keys PhoneRadioPresent,
 * ConnectionsCount, OwnerEmail).
 * A SystemState watcher of a phone property reads it from phone.txt (key = the property's name,
 * e.g. PhoneIncomingCall=1 while a call comes in; an integer value is given as an int, a missing
 * key as null), polled every quarter second on the thread that created the watcher, and raises
 * Changed there when the value changes, until the watcher is disposed.
 */
using System;
using System.Windows.Forms;
using DeviceStubs;

namespace Microsoft.WindowsMobile.Status
{
    public enum BatteryLevel
    {
        VeryLow = 0,
        Low = 21,
        Medium = 41,
        High = 61,
        VeryHigh = 81
    }

    [Flags]
    public enum BatteryState
    {
        Normal = 0,
        NotPresent = 1,
        Charging = 2,
        Low = 4,
        Critical = 8
    }

    public enum SystemProperty
    {
        PhoneIncomingCall,
        PhoneCallerId
    }

    public class ChangeEventArgs : EventArgs
    {
        private readonly object _NewValue;

        public ChangeEventArgs(object newValue)
        {
            _NewValue = newValue;
        }

        public object NewValue
        {
            get { return _NewValue; }
        }
    }

    public delegate void ChangeEventHandler(object sender, ChangeEventArgs args);

    public class SystemState : IDisposable
    {
        private readonly SystemProperty _Property;
        private readonly Timer _Poll = new Timer();
        private string _Value;

        public event ChangeEventHandler Changed;

        public SystemState(SystemProperty property)
        {
            _Property = property;
            _Value = DeviceState.Get("phone.txt", property.ToString(), null);
            _Poll.Interval = 250;
            _Poll.Tick += delegate
                          {
                              string value = DeviceState.Get("phone.txt", _Property.ToString(), null);
                              if (value == _Value)
                                  return;
                              _Value = value;
                              int number;
                              if (Changed != null)
                                  Changed(this, new ChangeEventArgs(value != null && int.TryParse(value, out number) ? (object)number : value));
                          };
            _Poll.Enabled = true;
        }

        public SystemProperty Property
        {
            get { return _Property; }
        }

        public void Dispose()
        {
            _Poll.Dispose();
        }

        public static BatteryLevel PowerBatteryStrength
        {
            get { return (BatteryLevel)Enum.Parse(typeof(BatteryLevel), DeviceState.Get("battery.txt", "strength", "VeryHigh"), true); }
        }

        public static BatteryState PowerBatteryState
        {
            get { return (BatteryState)Enum.Parse(typeof(BatteryState), DeviceState.Get("battery.txt", "state", "Normal"), true); }
        }

        /// <summary>
        /// The device's live network connections: ConnectionsCount in status.txt, 1 unless set.
        /// </summary>
        public static int ConnectionsCount
        {
            get { return int.Parse(DeviceState.Get("status.txt", "ConnectionsCount", "1")); }
        }

        public static bool PhoneRadioPresent
        {
            get { return DeviceState.Get("status.txt", "PhoneRadioPresent", "true") == "true"; }
        }

        public static string OwnerEmail
        {
            get { return DeviceState.Get("status.txt", "OwnerEmail", string.Empty); }
        }
    }
}
