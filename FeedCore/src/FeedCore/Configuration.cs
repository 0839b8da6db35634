/*
 * Holds the application's settings as strings in one NameValueCollection, loaded from Settings.xml
 * in the install folder by the static constructor. Each property reads its key, parses it and
 * falls back to a fixed default when the key is missing or unparsable. Each setter first compares
 * the new value with what the getter returns, stores the string form only on a difference, and
 * then raises the m_SettingsChanged flag. SaveSettings writes the whole collection back only while
 * that flag is set. File paths are built from the install folder on every call, and a few helpers
 * read or change the registry mappings for the document file extension.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Globalization;
using Microsoft.Win32;
using System.Xml;
using System.Collections.Generic;
using symenia.Mobile.EvviDor.UiCore;

namespace symenia.Mobile.EvviDor.FeedCore
{
    public static class Configuration
    {
        /// <summary>
        /// Runs once, before the first use of any member, so the install path and all stored
        /// settings are ready for every property.
        /// </summary>
        static Configuration()
        {
            String appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            
            // CodeBase is a file URI: strip "file:\" (or "file:" where "/" separates, as under Mono,
            // so the path keeps its leading "/").
            if (appPath.StartsWith(Uri.UriSchemeFile, StringComparison.CurrentCultureIgnoreCase))
                appPath = appPath.Substring(Path.DirectorySeparatorChar == '/' ? 5 : 6);

            // Falls back when stripping the URI prefix leaves nothing or names a folder that does
            // not exist; the failure is logged and startup continues.
            if(String.IsNullOrEmpty(appPath) || !Directory.Exists(appPath))
            {
                appPath = FallBackInstallPath;
                CoreHelper.WriteLogEntry("Unable to read the default application Install folder!");
            }

            // Readonly and set only here; every path property below is built on it.
            m_AppInstallPath = appPath;
            // Fixed at load time; SaveSettings writes back to this same file.
            m_settingsPath = ApplicationInstallPath + @"\Settings.xml";
            if (File.Exists(m_settingsPath))
            {
                try
                {
                    XmlDocument configFile = new XmlDocument();
                    configFile.Load(m_settingsPath);
                    XmlElement root = configFile.DocumentElement;
                    // Only the first child of the root is read, matching the
                    // configuration/appSettings/add layout that SaveSettings writes.
                    XmlNodeList settings = root.ChildNodes.Item(0).ChildNodes;
                    foreach(XmlNode node in settings)
                    {
                        // An element missing either attribute throws, is caught below, and stops
                        // the loop, so only the entries read before it are kept. A key that
                        // appears twice is appended by Add, and Get then returns both values
                        // joined with a comma.
                        m_settings.Add(node.Attributes["key"].Value, node.Attributes["value"].Value);
                    }
                }
                catch(Exception ex)
                {
                    CoreHelper.WriteLogEntry("Unable to read application settings! Reason:" + ex.Message);
                }
            }
            // Cleared so that loading does not count as a change; later reads with write-back
            // defaults can raise the flag again.
            m_SettingsChanged = false;
        }
        /// <summary>
        /// Used when the install folder cannot be taken from the assembly location.
        /// </summary>
        public static readonly String FallBackInstallPath = @"\Program Files";

        #region Constants
        #region File paths
        /// <summary>
        /// The log, history, trace and update-log files all sit directly in the install folder, and
        /// their paths are rebuilt on each read.
        /// </summary>
        public static String LogFilePath
        {
            get { return ApplicationInstallPath + @"\BeyondPodLog.txt"; }
        }
        public static String EnclosureDownloadHistoryFilePath
        {
            get { return ApplicationInstallPath + "\\BeyondPodHistory.bin"; }
        }
        public static String ItemHistoryFilePath
        {
            get { return ApplicationInstallPath + "\\BeyondPodItemHistory.bin"; }
        }
        public static String TraceFilePath
        {
            get { return ApplicationInstallPath + @"\BeyondPodTrace.txt"; }
        }
        public static String FeedUpdateLogFilePath
        {
            get { return ApplicationInstallPath + @"\FeedUpdateLog.htm"; }
        }
        /// <summary>
        /// Help pages are returned as absolute file URIs under the Help subfolder of the install
        /// folder.
        /// </summary>
        public static Uri HelpFilePath
        {
            get { return new Uri(ApplicationInstallPath + @"\Help\Index.htm", UriKind.Absolute); }
        }
        public static Uri WelcomeFilePath
        {
            get { return new Uri(ApplicationInstallPath + @"\Help\Welcome.htm", UriKind.Absolute); }
        }
        #endregion
        
        #region URLs
        public static String BeyondPodPublicWebSite
        {
            get { return @"http://www.feedreader.example"; }
        }
        public static Uri VersionCheckURL
        {
            // The current ProductVersion is passed as the v query parameter.
            get { return new Uri(BeyondPodPublicWebSite + @"/versioncheck.aspx?v=" + ProductVersion, UriKind.Absolute); }
        }
        public static Uri VersionCheckBetaURL
        {
            get { return new Uri(BeyondPodPublicWebSite + @"/BETA/Default.aspx?v=" + ProductVersion, UriKind.Absolute); }
        }
        #endregion
        #endregion
        /// <summary>
        /// Stored as an RFC 1123 ("r") string in UTC. A missing key gives DateTime.MinValue, and an
        /// unparsable value is logged and also gives MinValue. A parsed value is converted back to
        /// local time.
        /// </summary>
        public static DateTime NextNotificationTime
        {
            get
            {
                String value = m_settings.Get("NextNotificationTime");
                if (value == null)
                    return DateTime.MinValue;
                else
                {
                    DateTime dt;
                    try
                    {
                        dt = DateTime.ParseExact(value, "r", CultureInfo.InvariantCulture).ToLocalTime();
                    }
                    catch (Exception ex)
                    {
                        CoreHelper.WriteLogEntry("Unable to parse NextNotificationTime setting. Reason:" + ex.Message);
                        dt = DateTime.MinValue;
                    }
                    return dt;
                }
            }
            set
            {
                // The usual setter pattern: when the value equals what the getter already returns,
                // nothing is stored and the changed flag is left as it is.
                if (NextNotificationTime == value)
                    return;
                // Converted to UTC before formatting, so the stored string does not depend on the
                // device's time zone.
                m_settings.Set("NextNotificationTime", value.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture));
                m_SettingsChanged = true;

            }
        }
        public static Uri AutoVersionCheckURL
        {
            // Appends "&t=a" to the version-check URL, which already carries "?v=".
            get { return new Uri(VersionCheckURL + "&t=a", UriKind.Absolute); }
        }
        public static String VersionInfoPath
        {
            // Follows RssCachePath, so the file moves with the cache when the external cache
            // folder exists.
            get { return Path.Combine(RssCachePath, @"VersionInfo.txt"); }
        }
        public static Uri DonateURL
        {
            get { return new Uri(BeyondPodPublicWebSite + "/Donate/Donate.aspx", UriKind.Absolute); }
        }
        public static Uri SuggestFeatureURL
        {
            get { return new Uri(BeyondPodPublicWebSite + "/SuggestFeature.htm", UriKind.Absolute); }
        }
        
        #region Settings
        public static String ExportedOPMLPath
        {
            get
            {
                // A missing or empty value gives the default file in the install folder. If the
                // default is assigned while no key is stored, the setter sees equality and stores
                // nothing.
                String opmlPath = m_settings.Get("ExportedOPMLPath") ?? String.Empty;
                if (String.IsNullOrEmpty(opmlPath))
                    opmlPath = ApplicationInstallPath + @"\BeyondPodFeeds.opml";
                return opmlPath;
            }
            set
            {
                if (ExportedOPMLPath == value)
                    return;
                m_settings.Set("ExportedOPMLPath", value);
                m_SettingsChanged = true;
            }
        }

       public static Version CurrentProductVersion
        {
            // Reports the version of the assembly whose code calls this getter, not necessarily
            // the assembly that holds this class.
            get { return Assembly.GetCallingAssembly().GetName().Version; }
        }
        public static String ProductVersion
        {
            get { return CurrentProductVersion.ToString(); }
        }
        public static String ApplicationInstallPath
        {
            get { return m_AppInstallPath; }
        }
        public static String RssTemplatesPath
        {
            get { return ApplicationInstallPath + @"\RSSTemplates"; }
        }
        public static String TTSTemplatesPath
        {
            get { return ApplicationInstallPath + @"\TTSTemplates"; }
        }
        public static String RssTemplatesImagePath
        {
            get { return RssTemplatesPath + @"\img"; }
        }
        public static String DefaultDownloadPath
        {
            get { return ApplicationInstallPath + @"\Downloads"; }
        }                        
        public static String RssCachePath
        {
            get {
                // Prefers an RSSCache folder under the download path when that folder exists. With
                // no FeedRootPath stored, the download path is empty and the folder checked is
                // \RSSCache at the root.
                String externalCache = EnclosureDownloadPath + @"\RSSCache";
                if (Directory.Exists(externalCache))
                    return externalCache;
                return ApplicationInstallPath + @"\RSSCache"; 
            }
        }        
        public static String RssImageCachePath
        {
            get { return RssCachePath + @"\img"; }
        }
        public static String TrackStatePath
        {
            get { return ApplicationInstallPath + @"\TrackState.xml"; }
        }
        public static String EnclosureDownloadPath
        {
            get
            {
                // A missing key gives an empty string.
                String path = m_settings.Get("FeedRootPath") ?? String.Empty;
                // Every "~" is replaced, not only the leading one; for example "~\Feeds" becomes
                // the install path followed by "\Feeds".
                if (path.StartsWith("~"))
                    path = path.Replace("~", ApplicationInstallPath);
                return path;
            }
            set
            {
                if (EnclosureDownloadPath == value)
                    return;

                // Stored as given, so a value starting with "~" keeps it and is expanded again on
                // each read. Assigning the expanded form of the stored "~" path compares equal and
                // stores nothing.
                m_settings.Set("FeedRootPath", value);
                m_SettingsChanged = true;
            }
        }
        public static String LastImportedOPMLPath
        {
            get
            {
                String opmlPath = m_settings.Get("LastImportedOPMLPath");
                // A missing or empty value points at Opml\top100.xml under the install folder.
                if (String.IsNullOrEmpty(opmlPath))
                    return Path.Combine(ApplicationInstallPath, @"Opml\top100.xml");
                else
                    return opmlPath;
            }
            set
            {
                if (LastImportedOPMLPath == value)
                    return;
                m_settings.Set("LastImportedOPMLPath", value);
                m_SettingsChanged = true;
            }
        }
        public static String LastPlayedTrackPath
        {
            get
            {
                string path = m_settings.Get("LastPlayedTrackPath");
                return path ?? String.Empty;
            }
            set
            {
                if (LastPlayedTrackPath == value)
                    return;
                m_settings.Set("LastPlayedTrackPath", value);
                m_SettingsChanged = true;
            }
        }
        public static Int32 LastActiveScreen
        {
            get
            {
                String val = m_settings.Get("LastActiveScreen");
                // A missing key gives screen 0.
                if (val != null)
                    return Int32.Parse(val);
                return 0;
            }
            set
            {
                if (LastActiveScreen == value)
                    return;
                m_settings.Set("LastActiveScreen", value.ToString());
                m_SettingsChanged = true;
            }
        }
        public static Int32 ShortSkipInterval
        {
            get
            {
                String val = m_settings.Get("ShortSkipInterval");
                // Int32.Parse(null) throws, so a missing key and a non-numeric value both reach
                // the catch and give 5 seconds.
                try { return Int32.Parse(val); }
                catch { return 5; }
            }
            set
            {
                if (ShortSkipInterval == value)
                    return;
                m_settings.Set("ShortSkipInterval", value.ToString());
                m_SettingsChanged = true;
            }
        }
        public static Int32 LongSkipInterval
        {
            get
            {
                String val = m_settings.Get("LongSkipInterval");
                // Same pattern as ShortSkipInterval; the default is 30.
                try { return Int32.Parse(val); }
                catch { return 30; }
            }
            set
            {
                if (LongSkipInterval == value)
                    return;
                m_settings.Set("LongSkipInterval", value.ToString());
                m_SettingsChanged = true;
            }
        }
        public static CoreHelper.MediaEndAction MediaEndAction
        {
            get
            {
                String val = m_settings.Get("MediaEndAction");
                // The number is cast to the enum without a range check, so a stored value with no
                // matching member comes back as that raw number.
                try { return (CoreHelper.MediaEndAction)Int32.Parse(val); } 
                catch { return CoreHelper.MediaEndAction.PlayNext; }
            }
            set
            {
                if (MediaEndAction == value)
                    return;
                m_settings.Set("MediaEndAction", ((Int32)value).ToString());
                m_SettingsChanged = true;
            }            
        }     
        public static PlayerIntegration PlayerIntegration
        {
            get
            {
                String val = m_settings.Get("PlayerIntegration");
                // A missing or unparsable value means the internal player.
                try { return (PlayerIntegration)Int32.Parse(val); }
                catch { return PlayerIntegration.UseInternalPlayer; }
            }
            set
            {
                if (PlayerIntegration == value)
                    return;
                m_settings.Set("PlayerIntegration", ((Int32)value).ToString());
                m_SettingsChanged = true;
            }
        }     
        public static Guid LastSelectedFeed
        {
            get
            {
                String val = m_settings.Get("LastSelectedFeed");
                // An empty, missing or malformed value yields Guid.Empty.
                if (String.IsNullOrEmpty(val))
                    return Guid.Empty;
                try
                {
                    return new Guid(val);
                }
                catch
                {
                    return Guid.Empty;
                }
            }
            set
            {
                if (LastSelectedFeed == value)
                    return;
                m_settings.Set("LastSelectedFeed", value.ToString());
                m_SettingsChanged = true;
            }
        }
        public static Boolean ShowUnsupportedFileTypes
        {
            get
            {
                String val = m_settings.Get("ShowUnsupportedFileTypes");
                // A missing key counts as true; otherwise only "1" is true, and "0" or any other
                // text is false.
                return (val == null || val == "1");
            }
            set
            {
                if (ShowUnsupportedFileTypes == value)
                    return;
                m_settings.Set("ShowUnsupportedFileTypes", (value == true ? "1" : "0"));
                m_SettingsChanged = true;
            }
        }
        public static Boolean AllowCellularConnections
        {
            get
            {
                String val = m_settings.Get("AllowCellularConnections");
                // Same rule as ShowUnsupportedFileTypes: allowed unless a value other than "1" is
                // stored.
                return (val == null || val == "1");
            }
            set
            {
                if (AllowCellularConnections == value)
                    return;
                m_settings.Set("AllowCellularConnections", (value == true ? "1" : "0"));
                m_SettingsChanged = true;
            }
        }
        public static Boolean EnableScreenTransitions
        {
            get
            {
                String val = m_settings.Get("EnableScreenTransitions");
                // With no value stored, the platform check decides. Assigning the platform's own
                // result while nothing is stored compares equal and stores nothing, so the setting
                // keeps following the platform.
                return (val == null ? PlatformDetection.IsPocketPC() : (val == "1"));
            }
            set
            {
                if (EnableScreenTransitions == value)
                    return;
                m_settings.Set("EnableScreenTransitions", (value == true ? "1" : "0"));
                m_SettingsChanged = true;
            }
        }
        public static Boolean ShowAllPodcastsInCategory
        {
            get
            {
                String val = m_settings.Get("ShowAllPodcastsInCategory");
                // Missing means false; only a stored "1" turns this on.
                return (val == null ? false : (val == "1"));
            }
            set
            {
                if (ShowAllPodcastsInCategory == value)
                    return;
                m_settings.Set("ShowAllPodcastsInCategory", (value == true ? "1" : "0"));
                m_SettingsChanged = true;
            }
        }
        public static String InternalPlayerSupportedFileExtensions
        {
            get
            {
                String val = m_settings.Get("InternalPlayerSupportedFileTypes");
                if (val == null)
                {
                    // The default extension list is written into the collection on first read and
                    // marks the settings changed, so a plain read can make the next SaveSettings
                    // write the file.
                    val = ".asf,.asx,.avi,.wav,.wax,.wma,.wm,.avi,.m3u,.mp2v,.mpg,.mpeg,.m1v,.mp2,.mp3,.m3u,.mpa,.mpe,.mpv2,.wmv,.mid,.midi,.rmi,.aif,.aifc,.aiff,.au,.snd,.ivf,.wmz,.wms,.avi,.mov,.qt";
                    m_settings.Set("InternalPlayerSupportedFileTypes", val);
                    m_SettingsChanged = true;
                }
                return val;
            }
            set
            {
                // The comparison is made before normalising, so a value that differs only in
                // spacing is still stored, in its normalised form.
                if (InternalPlayerSupportedFileExtensions == value)
                    return;
                // Null is stored as an empty string, so later reads return "" instead of the
                // default list.
                if(value == null)
                    value = String.Empty;
                // Normalising trims, removes all spaces, collapses ".." to "." and drops a dot
                // before a comma: " .mp3, ..wma" becomes ".mp3,.wma", and "mp3.,wav" becomes
                // "mp3,wav".
                m_settings.Set("InternalPlayerSupportedFileTypes", value.Trim().Replace(" ", String.Empty).Replace("..", ".").Replace(".,", ","));
                m_SettingsChanged = true;
            }
        }
        
        public static String ShortcutKeys
        {
            get
            {
                String val = m_settings.Get("ShortcutKeys");
                return val ?? String.Empty;
            }
            set
            {
                if (ShortcutKeys == value)
                    return;
                m_settings.Set("ShortcutKeys", value);
                m_SettingsChanged = true;
            }
        }

        public static String LinkPrefix
        {
            get
            {
                String val = m_settings.Get("FeedItemLinkPrefix");
                return val ?? String.Empty;
            }
            set
            {
                if (LinkPrefix == value)
                    return;
                m_settings.Set("FeedItemLinkPrefix", value);
                m_SettingsChanged = true;
            }
        }
        public static List<KeyValuePair<String, String>> LinkPrefixProviders
        {
            get
            {
                // Returns a list of prefix providers, with names preceding the Url, separated by the pipe character (|)...
                String val = m_settings.Get("LinkPrefixProviders");
                // A missing key gets a default name|URL list, which is written back and marks the
                // settings changed.
                if (val == null)
                {
                    val = "Skweezer|http://www.skweezer.net/skweeze.aspx?i=1&q=|Google|http://www.google.com/gwt/n?u=";
                    m_settings.Set("LinkPrefixProviders", val);
                    m_SettingsChanged = true;
                }

                // The list always starts with a "None" entry with an empty prefix.
                List<KeyValuePair<String, String>> items = new List<KeyValuePair<string, string>>();
                items.Add(new KeyValuePair<string,string>("None", String.Empty));
                String[] sItems = val.Split("|".ToCharArray());
                // Items are taken in pairs, name then URL, and a trailing name without a URL is
                // dropped: "A|u1|B" gives None and (A, u1).
                for (int i = 0; i < sItems.Length; i += 2)
                    if (i + 1 < sItems.Length)
                        items.Add(new KeyValuePair<String, String>(sItems[i], sItems[i + 1]));

                return items;
            }
        }
        public static String ExternalUrlHandler
        {
            get
            {
                String val = m_settings.Get("ExternalUrlHandler");
                return val ?? String.Empty;
            }
            set
            {
                if (ExternalUrlHandler == value)
                    return;
                // Null is stored as an empty string, which the getter returns as it is.
                m_settings.Set("ExternalUrlHandler", value ?? String.Empty);
                m_SettingsChanged = true;
            }
        }
        public static String UserAgent
        {
            get
            {
                String val = m_settings.Get("UserAgent");
                // The fixed agent string applies only while the key is missing; assigning null
                // stores "", and reads then return "".
                return val ?? "Mozilla/4.0 (compatible; MSIE 6.0)";
            }
            set
            {
                if (UserAgent == value)
                    return;
                m_settings.Set("UserAgent", value ?? String.Empty);
                m_SettingsChanged = true;
            }
        }
        public static CoreHelper.PlayerView PlayerView
        {
            get
            {
                String val = m_settings.Get("PlayerView");
                // A missing or unparsable value gives the small player view.
                if (val == null)
                    return CoreHelper.PlayerView.Small;
                try 
                {
                    return (CoreHelper.PlayerView)Int32.Parse(val);
                }
                catch (Exception)
                {
                    return CoreHelper.PlayerView.Small;
                }
            }
            set
            {
                if (PlayerView == value)
                    return;
                m_settings.Set("PlayerView", ((Int32)value).ToString());
                m_SettingsChanged = true;
            }
        }
        public static Int32 TraceLevel
        {
            get
            {
                String val = m_settings.Get("TraceLevel");
                // A missing or unparsable value gives level 0.
                if (val == null)
                    return 0;
                try
                {
                    return Int32.Parse(val);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            set
            {
                if (TraceLevel == value)
                    return;
                m_settings.Set("TraceLevel", value.ToString());
                m_SettingsChanged = true;
            }
        }
        public static CoreHelper.SortOrder FeedsSortOrder
        {
            get
            {
                String val = m_settings.Get("FeedsSortOrder");
                // A missing or unparsable value sorts feeds by name, ascending.
                if (val == null)
                    return CoreHelper.SortOrder.ByNameAsc;
                try
                {
                    return (CoreHelper.SortOrder)Int32.Parse(val);
                }
                catch (Exception)
                {
                    return CoreHelper.SortOrder.ByNameAsc;
                }
            }
            set
            {
                if (FeedsSortOrder == value)
                    return;
                m_settings.Set("FeedsSortOrder", ((Int32)value).ToString());
                m_SettingsChanged = true;
            }
        }
        public static CoreHelper.SortOrder TracksSortOrder
        {
            get
            {
                String val = m_settings.Get("TracksSortOrder");
                // Same defaults as FeedsSortOrder, kept under a separate key.
                if (val == null)
                    return CoreHelper.SortOrder.ByNameAsc;
                try
                {
                    return (CoreHelper.SortOrder)Int32.Parse(val);
                }
                catch (Exception)
                {
                    return CoreHelper.SortOrder.ByNameAsc;
                }
            }
            set
            {
                if (TracksSortOrder == value)
                    return;
                m_settings.Set("TracksSortOrder", ((Int32)value).ToString());
                m_SettingsChanged = true;
            }
        }
        public static Int32 VolumeLevel
        {
            get
            {
                String val = m_settings.Get("VolumeLevel");
                // A missing or non-numeric value gives a volume of 70.
                try { return Int32.Parse(val); }
                catch { return 70; }
            }
            set
            {
                if (VolumeLevel == value)
                    return;
                m_settings.Set("VolumeLevel", value.ToString());
                m_SettingsChanged = true;
            }
        }
        public static String OriginalPlayerSkinPath
        {
            get
            {
                String val = m_settings.Get("OriginalPlayerSkin");
                return val ?? String.Empty;
            }
            set
            {
                if (OriginalPlayerSkinPath == value)
                    return;
                m_settings.Set("OriginalPlayerSkin", value);
                m_SettingsChanged = true;
            }
        }
        public static String DefaultDocFontSize
        {
            get
            {
                String val = m_settings.Get("DocumentFontSize");
                // A missing key gives "medium".
                return val ?? "medium";
            }
            set
            {
                if (DefaultDocFontSize == value)
                    return;
                m_settings.Set("DocumentFontSize", value);
                m_SettingsChanged = true;
            }
        }
        public static Int32 AutoCollapseLevel
        {
            get
            {
                String val = m_settings.Get("AutoCollapse");
                // A missing or non-numeric value gives 500.
                try { return Int32.Parse(val); }
                catch { return 500; }
            }
            set
            {
                if (AutoCollapseLevel == value)
                    return;
                m_settings.Set("AutoCollapse", value.ToString());
                m_SettingsChanged = true;
            }
        }
        public static Boolean HideReadItems
        {
            get
            {
                String val = m_settings.Get("HideReadItems");
                return (val == null ? false : (val == "1"));
            }
            set
            {
                if (HideReadItems == value)
                    return;
                m_settings.Set("HideReadItems", (value == true ? "1" : "0"));
                m_SettingsChanged = true;
            }
        }
        public static Boolean UpdateOnStartup
        {
            get
            {
                String val = m_settings.Get("UpdateOnStartup");
                return (val == null ? false : (val == "1"));
            }
            set
            {
                if (UpdateOnStartup == value)
                    return;
                m_settings.Set("UpdateOnStartup", (value == true ? "1" : "0"));
                m_SettingsChanged = true;
            }
        }
        public static Boolean GroupByFeedIfShowingCategoryTracks
        {
            get
            {
                String val = m_settings.Get("GroupByFeedIfShowingCategoryTracks");
                // Unlike most flags here, a missing key means true.
                return (val == null ? true : (val == "1"));
            }
            set
            {
                if (GroupByFeedIfShowingCategoryTracks == value)
                    return;
                m_settings.Set("GroupByFeedIfShowingCategoryTracks", (value == true ? "1" : "0"));
                m_SettingsChanged = true;
            }
        }
        public static Boolean UpdateOnFeedOpen
        {
            get
            {
                String val = m_settings.Get("UpdateOnFeedOpen");
                return (val == null ? false : (val == "1"));
            }
            set
            {
                if (UpdateOnFeedOpen == value)
                    return;
                m_settings.Set("UpdateOnFeedOpen", (value == true ? "1" : "0"));
                m_SettingsChanged = true;
            }
        }
        
        public static Boolean AllowAutoTrackDeletions
        {
            get
            {
                String val = m_settings.Get("AllowAutoTrackDeletions");
                // A missing key means true; only a stored value other than "1" turns this off.
                return (val == null ? true : (val == "1"));
            }
            set
            {
                if (AllowAutoTrackDeletions == value)
                    return;
                m_settings.Set("AllowAutoTrackDeletions", (value == true ? "1" : "0"));
                m_SettingsChanged = true;
            }
        }

        public static FeedCategory ActiveFeedCategory
        {
            get
            {
                // Resolved once and cached. A missing key, or a value the category manager does
                // not know (CategoryNull), gives the all-feeds category.
                if (m_ActiveFeedCategory == null)
                {
                    string cat = m_settings.Get("ActiveCategory");
                    if (String.IsNullOrEmpty(cat))
                    {
                        m_ActiveFeedCategory = CategoryManager.AllFeeds;
                    }
                    else
                    {
                        FeedCategory fc = CategoryManager.GetCategoryByValue(cat);
                        if (fc == CategoryManager.CategoryNull)
                            fc = CategoryManager.AllFeeds;
                        m_ActiveFeedCategory = fc;
                    }
                }
                return m_ActiveFeedCategory;
            }
            set
        {
                if (ActiveFeedCategory == value)
                    return;
                // The cache and the stored Value are updated together, so later reads skip the
                // lookup.
                m_ActiveFeedCategory = value;
                m_settings.Set("ActiveCategory", value.Value);
                m_SettingsChanged = true;
            }
        }
        public static String FeedCategories
        {
            get
            {
                String val = m_settings.Get("FeedCategories");
                // A missing or empty value gives the default category names separated by "|".
                if (!String.IsNullOrEmpty(val))
                    return val;
                else
                    return "News|Technology|Entertainment|Software|Favorites|Podcast Directories";
            }
            set
            {
                if (FeedCategories == value)
                    return;
                m_settings.Set("FeedCategories", value);
                m_SettingsChanged = true;
            }
        }

        public static String GoogleReaderUserName
        {
            get
            {
                String val = m_settings.Get("GoogleReaderUserName");
                return val ?? String.Empty;
            }
            set
            {
                if (GoogleReaderUserName == value)
                    return;
                m_settings.Set("GoogleReaderUserName", value);
                m_SettingsChanged = true;
            }
        }
        public static String GoogleReaderPassword
        {
            get
            {
                // Kept protected for the user; a plain value, as older settings files hold, is read as it is.
                String val = m_settings.Get("GoogleReaderPasswordProtected");
                if (val != null)
                    return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(val), null, DataProtectionScope.CurrentUser));
                val = m_settings.Get("GoogleReaderPassword");
                return val ?? String.Empty;
            }
            set
            {
                if (GoogleReaderPassword == value)
                    return;
                // The plain key is removed and the value is always stored protected and
                // Base64-encoded; null is stored as a protected empty string.
                m_settings.Remove("GoogleReaderPassword");
                m_settings.Set("GoogleReaderPasswordProtected", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? String.Empty), null, DataProtectionScope.CurrentUser)));
                m_SettingsChanged = true;
            }
        }
        public static Int32 GlobalNumItemsToIncludeInWhatIsNew
        {
            get
            {
                // Parsed on first read and kept in the nullable field; a missing or bad value
                // gives 10. The setter updates both the field and the collection.
                if (!m_GlobalNumItemsToIncludeInWhatIsNew.HasValue)
                {
                    try
                    {
                        m_GlobalNumItemsToIncludeInWhatIsNew = Int32.Parse(m_settings.Get("NumItemsToIncludeInWhatIsNew"));
                    }
                    catch { m_GlobalNumItemsToIncludeInWhatIsNew = 10; }
                }
                return m_GlobalNumItemsToIncludeInWhatIsNew.Value;
            }
            set
            {
                if (GlobalNumItemsToIncludeInWhatIsNew == value)
                    return;
                m_settings.Set("NumItemsToIncludeInWhatIsNew", value.ToString());
                m_GlobalNumItemsToIncludeInWhatIsNew = value;
                m_SettingsChanged = true;
            }
        }
        public static Int32 GlobalMaxEnclosuresToOneStepDownload
        {
            get
            {
                // Same caching as above, under the key "maxDownload"; the default is 3.
                if (!m_GlobalMaxEnclosuresToOneStepDownload.HasValue)
                {
                    try
                    {
                        m_GlobalMaxEnclosuresToOneStepDownload = Int32.Parse(m_settings.Get("maxDownload"));
                    }
                    catch { m_GlobalMaxEnclosuresToOneStepDownload = 3; }
                }
                return m_GlobalMaxEnclosuresToOneStepDownload.Value;
            }
            set
            {
                if (GlobalMaxEnclosuresToOneStepDownload == value)
                    return;
                m_settings.Set("maxDownload", value.ToString());
                m_GlobalMaxEnclosuresToOneStepDownload = value;
                m_SettingsChanged = true;
            }
        }
        public static Int32 GlobalMaxEnclosures
        {
            get
            {
                // Same caching, under the key "maxTracks"; the default is 50.
                if (!m_GlobalMaxEnclosures.HasValue)
                {
                    try
                    {
                        m_GlobalMaxEnclosures = Int32.Parse(m_settings.Get("maxTracks"));
                    }
                    catch { m_GlobalMaxEnclosures = 50; }
                }
                return m_GlobalMaxEnclosures.Value;
            }
            set
            {
                if (GlobalMaxEnclosures == value)
                    return;
                m_settings.Set("maxTracks", value.ToString());
                m_GlobalMaxEnclosures = value;
                m_SettingsChanged = true;
            }
        }
        public static TimeSpan GlobalKeepEnclosuresDuration
        {
            get
            {
                if (!m_GlobalKeepEnclosuresDuration.HasValue)
                {
                    try
                    {
                        // Stored as a whole number of days, with 999 days as the default.
                        m_GlobalKeepEnclosuresDuration = new TimeSpan(Int32.Parse(m_settings.Get("maxTrackAge")), 0, 0, 0);
                    }
                    catch { m_GlobalKeepEnclosuresDuration = new TimeSpan(999, 0, 0, 0); }
                }
                return m_GlobalKeepEnclosuresDuration.Value;
            }
            set
            {
                if (GlobalKeepEnclosuresDuration == value)
                    return;
                // The cast drops partial days: assigning 36 hours stores "1", while the cache
                // keeps 36 hours until the next load.
                m_settings.Set("maxTrackAge", ((Int32)value.TotalDays).ToString());
                m_GlobalKeepEnclosuresDuration = value;
                m_SettingsChanged = true;
            }
        }
        public static String TTSHandler
        {
            get
            {
                String val = m_settings.Get("TTSHandler");
                return val ?? String.Empty;
            }
            set
            {
                if (TTSHandler == value)
                    return;
                m_settings.Set("TTSHandler", value);
                m_SettingsChanged = true;
            }
        }

        public static Boolean AutoScreenOffOnPlayback
        {
            get
            {
                String val = m_settings.Get("AutoScreenOffOnPlayback");
                return (val == null ? false : (val == "1"));
            }
            set
            {
                if (AutoScreenOffOnPlayback == value)
                    return;
                m_settings.Set("AutoScreenOffOnPlayback", (value == true ? "1" : "0"));
                m_SettingsChanged = true;
            }
        }
        #endregion

        #region Non settings
        public static String DocumentFileExtension
        {
            // Picks the alternate extension whenever its registry key exists.
            get { return IsUsingAlternateDocumentFileExtension ? AlternateDocumentFileExtension : DefaultDocumentFileExtension; }
        }
        
        public static String DefaultDocumentFileExtension
        {
            get{ return "htm"; }
        }
        public static String AlternateDocumentFileExtension
        {
            get{ return "bphtm"; }
        }
        public static Boolean IsUsingAlternateDocumentFileExtension
        {
            get
            {
                try
                {
                    // Only the presence of the key is checked, and it is closed at once; any
                    // registry error counts as not in use.
                    RegistryKey docKey = Registry.ClassesRoot.OpenSubKey("." + AlternateDocumentFileExtension);
                    if (docKey != null)
                    {
                        docKey.Close();
                        return true;
                    }
                    return false;
                }
                catch { return false; }
            }
        }
        public static Boolean IsHtmExtensionMappedCorrectly
	    {
            get
		    {
                try
                {
                    // A missing handler gives false, and any exception gives true. Otherwise the
                    // result is whether the command line names iexplore.exe, in any letter case.
                    String handlerExe = GetDefaultBrowserCommandLine();
                    if (String.IsNullOrEmpty(handlerExe))
                        return false;
                    else
                        return (handlerExe.IndexOf(@"iexplore.exe", StringComparison.InvariantCultureIgnoreCase) != -1);
                }
                catch { return true; }
            }
        }

        public static String GetDefaultBrowserCommandLine()
        {
            // Follows the .htm key's default value to its class name, then reads that class's
            // Shell\Open\Command default value. Null comes back when either key or the class name
            // is missing.
            RegistryKey fileExtKey = Registry.ClassesRoot.OpenSubKey(".htm");
            if (fileExtKey == null)
                return null;
            String classDef = fileExtKey.GetValue("", "") as String;
            fileExtKey.Close();
            if (String.IsNullOrEmpty(classDef))
                return null;
            // The full key name is built from the root's name because Registry.GetValue takes a
            // complete path.
            return Registry.GetValue(String.Format(@"{0}\{1}\Shell\Open\Command", Registry.ClassesRoot.Name, classDef), "", "") as String;
        }
        public static string GetDefaultHttpHandlerCommandLine()
        {
            // Reads the open command of the "http" class in the same way.
            return Registry.GetValue(String.Format(@"{0}\{1}\Shell\Open\Command", Registry.ClassesRoot.Name, "http"), "", "") as String;
        }

        public static Boolean SwitchToAlternativeDocumentExtension()
        {
            // HKEY_CLASSES_ROOT\.bphtm 
            //      (Default) = "bphtmFile"
            // HKEY_CLASSES_ROOT\bphtmfile\Shell\Open\Command
            //      (Default) = "iexplore.exe file:%1
            try 
            {
                CoreHelper.WriteLogEntry("Switching to Alternate Document Extension!...");
                // Each key in the class chain is created or opened in turn, down to Command.
                RegistryKey regBphtmFile = Registry.ClassesRoot.CreateSubKey(AlternateDocumentFileExtension + "file");
                RegistryKey regShell = regBphtmFile.CreateSubKey("Shell");
                RegistryKey regOpen = regShell.CreateSubKey("Open");
                RegistryKey regCommand = regOpen.CreateSubKey("Command");
                regCommand.SetValue("", @"iexplore.exe file:%1", RegistryValueKind.String);

                regBphtmFile.Close();
                regShell.Close();
                regOpen.Close();
                regCommand.Close();

                // The extension key is pointed at the class created above and marked as HTML
                // content.
                RegistryKey bphtmExtKey = Registry.ClassesRoot.CreateSubKey("." + AlternateDocumentFileExtension);
                bphtmExtKey.SetValue("", AlternateDocumentFileExtension + "file", RegistryValueKind.String);
                bphtmExtKey.SetValue("Content Type", "text/html");
                bphtmExtKey.Close();
                // DocumentFileExtension reads the registry again here, so the log shows the
                // extension now in effect.
                CoreHelper.WriteLogEntry("Switched to '." + DocumentFileExtension + "' extension!");
            }
            catch (Exception ex)
            {
                CoreHelper.WriteLogEntry("Unable to set Alternate Document Extension mappings in the registry! Reason:" + ex.Message);
                // Any registry failure is logged and reported as false.
                return false;
            }
            return true;
        }
        public static Boolean SwitchToDefaultDocumentExtension()
        {
            try
            {
                // Removes the Command key under the class and then the extension key. Once the
                // extension key is gone, IsUsingAlternateDocumentFileExtension reads false.
                Registry.ClassesRoot.DeleteSubKeyTree(AlternateDocumentFileExtension + @"file\Shell\Open\Command");
                Registry.ClassesRoot.DeleteSubKeyTree("." + AlternateDocumentFileExtension);
            }
            catch (Exception ex)
            {
                CoreHelper.WriteLogEntry("Unable to clear the Alternate Document Extension to the registry! Reason:" + ex.Message);
                return false;
            }
            return true;
        }
        #endregion
        #region Privates
        public static void SaveSettings()
        {
            // Does nothing unless a setter, or a read with a write-back default, has changed
            // something.
            if (!m_SettingsChanged)
                return;
            try
            {
                XmlTextWriter tw = new XmlTextWriter(m_settingsPath, Encoding.UTF8);
                tw.WriteStartDocument();
                tw.WriteStartElement("configuration");
                tw.WriteStartElement("appSettings");
                // Writes one add element per key, in collection order; a key holding several
                // values is written as their comma-joined string.
                for (int i = 0; i < m_settings.Count; i++)
                {
                    tw.WriteStartElement("add");
                    tw.WriteAttributeString("key", m_settings.GetKey(i));
                    tw.WriteAttributeString("value", m_settings.Get(i));
                    tw.WriteEndElement();
                }

                tw.WriteEndElement();
                tw.WriteEndElement();
                tw.Close();
                // Cleared only after a complete write, so a failed save leaves the flag set and
                // the next call tries again.
                m_SettingsChanged = false;
            }
            catch (Exception ex)
            {
                CoreHelper.WriteLogEntry("Unable to save the application seetings! Reason:" + ex.Message);

            }
        }
        private static readonly String m_AppInstallPath;
        /// <summary>
        /// Every persisted setting, keyed by its stored name, with values as strings.
        /// </summary>
        private static readonly NameValueCollection m_settings = new NameValueCollection();
        private static readonly String m_settingsPath;
        /// <summary>
        /// Cache for ActiveFeedCategory, filled on its first read.
        /// </summary>
        private static FeedCategory m_ActiveFeedCategory;
        /// <summary>
        /// Caches filled on first read by the matching Global properties and updated by their
        /// setters.
        /// </summary>
        private static TimeSpan? m_GlobalKeepEnclosuresDuration;
        private static Int32? m_GlobalMaxEnclosures;
        private static Int32? m_GlobalMaxEnclosuresToOneStepDownload;
        private static Int32? m_GlobalNumItemsToIncludeInWhatIsNew;
        /// <summary>
        /// Raised by any stored change and cleared by a successful SaveSettings.
        /// </summary>
        private static Boolean m_SettingsChanged;
        #endregion
    }
}
