/*
 * Switches flight mode on or off as a scheduled operation. The target is stored as On or Off,
 * serialized as its enum name and parsed back in CreateInstance. Execute calls
 * Telephony.TurnFlightModeOn or Telephony.TurnFlightModeOff to match the target. Equality and
 * hashing depend only on that target.
 */
using System;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations.OperationUIs;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;
using Microsoft.WindowsMobile.Status;

namespace symenia.Mobile.BeyondScheduler.Core.Objects.Operations
{
    public class OperationFlightMode : OperationBase, IEquatable<OperationFlightMode>
    {
        /// <summary>
        /// Fixed identifier for this operation type, passed to the base constructor.
        /// </summary>
        public static readonly Guid OperationID = new Guid("{46076FEC-0C02-4314-B8C4-4FEDE4C83C80}");

        /// <summary>
        /// Defaults to Off, which is also the result for empty serialized data.
        /// </summary>
        private FMAction _TurnTo = FMAction.Off;

        public OperationFlightMode()
            : base("Turn Flight Mode", "Turn Flight Mode On or Off",OperationFlightMode.OperationID)
        {
        }

        public OperationFlightMode(FMAction action)
            : this()
        {
            TurnTo = action;
        }

        public override string Name
        {
            get
            {
                // Appends the action, giving for example "Turn Flight Mode Off".
                return base.Name + " " + TurnTo.ToString();
            }
        }

        public FMAction TurnTo
        {
            get { return _TurnTo; }
            set { _TurnTo=value; }
        }

        public override string SerializedData
        {
            get
            {
                return TurnTo.ToString();
            }
        }

        public override string Description
        {
            get { return this.Name; }
        }

        public bool Equals(OperationFlightMode operationFlightMode)
        {
            if (operationFlightMode == null) return false;

            // Only the target state takes part in equality.
            return Equals(_TurnTo, operationFlightMode._TurnTo);
        }

        public override void Execute()
        {
            base.Execute();
            // Only On turns flight mode on; every other value turns it off.
            if (TurnTo == FMAction.On)
            {
                Telephony.TurnFlightModeOn();
            }
            else
            {
                Telephony.TurnFlightModeOff();
            }
        }

        public override OperationBase CreateInstance(string serializadData)
        {
            FMAction toAction = FMAction.Off;
            // Null or empty data keeps Off; an unrecognized name makes Enum.Parse throw.
            if (!string.IsNullOrEmpty(serializadData))
            {
                toAction = (FMAction)Enum.Parse(typeof(FMAction), serializadData, true);
            }
            return new OperationFlightMode(toAction);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            return Equals(obj as OperationFlightMode);
        }

        public override int GetHashCode()
        {
            return _TurnTo.GetHashCode();
        }

        public enum FMAction : int
        {
            /// <summary>
            /// The names "On" and "Off" are the serialized form.
            /// </summary>
            On = 0,
            Off
        }

    }
}
