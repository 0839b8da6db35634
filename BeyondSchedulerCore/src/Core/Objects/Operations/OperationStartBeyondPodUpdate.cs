/*
 * Starts a feed update in the BeyondPod application for one category. Execute first puts the
 * device into the UserIdle power state. It then hands the owning task's number and the category to
 * CoreHelper.PostWindowsMessage, addressed by the handler class name. Only when that call returns
 * a negative value is the executable launched directly, with the category and an optional autoexit
 * argument. Settings round-trip as "category|flag|path" through SerializedData and CreateInstance,
 * and the configuration dialog changes only the category.
 */
using System;
using System.Windows.Forms;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations.OperationUIs;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;

namespace symenia.Mobile.BeyondScheduler.Core.Objects.Operations
{
    public class OperationStartBeyondPodUpdate :OperationBase, IEquatable<OperationStartBeyondPodUpdate>
    {
        public static readonly Guid OperationID = new Guid("{ABC76FEC-0C02-4314-B8C4-4FEDE4C83C80}");

        /// <summary>
        /// Window name passed to PostWindowsMessage to reach a running handler.
        /// </summary>
        public const string BeyondPodHandlerWindowName = "###BEYONDPOD_MESSAGE_HANDLER###";
        public const int WM_CUSTOMMSG = 1024;

        /// <summary>
        /// Used until CreateInstance or the dialog replaces it.
        /// </summary>
        private string _CategoryToUpdate = "Favorites";
        /// <summary>
        /// Public field, so writes to it skip the file check in the BeyondPodPath setter; when it
        /// is null, the getter fills it lazily.
        /// </summary>
        public string _BeyondPodPath;
        private bool _LeaveRunning;

        public OperationStartBeyondPodUpdate()
        :base("Start BeyondPod Update", "Start BeyondPod Update", OperationStartBeyondPodUpdate.OperationID)
        {
        }

        public override string SerializedData
        {
            get
            {
                // For example, category "News", LeaveRunning true and no executable found gives
                // "News|1|", because a null path formats as empty.
                return string.Format("{0}|{1}|{2}", _CategoryToUpdate, _LeaveRunning ? "1" : "0", BeyondPodPath);
            }
        }

        public bool LeaveRunning
        {
            get { return _LeaveRunning; }
            set { _LeaveRunning = value; }
        }

        public string CategoryToUpdate
        {
            get { return _CategoryToUpdate; }
            set { _CategoryToUpdate = value; }
        }

        public override bool IsConfigurable
        {
            get
            {
                return true;
            }
        }

        public string BeyondPodPath
        {
            get 
            {
                // Probes the main storage location, then the storage card, then the install folder
                // the programs share; if none of these files exists, the field stays null and is
                // probed again on the next read.
                if (_BeyondPodPath == null)
                {
                    string csPath = @"\Program Files\BeyondPod\BeyondPod.exe";
                    string cardPath= @"\Storage Card\Program Files\BeyondPod\BeyondPod.exe";
                    string installedPath = System.IO.Path.Combine(Configuration.ApplicationInstallPath, "EvviDor.exe");

                    if (System.IO.File.Exists(csPath))
                        _BeyondPodPath = csPath;
                    else if (System.IO.File.Exists(cardPath))
                        _BeyondPodPath = cardPath;
                    else if (System.IO.File.Exists(installedPath))
                        _BeyondPodPath = installedPath;
                }
                return _BeyondPodPath; 
            }
            set 
            {
                // Only an existing file is kept; anything else resets to null, so the next read
                // falls back to probing.
                if (!string.IsNullOrEmpty(value) && System.IO.File.Exists(value))
                    _BeyondPodPath = value; 
                else
                    _BeyondPodPath = null;
            }
        }

        public bool Equals(OperationStartBeyondPodUpdate operationStartBeyondPodUpdate)
        {
            if (operationStartBeyondPodUpdate == null) return false;

            // Any non-null instance counts as equal, whatever its category, flag or path;
            // GetHashCode returning 0 matches this.
            return true;
        }

        public override void Execute()
        {
            base.Execute();
            CoreHelper.SetDevicePowerState(CoreHelper.PowerState.UserIdle);

            // Owner.TaskNumber needs an owning task, which the ScheduledTask.Operation setter
            // assigns; a negative result triggers a direct launch.
            int handle = CoreHelper.PostWindowsMessage(null, BeyondPodHandlerWindowName, WM_CUSTOMMSG, Owner.TaskNumber, CategoryToUpdate);
            if (handle < 0)
                StartBeyondPod();

            
        }

        private void StartBeyondPod()
        {
            // With no executable found, the failure is logged and nothing is started.
            if (string.IsNullOrEmpty(BeyondPodPath))
            {
                CoreHelper.WriteLogEntry("Unable to execute " + _Name + " Application path does not exist!");
                return;
            }
            System.Diagnostics.Process beyondPod=new System.Diagnostics.Process();
            try
            {
                beyondPod.StartInfo.FileName = BeyondPodPath;
                // For example, category "News" with LeaveRunning false gives "\"News\" autoexit";
                // an empty category gives "\"BPALLFEEDS\" autoexit". Quotes are removed from the
                // category so the quoted argument stays whole.
                beyondPod.StartInfo.Arguments = string.Format("\"{0}\" {1}", string.IsNullOrEmpty(_CategoryToUpdate) ? "BPALLFEEDS" : _CategoryToUpdate.Replace("\"", string.Empty), _LeaveRunning ? string.Empty : "autoexit");
                beyondPod.Start();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Only Win32Exception is caught and logged; other exceptions from Start propagate
                // to the caller.
                CoreHelper.WriteLogEntry("Unable to execute " + _Name + " Reason: " + ex.Message);
            }
        }

        public override OperationBase CreateInstance(string serializadData)
        {
            char[] sep={'|'};
            // Split always returns at least one element; data with no separator leaves every
            // default in place, while null data throws.
            string[] data = serializadData.Split(sep);
            OperationStartBeyondPodUpdate beyondPodInstance= new OperationStartBeyondPodUpdate() ;

            // Category and flag are both required before either is read; for example, "News|1"
            // sets the category to News and LeaveRunning to true, and leaves the path to be probed
            // later.
            if (data.Length > 1)
            {
                beyondPodInstance._CategoryToUpdate = data[0];
                beyondPodInstance._LeaveRunning = data[1] == "1";
            }
            if (data.Length > 2)
                beyondPodInstance.BeyondPodPath = data[2];

            return beyondPodInstance;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            return Equals(obj as OperationStartBeyondPodUpdate);
        }

        public override int GetHashCode()
        {
            return 0;
        }

        public override void ShowConfigurationUI(Control parentUI)
        {
            OperationStartBeyondPodUpdateUI selectFeedsUI = new OperationStartBeyondPodUpdateUI();
            selectFeedsUI.SelectedCategory = CategoryToUpdate;
            // Only OK commits the choice; LeaveRunning and the path are not touched by the dialog.
            if (selectFeedsUI.ShowDialog() == DialogResult.OK)
            {
                CategoryToUpdate = selectFeedsUI.SelectedCategory;
            }
            selectFeedsUI.Dispose();
        }
    }
}
