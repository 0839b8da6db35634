/*
 * Powers a device up or down when a scheduled task runs, depending on a stored On/Off target. The
 * target is serialized as its enum name and rebuilt by CreateInstance. Execute reads the value
 * names under the registry Power\State key and picks the first name that contains the first subkey
 * name under Power\State\Suspend. It then notifies and sets that device's power to D0 for On or D4
 * for Off. Equality and hashing depend only on the target state.
 */
using System;
using System.Runtime.InteropServices;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations.OperationUIs;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;
using Microsoft.Win32;

namespace symenia.Mobile.BeyondScheduler.Core.Objects.Operations
{
    public class OperationWiFi : OperationBase, IEquatable<OperationWiFi>
    {
        /// <summary>
        /// Fixed identifier for this operation type, passed to the base constructor.
        /// </summary>
        public static readonly Guid OperationID = new Guid("{C1E069B3-2CDC-4b89-BC53-0FDE734D61B9}");
        [DllImport("coredll",EntryPoint="SetDevicePower")]
        static extern Int32 SetDevicePower(string pvDevice, Int32 Flags, PowerState state);
        [DllImport("coredll", EntryPoint = "DevicePowerNotify")]
        static extern Int32 DevicePowerNotify(string name, PowerState state, Int32 flags);

        /// <summary>
        /// Defaults to Off, so an instance built without an action, or from empty data, switches
        /// the device off.
        /// </summary>
        private WiFiAction _TurnTo = WiFiAction.Off;

        public OperationWiFi()
            : base("Turn WiFi", "Turn WiFi On or Off", OperationWiFi.OperationID)
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the base name, description and ID are
        /// set before the action is stored.
        /// </summary>
        public OperationWiFi(WiFiAction action)
            : this()
        {
            TurnTo = action;
        }

        public override string Name
        {
            get
            {
                // Appends the action name, giving for example "Turn WiFi On"; Description returns
                // the same text.
                return base.Name + " " + TurnTo.ToString();
            }
        }

        public WiFiAction TurnTo
        {
            get { return _TurnTo; }
            set { _TurnTo=value; }
        }

        public override string SerializedData
        {
            get
            {
                // Writes "On" or "Off", which CreateInstance parses back case-insensitively.
                return TurnTo.ToString();
            }
        }

        public override string Description
        {
            get { return this.Name; }
        }

        public bool Equals(OperationWiFi operationWiFi)
        {
            if (operationWiFi == null) return false;

            // Compares only the target state, so two instances with the same action are equal
            // whatever their base fields hold.
            return Equals(_TurnTo, operationWiFi._TurnTo);
        }

        public override void Execute()
        {
            base.Execute();
            // Any value other than Off, which means On for this enum, powers the device up.
            if (TurnTo == WiFiAction.Off)
                WifiOff();
            else
                WifiOn();
        }

        public override OperationBase CreateInstance(string serializadData)
        {
            WiFiAction toAction = WiFiAction.Off;
            // Null or empty data keeps the Off default; a name that is not in the enum makes
            // Enum.Parse throw.
            if (!string.IsNullOrEmpty(serializadData))
            {
                toAction = (WiFiAction)Enum.Parse(typeof(WiFiAction), serializadData, true);
            }
            return new OperationWiFi(toAction);
        }

        public void WifiOn()
        {
            string[] adapterNames = getWirelessAdapterNameThroughRegistry();

            string firstKey = getRegistryKey();

            // Stops at the first matching name, so at most one device changes state; when no name
            // matches, nothing is changed.
            foreach (string adapterName in adapterNames)
            {
                if (adapterName.IndexOf(firstKey) != -1)
                {
                    // Sends the power notification before setting the power state, both with D0,
                    // the full-power state.
                    DevicePowerNotify(adapterName, PowerState.D0, 1);
                    SetDevicePower(adapterName, 1, PowerState.D0);
                    break;
                }
            }
        }

        public void WifiOff()
        {
            string[] adapterNames = getWirelessAdapterNameThroughRegistry();

            string firstKey = getRegistryKey();

            foreach (string adapterName in adapterNames)
            {
                if (adapterName.IndexOf(firstKey) != -1)
                {
                    // Uses the same order as WifiOn, but with D4, the off state.
                    DevicePowerNotify(adapterName, PowerState.D4, 1);
                    SetDevicePower(adapterName, 1, PowerState.D4);
                    break;
                }
            }
        }

        private string getRegistryKey()
        {
            RegistryKey localMachine = Registry.LocalMachine;
            string[] suspendKeyNames;
            using (RegistryKey suspendKey = localMachine.OpenSubKey(@"System\CurrentControlSet\Control\Power\State\Suspend"))
                suspendKeyNames = suspendKey.GetSubKeyNames();
            // Takes the first subkey name in the order the registry returns them and uses it as
            // the text to match against device names.
            return suspendKeyNames[0];
        }

        private string[] getWirelessAdapterNameThroughRegistry()
        {
            RegistryKey localMachine = Registry.LocalMachine;
            // Returns value names, not subkey names, of the State key; each one is treated as a
            // candidate device name.
            using (RegistryKey stateKey = localMachine.OpenSubKey(@"System\CurrentControlSet\Control\Power\State"))
                return stateKey.GetValueNames();
        }

        public override bool Equals(object obj)
        {
            // A reference match returns at once; otherwise null or another type becomes null
            // through "as", and the typed Equals returns false.
            if (ReferenceEquals(this, obj))
                return true;

            return Equals(obj as OperationWiFi);
        }

        public override int GetHashCode()
        {
            // Hashes only the target state, consistent with Equals.
            return _TurnTo.GetHashCode();
        }

        #region - Nested Type: PowerState -

        /// <summary>
        /// Device power levels passed to the native calls; after the -1 entry, the values count up
        /// from D0 = 0.
        /// </summary>
        private enum PowerState
        {
            PwrDeviceUnspecified = -1,
            D0,
            D1,
            D2,
            D3,
            D4,
            PwrDeviceMaximum
        } ;
        #endregion

        /// <summary>
        /// On is 0 and Off is 1; the names themselves are the serialized form.
        /// </summary>
        public enum WiFiAction:int
        {
            On=0,
            Off
        }

    }
}
