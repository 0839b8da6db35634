/*
 * The base of every scheduled operation: a name, a description and the Guid of the operation's
 * type, under which a task's operation is saved and rebuilt. A subclass overrides what it needs:
 * SerializedData and CreateInstance round-trip its settings, Execute does its work after the
 * base has logged it, and IsConfigurable with ShowConfigurationUI let the user set it up.
 */
using System;
using System.Windows.Forms;

namespace symenia.Mobile.BeyondScheduler.Core.Objects.Operations
{
    public class OperationBase
    {
        protected string _Name;
        protected string _Description;
        private readonly Guid _OperationTypeID;
        private ScheduledTask _Owner;

        public OperationBase(string name, string description, Guid id)
        {
            _Name = name;
            _Description = description;
            _OperationTypeID = id;
        }

        public virtual string Name
        {
            get { return _Name; }
        }

        public virtual string Description
        {
            get { return _Description; }
        }

        /// <summary>
        /// The Guid of the operation's type (each subclass's static OperationID).
        /// </summary>
        public Guid OperationTypeID
        {
            get { return _OperationTypeID; }
        }

        public virtual string SerializedData
        {
            get { return string.Empty; }
        }

        public virtual bool IsConfigurable
        {
            get { return false; }
        }

        /// <summary>
        /// The task this operation belongs to; set by ScheduledTask.Operation.
        /// </summary>
        public ScheduledTask Owner
        {
            get { return _Owner; }
            set { _Owner = value; }
        }

        public virtual void Execute()
        {
            CoreHelper.WriteLogEntry("Executing: " + Name);
        }

        /// <summary>
        /// Builds a new operation of this type from data that SerializedData returned.
        /// </summary>
        public virtual OperationBase CreateInstance(string serializadData)
        {
            return (OperationBase)Activator.CreateInstance(GetType());
        }

        public virtual void ShowConfigurationUI(Control parentUI)
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
