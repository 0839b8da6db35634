/*
 * Provides static, stateless wrappers around native device calls for the scheduler. It sets the
 * system power state, reads and sets the Bluetooth radio mode, finds a window and posts a message
 * to it, reports managed memory use, and appends timestamped lines to the configured log file.
 * Each call stands alone, with no shared state and no required call order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using OpenNETCF.Win32.Notify;
using Microsoft.WindowsMobile.Status;
using Microsoft.WindowsCE.Forms;

namespace symenia.Mobile.BeyondScheduler.Core
{
    public class CoreHelper
    {
        /// <summary>
        /// The numbers are sent as the StateFlags argument of SetSystemPowerState. Each member is a
        /// distinct bit.
        /// </summary>
        public enum PowerState
        {
            On = 0x00010000,
            Off = 0x00020000,
            Unattended = 0x00400000,
            UserIdle = 0x01000000,
            Suspend = 0x00200000,
            BackLightOn = 0x02000000
        }

        /// <summary>
        /// Passed to BthSetMode and filled by BthGetMode as the radio mode value.
        /// </summary>
        public enum RadioMode
        {
            Off = 0,
            On = 1,
            Discoverable = 2
        }

        #region DllImports BthUtil
        //SetMode Detail: http://msdn.microsoft.com/en-us/AA922232
        [DllImport("BthUtil.dll")]
        public static extern int BthSetMode(RadioMode dwMode);
        //GetMode Detail: http://msdn.microsoft.com/en-us/AA922238
        [DllImport("BthUtil.dll")]
        public static extern int BthGetMode(ref RadioMode dwMode);
        #endregion

        #region DllImports CoreDll
        //GetSystemPowerState Detail: http://msdn.microsoft.com/en-US/library/aa932498.aspx
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int GetSystemPowerState(string pBuffer, int Length, int pFlags);
        //SetSystemPowerState Detail: http://msdn.microsoft.com/en-US/library/aa922248.aspx
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);
        //Find Window
        [DllImport("coredll.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        #endregion

        #region Public Methods
        /// <summary>
        /// Return Memory Usage as string in Kb
        /// </summary>
        /// <returns>Memory Usage as string in Kb</returns>
        public static string GetTotalMemoryUsedAsString()
        {
            // Passing true forces a collection before measuring, so the call can be slow. Integer
            // division truncates, so 2,000,000 bytes reports "1953 K".
            long mem = GC.GetTotalMemory(true);
            return ((mem / 1024) + " K");
        }

        /// <summary>
        /// Writes a log entry in the log file.
        /// </summary>
        /// <param name="i_entry">entry to write</param>
        public static void WriteLogEntry(string i_entry)	
        {
            StreamWriter sw = null;
            // The file is opened, appended to and closed on every call. All exceptions are
            // swallowed, so a logging failure never reaches the caller.
            try
            {
                sw = File.AppendText(Configuration.LogFilePath);
                // DateTime.Now is formatted with the current culture's default date and time
                // pattern.
                sw.WriteLine(String.Format("{0}: {1}", DateTime.Now, i_entry));
                sw.Close();
            }
            catch { }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// PostWindowsMessage: Post a Message to a specific window title.
        /// </summary>
        /// <param name="windowClass">Window class. Set to null if no window class is known.</param>
        /// <param name="windowName">Window name. Set to null if no window name is known.</param>
        /// <param name="winMessage">Input Message</param>
        /// <param name="wParam">set to ''0''.</param>
        /// <param name="lparam">Not used.</param>
        /// <returns>The result of PostMessage.</returns>
        public static int PostWindowsMessage(string windowClass, string windowName, int winMessage, int wParam, string lparam)
        {
            // Passing null for the class or the name lets FindWindow match on the other argument
            // alone.
            IntPtr hParent = FindWindow(windowClass, windowName);
            if (hParent.Equals(IntPtr.Zero))
            {
                // -1 signals that no window matched, so nothing was posted.
                return -1;
            }

            Message msg = Message.Create(hParent, winMessage, (IntPtr)wParam, IntPtr.Zero);
            MessageWindow.PostMessage(ref msg);
            
            return (int) msg.Result;
        }

        /// <summary>
        /// Set the current device's power state
        /// </summary>
        /// <param name="state"></param>
        public static void SetDevicePowerState(PowerState state)
        {
            // With a null state name, SetSystemPowerState picks the state from the flags alone.
            // Its return value is ignored here.
            SetSystemPowerState(null, (int)state, 0);
        }
        #endregion  
    }
}
