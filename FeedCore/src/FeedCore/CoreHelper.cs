using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace symenia.Mobile.EvviDor.FeedCore
{
    /// <summary>
    /// Events, enums, exceptions and helpers shared by the feed core and the application.
    /// </summary>
    public static class CoreHelper
    {
        #region Events
        public delegate void FeedChangedEvent(Feed aFeed);
        public delegate void TrackChangedEvent(Track aTrack);
        public delegate void TrackBeforeDeletingEvent(Track aTrack);
        public delegate void TrackDeletedEvent(Track aTrack);
        public delegate void TrackAddedEvent(Track aTrack);
        public delegate void RepositoryLoadedEvent();
        public delegate void RepositorySaveEvent(bool isSaving);
        #endregion

        #region Enums
        /// <summary>
        /// Sort orders of feeds and tracks; the first four follow the order of the settings' combo boxes.
        /// </summary>
        public enum SortOrder
        {
            ByNameAsc = 0,
            ByNameDesc = 1,
            ByDateAsc = 2,
            ByDateDesc = 3,
            UnreadItemsAscending = 4,
            UnreadItemsDescending = 5,
            Unknown = -1
        }

        /// <summary>
        /// What the player does when a track ends.
        /// </summary>
        public enum MediaEndAction
        {
            PlayNext,
            Stop
        }

        /// <summary>
        /// Size of the player screen.
        /// </summary>
        public enum PlayerView
        {
            Small,
            Large
        }

        /// <summary>
        /// Flags passed to SetSystemPowerState. PassOffWakeSourceList is the idle state: the screen goes
        /// off while the system keeps running and its wake sources stay armed.
        /// </summary>
        public enum PowerState
        {
            On = 0x00010000,
            PassOffWakeSourceList = 0x00100000
        }
        #endregion

        #region Exceptions
        public class UnableToEstablishNetworkConnectionException : ApplicationException
        {
            public UnableToEstablishNetworkConnectionException(string message) : base(message) { }
        }

        public class IssuficientStorageSpaceException : ApplicationException
        {
            public IssuficientStorageSpaceException(string message) : base(message) { }
        }

        /// <summary>
        /// Raised when a feed's document turns out to be an OPML list of feeds.
        /// </summary>
        public class EncounteredOpmlFeedException : ApplicationException
        {
            public EncounteredOpmlFeedException(string message) : base(message) { }
        }
        #endregion

        #region DllImports
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);
        [DllImport("coredll.dll")]
        private static extern int PowerPolicyNotify(int dwMessage, int dwData);
        [DllImport("aygshell.dll")]
        private static extern int SHCloseApps(int dwMemSize);

        private const int PPN_UNATTENDEDMODE = 0x0003;
        #endregion

        private static readonly StringBuilder m_TraceBuffer = new StringBuilder();

        #region Logging
        /// <summary>
        /// Appends a time stamped line to the log file; failures are swallowed.
        /// </summary>
        public static void WriteLogEntry(string i_entry)
        {
            AppendToFile(Configuration.LogFilePath, String.Format("{0}: {1}\r\n", DateTime.Now, i_entry));
        }

        /// <summary>
        /// Buffers a trace line when tracing is on (TraceLevel > 0); the buffer goes to the trace file
        /// when it grows past 8 KB or on SaveTraceBuffer.
        /// </summary>
        public static void WriteTraceEntry(string i_entry)
        {
            if (Configuration.TraceLevel <= 0)
                return;
            lock (m_TraceBuffer)
            {
                m_TraceBuffer.AppendFormat("{0:HH:mm:ss.fff} [{1}]: {2}\r\n", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, i_entry);
                if (m_TraceBuffer.Length > 8192)
                    SaveTraceBuffer();
            }
        }

        /// <summary>
        /// Writes the buffered trace lines to the trace file.
        /// </summary>
        public static void SaveTraceBuffer()
        {
            lock (m_TraceBuffer)
            {
                if (m_TraceBuffer.Length == 0)
                    return;
                AppendToFile(Configuration.TraceFilePath, m_TraceBuffer.ToString());
                m_TraceBuffer.Length = 0;
            }
        }

        private static void AppendToFile(string path, string text)
        {
            try
            {
                using (StreamWriter sw = File.AppendText(path))
                    sw.Write(text);
            }
            catch { }
        }
        #endregion

        #region Formatting
        /// <summary>
        /// The accent colour of the feed pages, as an HTML colour: the system's highlight colour.
        /// </summary>
        public static string SYS_COLOR_A
        {
            get
            {
                Color c = SystemColors.Highlight;
                return String.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
            }
        }

        /// <summary>
        /// Creates a Uri from a string; null when the string is not a valid absolute Uri.
        /// </summary>
        public static Uri SafeCreateUri(string url)
        {
            if (String.IsNullOrEmpty(url))
                return null;
            try
            {
                return new Uri(url.Trim(), UriKind.Absolute);
            }
            catch (UriFormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Local file name of an enclosure. The same url gives the same name: it is the key of the
        /// download history and the name of the track. The name is the last segment of the url's path;
        /// with forceUnique (or when the url has no usable name) the feed name and a hash of the whole
        /// url are put in front of it.
        /// </summary>
        public static string CreateFileNameFromUrl(string url, bool forceUnique, string feedName)
        {
            string name = url ?? String.Empty;
            Uri uri = SafeCreateUri(url);
            if (uri != null)
                name = uri.AbsolutePath;
            name = MakeValidFileName(Helpers.HttpUtility.UrlDecode(name.Substring(name.LastIndexOf('/') + 1)));

            if (forceUnique || name.Length == 0 || Path.GetFileNameWithoutExtension(name).Length == 0)
            {
                name = String.Format("{0}{1:X8}_{2}", String.IsNullOrEmpty(feedName) ? String.Empty : MakeValidFileName(feedName) + "_", GetStableHash(url), name).TrimEnd('_');
            }
            return name;
        }

        /// <summary>
        /// A hash of a text that is the same in every run and on every runtime (FNV-1a).
        /// </summary>
        internal static uint GetStableHash(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text ?? String.Empty)
                hash = (hash ^ c) * 16777619;
            return hash;
        }

        /// <summary>
        /// Replaces the characters a file name cannot hold with '_'.
        /// </summary>
        public static string MakeValidFileName(string name)
        {
            StringBuilder sb = new StringBuilder(name.Trim());
            for (int i = 0; i < sb.Length; i++)
                if (sb[i] < ' ' || "\\/:*?\"<>|".IndexOf(sb[i]) >= 0)
                    sb[i] = '_';
            return sb.ToString();
        }

        /// <summary>
        /// Formats a size in bytes, KB, MB or GB; empty when the size is unknown.
        /// </summary>
        public static string GetFileLengthAsString(long? length)
        {
            if (!length.HasValue || length.Value < 0)
                return String.Empty;
            double size = length.Value;
            if (size < 1024)
                return String.Format("{0} bytes", length.Value);
            string[] units = { "KB", "MB", "GB" };
            int unit = -1;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return String.Format("{0:0.#} {1}", size, units[unit]);
        }

        /// <summary>
        /// Formats seconds as m:ss, or h:mm:ss from one hour up.
        /// </summary>
        public static string FormatAsTimeString(double seconds)
        {
            TimeSpan ts = TimeSpan.FromSeconds(Math.Max(0, Math.Floor(seconds)));
            if (ts.TotalHours >= 1)
                return String.Format("{0}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
            return String.Format("{0}:{1:00}", ts.Minutes, ts.Seconds);
        }

        public static string FormatDateTime(DateTime? date)
        {
            return date.HasValue ? date.Value.ToString("g") : String.Empty;
        }

        public static string FormatDate(DateTime? date)
        {
            return date.HasValue ? date.Value.ToShortDateString() : String.Empty;
        }
        #endregion

        #region Device
        /// <summary>
        /// True when the device has a network connection up.
        /// </summary>
        public static bool IsDeviceConnected()
        {
            return Microsoft.WindowsMobile.Status.SystemState.ConnectionsCount > 0;
        }

        /// <summary>
        /// Keeps the system running (unattended mode) when the user switches the device off, so that
        /// playback and downloads go on.
        /// </summary>
        public static void KeepDeviceAwake()
        {
            PowerPolicyNotify(PPN_UNATTENDEDMODE, 1);
        }

        /// <summary>
        /// Asks the shell to close background applications until the given number of bytes of program
        /// memory is free; does nothing when that much is already free.
        /// </summary>
        public static void FreeProgramMemoryIfNeeded(int bytes)
        {
            SHCloseApps(bytes);
        }

        public static void SetDevicePowerState(PowerState state)
        {
            SetSystemPowerState(null, (int)state, 0);
        }

        public static string GetManagedMemoryUsedAsString()
        {
            return GetFileLengthAsString(GC.GetTotalMemory(false));
        }

        public static string GetTotalProcessMemoryUsedAsString()
        {
            return GetFileLengthAsString(Process.GetCurrentProcess().WorkingSet64);
        }
        #endregion
    }
}
