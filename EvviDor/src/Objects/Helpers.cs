/*
 * Shared static helpers for the player screens. ScheduledUpdateTasks queries the task repository
 * for update tasks and, when there are none, registers an inactive default before querying again.
 * FirstScheduledUpdateTask and GetScheduledUpdateCategoryForTaskNumber build on it, so reading
 * either may create that task. Other members wrap native coredll.dll calls, map number keys to
 * letters, tidy files after install, scale colours, and scroll a form so the focused control stays
 * above the on-screen keyboard. The nested enums and delegates define the view and media event
 * vocabulary that other screens use.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Microsoft.WindowsMobile.Status;

using symenia.Mobile.BeyondScheduler.Core;
using symenia.Mobile.BeyondScheduler.Core.Objects;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.UiCore.GDI;

namespace symenia.Mobile.EvviDor.Objects
{
    /// <summary>
    /// Helpers.
    /// </summary>
    public class Helpers
    {
       

       #region PInvoke



        [DllImport("coredll.dll")]
        public static extern int GetSystemMetrics(int index);


        [DllImport("coredll.dll")]
        public static extern int GetAsyncKeyState(int vkey);

        #endregion

        #region Sound Notifications
        /// <summary>
        /// Play a sound according to the Windows "Warning" sound
        /// </summary>
        [DllImport("Coredll.dll")]
        private static extern void MessageBeep(int Flags);

        #endregion

        #region Public Declarations


        public enum PlayerSkinOrientation
        {
            Portrait,
            Landscape,
            Unknown,
        }

        
        public enum MediaEventInfo
        {
            MediaEnded,
            StreamPositionChanged,
            PlayError,
            Playing,
            Paused,
            Stopped
        }


        public enum NavHintArrows
        {
            Left,
            Right,
            Both
        }


        public enum MoveDirection
        {
            Forward,
            Back
        }

        #region Feed Management


        public enum ViewNames
        {
           Categories,
            Feeds,
            Tracks,
            Player,
            FeedContent,
            WebBrowser
            
        }


        public enum RadioMode
        {
            Off,
            On,
            Discoverable
        }



        public enum NavigationDirection
        {
            Forward,
            Back,
            Up,
            Down

        }

        #endregion

        #region Event Delegates
        #region Feed Management Events
        public delegate void TrackStateChangedEvent(object sender, Track i_track);
        public delegate void TrackSelectedEvent(Track aTrack);
        public delegate void CategorySelectedEvent(FeedCategory aCategory);
        public delegate void FeedChangedEvent(Feed aFeed);
        public delegate void FeedSelectedEvent(Feed aFeed, FeedViewType i_view);
        public delegate void ActiveViewChangedEvent(object sender, ViewNames i_view);


        public delegate void NavigationEvent(object sender, NavigationDirection i_direction);



        public delegate void TrackPlayStateChagedEvent(Track track, MediaEventInfo info); 

        #endregion
        #endregion

        #endregion

        /// <summary>
        /// Always takes element 0 and relies on ScheduledUpdateTasks registering a default task
        /// whenever the list is empty.
        /// </summary>
        public static ScheduledTask FirstScheduledUpdateTask
        { 
            get { return ScheduledUpdateTasks[0];}
           
        }


        public static ScheduledTaskList ScheduledUpdateTasks
        {
            get
            {
                ScheduledTaskList tasks = TaskRepository.GetTasksByOperationType(typeof(OperationStartBeyondPodUpdate));
                // With no update task, builds one starting today at 06:00 with 1 and a one-day
                // TimeSpan. It records the executing assembly's CodeBase and the all-feeds
                // category, is inactive and requires at least BatteryLevel.Low. After registering
                // it, the repository is queried again so the caller gets the list that includes
                // the new task.
                if (tasks.Count == 0)
                {
                    //
                    // Schedule empty! lets Register our first task..
                    //
                    Event evnt = new Event(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 6, 0, 0), 1, new TimeSpan(1, 0, 0, 0));
                    // CodeBase is a file URI on the desktop framework: the operation keeps the file's path.
                    var op = new OperationStartBeyondPodUpdate
                                                        {
                            BeyondPodPath = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath,
                            CategoryToUpdate = CategoryManager.AllFeeds.Value,
                                                        };

                    var task = new ScheduledTask(evnt, op)
                                                           {
                        Active = false,
                        MinBatteryLevelRequired = BatteryLevel.Low,
                                                           };
                    TaskRepository.RegisterTask(task);
                }

                return TaskRepository.GetTasksByOperationType(typeof(OperationStartBeyondPodUpdate));
            }

        }




        /// <summary>
        /// Falls back to the first update task when the lookup by number returns null. An empty
        /// stored category means all feeds: "" returns CategoryManager.AllFeeds without a lookup.
        /// </summary>
        public static FeedCategory GetScheduledUpdateCategoryForTaskNumber(int taskNumber)
        {
            ScheduledTask task = TaskRepository.GetTaskById(TaskRepository.GetTaskIDFromNumber(taskNumber)) ?? FirstScheduledUpdateTask;

            string cat = ((OperationStartBeyondPodUpdate)task.Operation).CategoryToUpdate;
            if (cat != string.Empty)
            {
                return CategoryManager.GetCategoryByValue(cat);
            }
            return CategoryManager.AllFeeds;
        }

        
         
        /// <summary>
        /// Beep and BeepAsterisk are thin wrappers over MessageBeep that differ only in the flag
        /// value passed.
        /// </summary>
        public static void Beep()
        {
            MessageBeep(0x00000020);
        }


        public static void BeepAsterisk()
        {
            MessageBeep(0x00000040);
        }


        /// <summary>
        /// Maps the digits 1 to 9 in groups of three: 1, 2, 3 give w, e, r; 4, 5, 6 give s, d, f;
        /// 7, 8, 9 give x, c, v. Any other character, including '0', returns a space.
        /// </summary>
        public static char GetAlternativeKey(char keyChar)
        {
            switch (keyChar)
            {
                case '1':
                    return 'w';

                case '2':
                    return 'e';

                case '3':
                    return 'r';

                case '4':
                    return 's';

                case '5':
                    return 'd';

                case '6':
                    return 'f';

                case '7':
                    return 'x';

                case '8':
                    return 'c';

                case '9':
                    return 'v';
                default:
                    return ' ';
            }
        }

        /// <summary>
        /// Performs post install processing
        /// </summary>
        public static void DoPostInstalProcessing()
        {
            // Equal install and fallback paths mean the real install path was not determined. The
            // method shows a message and skips all cleanup.
            if (string.Compare(FeedCore.Configuration.ApplicationInstallPath,FeedCore.Configuration.FallBackInstallPath)==0)
            {
                MessageBox.Show("Unable to determine the default BeyondPod Install Location!\nSoft reset of the device may fix this problem!", "Fatal Error!",MessageBoxButtons.OK, MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
                return ;
            }


            //
            // rename the file
            //
            string oldTrackstateFile = Path.Combine(FeedCore.Configuration.ApplicationInstallPath, "TrackState.xml.copy");
            // Turns "TrackState.xml.copy" into "TrackState.xml" in the same folder.
            string newTrackstateFile = oldTrackstateFile.Replace(".xml.copy", ".xml");

            // If both files exist, the existing TrackState.xml is kept and the copy is deleted. If
            // only the copy exists, it becomes TrackState.xml. If there is no copy, nothing
            // changes.
            if (File.Exists( newTrackstateFile) && File.Exists( oldTrackstateFile))
            {
                File.Delete(oldTrackstateFile);
            }
            else if (File.Exists( oldTrackstateFile) && !File.Exists(newTrackstateFile))
            {
                File.Move(oldTrackstateFile, newTrackstateFile);
            }

            // Switches the document extension only when it has not already been switched and the
            // .htm mapping check fails, so later runs leave it alone.
            if (!FeedCore.Configuration.IsUsingAlternateDocumentFileExtension && !FeedCore.Configuration.IsHtmExtensionMappedCorrectly)
            {
                FeedCore.Configuration.SwitchToAlternativeDocumentExtension();
            }
            
        }


        public static int SystemScrollbarWidth
        {
            get { return GetSystemMetrics(2); }
        }


        #region Color Management
        /// <summary>
        /// Changes the intensity of each color component by the given factor
        /// </summary>
        /// <param name="color"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static Color ChangeColorIntensity(Color color,double factor)
        {
            // FromArgb with three components gives an opaque colour, so any alpha in color is
            // dropped. Example: a factor of 1.5 on (200, 100, 10) gives (255, 150, 15).
            return Color.FromArgb(ChangeValueIntensity(color.R,factor),ChangeValueIntensity(color.G,factor),ChangeValueIntensity(color.B,factor));
        }
        #endregion

        public static void NotifyOutOfMemory(Exception ex)
        {
            // A null exception still shows the message; only the log entry is skipped.
            if (ex != null)
            {
                FeedCore.CoreHelper.WriteLogEntry("!!! OUT OF MEMORY EXCEPTION !!!\n" + ex.StackTrace + "\n\n");
            }
            UiCore.MessageBoxEx.Show("There is not enough program memory to run BeyondPod. Please close some of the running applications!", "Insufficient Memory!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            
        }

        public static void EnableFormCutCopyPaste(Form form)
        {
            // Does nothing on smartphones. Elsewhere, after SHInitExtraControls, it creates a
            // zero-sized WC_SIPPREF child window under the form's handle.
            if (UiCore.PlatformDetection.IsSmartphone()) return;

            Win32.SHInitExtraControls();
            Win32.CreateWindowEx(0, Win32.WC_SIPPREF, "", Win32.WS.WS_CHILD, 0, 0, 0, 0, form.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }


        /// <summary>
        /// Gets the currently focused child control
        /// </summary>
        /// <param name="parent">container control</param>
        /// <returns>the currently focused child control or null</returns>
        public static Control GetFocusedControl(Control parent)
        {
            // Depth-first search: the parent itself comes first, then each child subtree in
            // Controls order. Returns the first focused control found, or null.
            if (parent.Focused)
            {
                return parent;
            }
            foreach (Control c in parent.Controls)
            {
                Control child = GetFocusedControl(c);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Ensures the active control is not hidden by the SIP
        /// </summary>
        public static void EnsureSIPDoesNotOverlapActiveControl(Form form, int visibleHeight)
        {
            Control activeControl = GetFocusedControl(form);
            if (activeControl == null) return;

            // Bottom is relative to the control's parent, so for a control inside a container the
            // container's Y is added, and only the immediate parent's offset counts. Example:
            // Bottom 150 in a panel at Y 40 with visibleHeight 160 gives an overlap of 30.
            int overlapHeight = activeControl.Bottom + (activeControl.Parent == form ? 0 : activeControl.Parent.Location.Y) - visibleHeight;
            if (overlapHeight>0)
            {
                // AutoScrollPosition reads back as negative offsets but is set with positive ones,
                // hence the sign flip. A current value of -20 and an overlap of 30 set the offset
                // to 50.
                form.AutoScrollPosition = new Point(form.AutoScrollPosition.X, form.AutoScrollPosition.Y * -1 + overlapHeight);
            }
        }

        #region Implementation

        /// <summary>
        /// Scales one channel and clamps the result at 255. The cast truncates, so 100 × 0.333
        /// gives 33.
        /// </summary>
        private static int ChangeValueIntensity(int val,double factor)
        {
            double scaled = val;
            scaled *= factor;
            if (scaled > 255) scaled = 255;

            return (int) scaled;

        }
        
        

        #endregion
    }
}
