/*
 * Pauses playback when the phone reports an incoming call and resumes it when the call ends, but
 * only if this class did the pausing. On devices with a phone radio, StartMonitoring creates
 * SystemState watchers for the incoming-call and caller-ID properties and routes both to
 * PhoneStateChanged. StopMonitoring unhooks and disposes them. The m_CallActivelyPaused flag
 * carries state from the call-start notification to the call-end notification.
 */
using System.Collections;
using Microsoft.WindowsMobile.Status;
using symenia.Mobile.EvviDor.FeedCore;

namespace symenia.Mobile.EvviDor.Objects
{
    internal class NotificationManager
    {
        /// <summary>
        /// True only between a pause made here and the matching resume, so a track that was not
        /// playing when the call came in stays stopped after it.
        /// </summary>
        bool m_CallActivelyPaused; 
        readonly ArrayList m_Notifications = new ArrayList();
        private void PhoneStateChanged(object sender, ChangeEventArgs args)
        {
            var state = (SystemState) sender;
            string msg = "Event: " + state.Property + ", Value:";
            if (args.NewValue == null) msg += "Null";
            else
            {
                msg += args.NewValue;
            }
            CoreHelper.WriteTraceEntry(msg);

            // A positive integer on either property counts as a call in progress. If nothing is
            // playing at that moment the flag is cleared.
            if (args.NewValue != null && args.NewValue is int && (int) args.NewValue > 0)
            {
                if (state.Property == SystemProperty.PhoneIncomingCall || state.Property == SystemProperty.PhoneCallerId)
                {
                    if (ViewManager.MediaPlayer.IsPlaying)
                    {
                        CoreHelper.WriteTraceEntry("Incoming call, Found Plying! Paused.");
                        CommandManager.CmdPause();
                        m_CallActivelyPaused = true;
                    }
                    else
                    {
                        m_CallActivelyPaused = false;
                    }
                }
            }
            // Only the incoming-call property ends a call, when its value is null or 0. Clearing
            // the flag after resuming stops a second end notification from starting play again.
            if (state.Property == SystemProperty.PhoneIncomingCall)
            {
                if (args.NewValue == null || (args.NewValue is int && (int) args.NewValue == 0))
                {
                    if (m_CallActivelyPaused)
                    {
                        CommandManager.CmdPlay();
                        CoreHelper.WriteTraceEntry("Finished! Resuming play...");
                        m_CallActivelyPaused = false;
                    }
                }
            }
           
        }

        public void StopMonitoring()
        {
            foreach (SystemState watcher in m_Notifications)
            {
                watcher.Changed -= PhoneStateChanged;
                watcher.Dispose();
            }
            m_Notifications.Clear();
        }

        public void StartMonitoring()
        {


            if (IsPhoneDevice)
            {
                // Stopping first means a repeated StartMonitoring call does not leave two sets of
                // watchers running.
                StopMonitoring();
                m_Notifications.Add(new SystemState(SystemProperty.PhoneIncomingCall));
                m_Notifications.Add (new SystemState(SystemProperty.PhoneCallerId));
                foreach (SystemState watcher in m_Notifications)
                {
                    watcher.Changed += PhoneStateChanged;
                }
            }
        }


        public bool IsPhoneDevice{
                                     get {return SystemState.PhoneRadioPresent;}
                                 }

    }
}
