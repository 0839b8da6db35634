using System;
using System.Diagnostics;

namespace symenia.Mobile.EvviDor.FeedCore.Helpers
{
    /// <summary>
    /// The program's own process and its other instances.
    /// </summary>
    public static class ProcessHelper
    {
        public static Process MyProcess
        {
            get { return Process.GetCurrentProcess(); }
        }

        /// <summary>
        /// Ends the other running instances of this program (same process name, other id).
        /// </summary>
        public static void KilExistingInstances()
        {
            Process me = MyProcess;
            foreach (Process p in Process.GetProcessesByName(me.ProcessName))
            {
                if (p.Id == me.Id)
                    continue;
                try
                {
                    p.Kill();
                }
                catch (Exception ex)
                {
                    CoreHelper.WriteLogEntry("Unable to end the running instance " + p.Id + "! " + ex.Message);
                }
            }
        }
    }
}
