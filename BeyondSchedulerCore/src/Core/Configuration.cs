/*
 * Holds program-wide settings and file paths. The static constructor runs once, before first use.
 * It finds the folder of the running assembly, falling back to \Program Files when that folder
 * cannot be found. It then loads key/value pairs from Settings.xml in that folder. Every path
 * property is built from that folder. A failure while reading the XML is logged, and lookups fall
 * back to their defaults.
 */
using System;
using System.Xml;
using System.Collections.Specialized;
using System.Reflection;
using System.IO;

namespace symenia.Mobile.BeyondScheduler.Core
{
    public class Configuration
    {
        private static readonly string m_AppInstallPath;
        private static readonly NameValueCollection m_settings;

        public static readonly string FallBackInstallPath=@"\Program Files";

        static Configuration()
        {
            m_settings = new NameValueCollection();

            // CodeBase can come back in file-URI form, so when the directory starts with the file
            // scheme its first six characters are removed to leave a device path ("file:" alone
            // where "/" separates, as under Mono, so the path keeps its leading "/").
            m_AppInstallPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (m_AppInstallPath.StartsWith(Uri.UriSchemeFile, StringComparison.CurrentCultureIgnoreCase))
                m_AppInstallPath = m_AppInstallPath.Substring(Path.DirectorySeparatorChar == '/' ? 5 : 6);
            // Also catches a stripped path that does not exist, so later path properties always
            // have a non-empty base.
            if (string.IsNullOrEmpty(m_AppInstallPath) || !Directory.Exists(m_AppInstallPath))
            {
                m_AppInstallPath = FallBackInstallPath;
                CoreHelper.WriteLogEntry("Unable to read the default application Install folder!");
            }
            string settingsPath = ApplicationInstallPath + "\\Settings.xml";
            if (File.Exists(settingsPath))
            {
                try
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.Load(settingsPath);

                    XmlElement root = xdoc.DocumentElement;
                    // Reads only the children of the root's first child node; each must carry
                    // "key" and "value" attributes, or the catch below ends the load and keeps
                    // only the entries added so far.
                    XmlNodeList nodes = root.ChildNodes.Item(0).ChildNodes;

                    foreach (XmlNode node in nodes)
                    {
                        // A repeated key does not replace the earlier one; NameValueCollection
                        // keeps both values, and Get returns them comma-joined.
                        m_settings.Add(node.Attributes["key"].Value, node.Attributes["value"].Value);
                    }
                }
                catch (Exception ex)
                {
                    CoreHelper.WriteLogEntry("Unable to read application settings! Reason:" + ex.Message);
                }
            }
        }

        public static string LogFilePath
        {
            get
            {
                return ApplicationInstallPath + "\\BeyondSchedulerLog.txt";
            }
        }

        public static string SheduleRunnerPath
        {
            get
            {
                return ApplicationInstallPath + "\\ScheduleRunner.exe";
            }
        }

        public static string RepositoryFilePath
        {
            get
            {
                return ApplicationInstallPath + "\\ScheduledTasks.xml";
            }
        }

        public static string ProductVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
  
        public static string ApplicationInstallPath
        {
            get
            {
                return m_AppInstallPath;
            }
        }


        public static string FeedCategories
        {
            get
            {
                // A missing or empty setting falls back to the built-in list, which uses the same
                // pipe separator that CategoryManagerLite splits on.
                string categories = m_settings.Get("FeedCategories");
                if (!string.IsNullOrEmpty(categories))
                    return categories;

                return "News|Technology|Entertainment|Software|Favorites|Podcast Directories";
            }
        }
    }
}
