/*
 * Knows about newer versions of the app from the version information last fetched from the
 * version-check address (Configuration.AutoVersionCheckURL) and cached in
 * Configuration.VersionInfoPath as "key=value" lines: PublicVersion, DevVersion and Message.
 * CheckForNewVersionIfNeeded fetches it again in the background once the cache is a day old;
 * without a network the fetch fails, is logged, and the app goes on with what it has.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using symenia.Mobile.EvviDor.FeedCore;

namespace symenia.Mobile.EvviDor.Objects
{
    /// <summary>
    /// m_Checking keeps a second fetch from starting while one is still running.
    /// </summary>
    public static class VersionCheckManager
    {
        /// <summary>
        /// Set on the calling thread before the worker starts. It is cleared in the worker's
        /// finally, so a failed download does not block later checks.
        /// </summary>
        private static bool m_Checking;

        public class VersionInformation
        {
            private Version _LastPublicVersion;
            private Version _LastDevVersion;
            private string _Message;

            /// <summary>
            /// A missing file leaves every value null and HasMessage false. Each line is split at
            /// its first '=', so "Message=a=b" gives the key "Message" and the value "a=b". Lines
            /// without '=' and unknown keys are skipped, and a key that repeats keeps its last
            /// value.
            /// </summary>
            public VersionInformation(string path)
            {
                if (!File.Exists(path))
                    return;
                foreach (string line in File.ReadAllLines(path))
                {
                    int sep = line.IndexOf('=');
                    if (sep < 0)
                        continue;
                    string key = line.Substring(0, sep).Trim(), value = line.Substring(sep + 1).Trim();
                    if (key == "PublicVersion")
                        _LastPublicVersion = ParseVersion(value);
                    else if (key == "DevVersion")
                        _LastDevVersion = ParseVersion(value);
                    else if (key == "Message")
                        _Message = value;
                }
            }

            public Version LastPublicVersion
            {
                get { return _LastPublicVersion; }
            }

            public Version LastDevVersion
            {
                get { return _LastDevVersion; }
            }

            /// <summary>
            /// False both when the file had no PublicVersion and when its value could not be
            /// parsed, since ParseVersion returns null in either case.
            /// </summary>
            public bool IsNewPublicVersionAvailable
            {
                get { return _LastPublicVersion != null && _LastPublicVersion > Configuration.CurrentProductVersion; }
            }

            public bool IsNewDevVersionAvailable
            {
                get { return _LastDevVersion != null && _LastDevVersion > Configuration.CurrentProductVersion; }
            }

            public bool HasMessage
            {
                get { return !String.IsNullOrEmpty(_Message); }
            }

            public string Message
            {
                get { return _Message; }
            }

            /// <summary>
            /// new Version throws on text such as "abc" or a lone "1", which has no minor part.
            /// That version then counts as absent.
            /// </summary>
            private static Version ParseVersion(string value)
            {
                try { return new Version(value); }
                catch (Exception) { return null; }
            }
        }

        /// <summary>
        /// Hours since the version information was fetched; null when it never was.
        /// </summary>
        public static double? VersionInfoAgeInHours
        {
            get
            {
                if (!File.Exists(Configuration.VersionInfoPath))
                    return null;
                // Age is measured from the cache file's last write time. A file written 30 hours
                // ago gives 30.0.
                return (DateTime.Now - File.GetLastWriteTime(Configuration.VersionInfoPath)).TotalHours;
            }
        }

        /// <summary>
        /// Reads and parses the file anew on every get, so a caller that needs several values
        /// should keep the returned instance.
        /// </summary>
        public static VersionInformation VersionInfo
        {
            get { return new VersionInformation(Configuration.VersionInfoPath); }
        }

        public static void CheckForNewVersionIfNeeded()
        {
            // With a cache 5 hours old this returns at once. A cache 30 hours old, or no cache at
            // all (null age), starts a fetch.
            if (m_Checking || (VersionInfoAgeInHours != null && VersionInfoAgeInHours < 24))
                return;
            m_Checking = true;
            // A background thread does not keep the process alive at exit, so a slow download
            // cannot hold up shutdown.
            Thread check = new Thread(FetchVersionInfo);
            check.IsBackground = true;
            check.Start();
        }

        private static void FetchVersionInfo()
        {
            // The download goes to a side file first. A failed or partial download throws before
            // the copy, so it never replaces the cached information.
            string temp = Configuration.VersionInfoPath + ".tmp";
            try
            {
                using (WebClient client = new WebClient())
                    client.DownloadFile(Configuration.AutoVersionCheckURL, temp);
                File.Copy(temp, Configuration.VersionInfoPath, true);
                File.Delete(temp);
            }
            catch (Exception ex)
            {
                CoreHelper.WriteLogEntry("Unable to check for a new version! Reason: " + ex.Message);
            }
            finally
            {
                m_Checking = false;
            }
        }
    }
}
