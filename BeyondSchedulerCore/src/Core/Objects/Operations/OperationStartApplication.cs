/*
 * Represents a scheduled operation that wakes the device and starts a chosen program, with
 * optional arguments, without waiting for it to finish. The settings round-trip as one string:
 * SerializedData joins path and arguments with '|', and CreateInstance splits that string back
 * into a new instance. The display name comes from the last path segment. ShowConfigurationUI
 * edits the same two values through a modal dialog. Execute runs the base step, raises the power
 * state, and then launches the process, logging through CoreHelper when it cannot start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using symenia.Mobile.BeyondScheduler.Core;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations.OperationUIs;

namespace symenia.Mobile.BeyondScheduler.Core.Objects.Operations
{
    public class OperationStartApplication : OperationBase, IEquatable<OperationStartApplication>
    {
        /// <summary>
        /// Operation's ID
        /// </summary>
        public readonly static Guid OperationID = new Guid("{E091E0B4-D0A5-4826-997B-4B083188FD86}");

        #region Fields
        public string _ApplicationPath = null;
        public string _Arguments = null;

        #endregion
        #region Construction
        public OperationStartApplication()
            : base("Start Application", "Start Application", OperationID)
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Provides the operation serialized data for settings saving purposes.
        /// </summary>
        public override string SerializedData
        {
            // Example: path "\Windows\app.exe" and arguments "-x" give "\Windows\app.exe|-x". Null
            // arguments format as empty, giving "\Windows\app.exe|".
            get { return string.Format("{0}|{1}", ApplicationPath, Arguments); }
        }

        public string ApplicationPath
        {
            get { return _ApplicationPath; }
            set
            {
                // Any path that is not an existing file is stored as null, so an invalid entry
                // clears the previous path instead of keeping it.
                if (!String.IsNullOrEmpty(value) && System.IO.File.Exists(value))
                    _ApplicationPath = value;
                else
                    _ApplicationPath = null;
            }
        }

        public string Arguments
        {
            get { return _Arguments; }
            set { _Arguments = value; }
        }

        public override bool IsConfigurable
        {
            get { return true; }
        }

        public override string Name
        {
            get
            {
                // With path "\Program Files\Foo\foo.exe" this yields "foo.exe", so the name reads
                // "Start 'foo.exe'". Without a usable path the base name is kept.
                string appName = GetApplicationName();
                if(String.IsNullOrEmpty(appName))
                    return base.Name;
                return String.Format("Start '{0}'", appName);
            }
        }
        #endregion

        #region IEquatable<OperationStartApplication> Members

        public bool Equals(OperationStartApplication operation)
        {
            if (operation == null) return false;
            return true;
        }

        #endregion

        #region Public Methods
        public override void Execute()
        {
            base.Execute();

            // Activate Device Power
            CoreHelper.SetDevicePowerState(CoreHelper.PowerState.Unattended);

            // Start the application
            StartApplication();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Start an application
        /// </summary>
        private void StartApplication()
        {
            // Null and empty paths are treated alike, which covers both a cleared setter value and
            // an empty segment loaded by CreateInstance.
            if (String.IsNullOrEmpty(ApplicationPath))
            {
                CoreHelper.WriteLogEntry("Unable to execute " + _Name + " Application path does not exist!");
                return;
            }

            // Start the process and do not wait for it to return.
            Process myProc = new Process();
            try
            {              
                myProc.StartInfo.FileName = ApplicationPath;
                if(!String.IsNullOrEmpty(Arguments))
                    myProc.StartInfo.Arguments = Arguments;
                // Start returns once the process is launched, so Execute does not block on the
                // started program.
                myProc.Start();
            }
            catch (System.ComponentModel.Win32Exception winExcp)
            {
                // Only Win32Exception is caught and logged. Any other exception from Start
                // propagates to the caller of Execute.
                CoreHelper.WriteLogEntry("Unable to execute " + _Name + " Reason: " + winExcp.Message);
            }
        }

        private string GetApplicationName()
        {          
            if (String.IsNullOrEmpty(ApplicationPath))
                return null;
            // A path with no backslash yields null, and Name then falls back to the base name.
            int lastBackSlash = ApplicationPath.LastIndexOf('\\');
            return lastBackSlash >= 0 ? ApplicationPath.Substring(lastBackSlash+1) : null;
        }
        #endregion

        #region Virtual Functions
        /// <summary>
        /// Creates an instance of <c>OperationStartApplication</c> operation with the given data.
        /// <paramref name="serializadData"/> string must be one returned by <see cref="OperationStartApplication.SerializedData"/>
        /// </summary>
        public override OperationBase CreateInstance(string serializadData)
        {
            char[] seps = { '|' };
            // "path|args" splits into two parts. A string with no '|' gives one part, so the
            // arguments stay null.
            string[] appData = serializadData.Split(seps);
            OperationStartApplication operation = new OperationStartApplication();
            // These lines set the backing fields directly, so a loaded path skips the
            // file-existence check in the ApplicationPath setter.
            if(appData.Length > 0)
                operation._ApplicationPath = appData[0];
            if (appData.Length > 1)
                operation._Arguments = appData[1];
            return operation;
        }

        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(this, obj)) return true;
            return Equals(obj as OperationStartApplication);
        }

        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Shows a modal dialog box to configure the current scheduled task.
        /// </summary>
        /// <param name="parentUI"></param>
        public override void ShowConfigurationUI(Control parentUI)
        {
            OperationStartApplicationUI appUI = new OperationStartApplicationUI();

            // Pre-Initialize our UI
            appUI.Application.Text = ApplicationPath != null ? ApplicationPath : String.Empty;
            // Null values become empty text because the text boxes show strings.
            appUI.Arguments.Text = Arguments != null ? Arguments : String.Empty;

            // Present the UI
            if (appUI.ShowDialog() == DialogResult.OK)
            {
                // The values are assigned through the properties, so the setter's file check
                // applies to the entered path. Cancelling leaves both values unchanged.
                ApplicationPath = appUI.Application.Text;
                Arguments = appUI.Arguments.Text;
            }
            appUI.Dispose();
        }
        #endregion
    }
}
