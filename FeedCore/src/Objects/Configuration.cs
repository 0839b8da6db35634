/*
 * Keeps the user's preferences in a static key/value collection, loaded once from Settings.xml in
 * the install folder, and derives fixed file and folder paths from that same folder. Each typed
 * property parses its string entry on read and falls back to a default when the key is missing or
 * cannot be parsed. Each setter stores a value only when it differs from the current one, and then
 * marks the collection as changed. SaveSettings writes the whole collection back as
 * configuration/appSettings/add elements, and writes nothing unless a setter changed a value since
 * the last load or save.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Specialized;
using symenia.Mobile.EvviDor.FeedCore;
using System.Reflection;

namespace symenia.Mobile.EvviDor.Objects
{
  public class Configuration 
  {
    /// <summary>
    /// The executing assembly's folder, taken from its CodeBase. Every path property below is built
    /// on it.
    /// </summary>
    static string m_AppInstallPath;

    /// <summary>
    /// Holds every setting as a string keyed by name. A key that appears twice in the file is kept
    /// once, with both values joined by a comma, because Add appends to an existing key.
    /// </summary>
    static NameValueCollection m_settings = new NameValueCollection();

    /// <summary>
    /// Set by any setter that changes a value, and checked and cleared by SaveSettings.
    /// </summary>
    static bool m_SettingsChanged = false;
    static string m_settingsPath;

    static Configuration()
    {
      //Never use hardcoded paths!
      m_AppInstallPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
      m_settingsPath = ApplicationInstallPath +  @"\Settings.xml";

      if (File.Exists(m_settingsPath))
      {
        try
        {
          XmlDocument doc = new XmlDocument();
          // With no resolver, external entities or DTDs referenced by the file are not fetched
          // while loading.
          doc.XmlResolver = null;
          doc.Load(m_settingsPath);
          XmlElement  root = doc.DocumentElement;
          // Only the children of the root's first child node are read, which matches the layout
          // SaveSettings writes. Each of them must carry both a key and a value attribute. If
          // reading fails partway, the entries read before the failure remain.
          XmlNodeList nodes = root.ChildNodes.Item(0).ChildNodes;
          foreach (XmlNode node in nodes)
          {
            m_settings.Add(node.Attributes["key"].Value, node.Attributes["value"].Value);
          }
        }
        catch (Exception ex)
        {
          // The class stays usable with partial or empty settings, since every getter then returns
          // its default.
          FeedCore.CoreHelper.WriteLogEntry("Unable to read application settings! Reason:" + ex.Message);
        }
      }

      //If we can't load settings - no sense in restoring them right away
      m_SettingsChanged = false;
    }

    #region Public Properties

    public static string LogFilePath
    {
      // These locations always sit under the install folder and cannot be changed through
      // settings.
      get { return ApplicationInstallPath + @"\BeyondPodLog.txt"; }
    }

    public static string EnclosureDownloadHistoryFilePath
    {
      get { return ApplicationInstallPath + @"\BeyondPodHistory.bin"; }
    }

    public static string TraceFilePath
    {
      get { return ApplicationInstallPath + @"\BeyondPodTrace.txt"; }
    }

    public static string FeedUpdateLogFilePath
    {
      get { return ApplicationInstallPath + @"\FeedUpdateLog.htm"; }
    }

    public static Uri HelpFilePath
    {
      get { return new Uri(ApplicationInstallPath + @"\Help\Index.htm",UriKind.Absolute); }
    }

    public static string ExportedOPMLPath
    {
      get { return ApplicationInstallPath + @"\BeyondPodFeeds.opml"; }
    }

    public static string ProductVersion
    {
      // Reports the version of the assembly that calls this property, which need not be this one.
      get { return System.Reflection.Assembly.GetCallingAssembly().GetName().Version.ToString(); }
    }

    public static Uri VersionCheckPath
    {
      get { return new Uri(@"http://updates.example/versioncheck.aspx?v=" + ProductVersion, UriKind.Absolute); }
    }

    public static string ApplicationInstallPath
    {
      get { return m_AppInstallPath; }
    }

    public static string RssTemplatesPath
    {
      get { return ApplicationInstallPath + @"\RSSTemplates"; }
    }

    public static string DefaultDownloadPath
    {
      get { return ApplicationInstallPath + @"\Downloads"; }
    }

    public static string RssCachePath
    {
      get { return ApplicationInstallPath + @"\RSSCache"; }
    }

    public static string TrackStatePath
    {
      get { return ApplicationInstallPath + @"\TrackState.xml"; }
    }

    public static string EnclosureDownloadPath
    {
      get
      {
        String s = m_settings.Get("FeedRootPath");
        // A missing key reads as an empty string, never null.
        return s != null ? s : string.Empty;
      }
      set
      {
        //No changes
        if (EnclosureDownloadPath == value)
          return;

        // Set replaces any earlier value. Because of the early return above, assigning the current
        // value leaves m_SettingsChanged untouched and triggers no save.
        m_settings.Set("FeedRootPath", value);
        m_SettingsChanged = true;
      }
    }

    public static string LastImportedOPMLPath
    {
      get
      {
        string k = m_settings.Get("LastImportedOPMLPath");
        // An unset or empty value falls back to Opml\top100.xml under the install folder.
        // Assigning that default path explicitly therefore counts as no change.
        if (string.IsNullOrEmpty(k))
          return System.IO.Path.Combine(ApplicationInstallPath, "Opml\\top100.xml");
        return k;
      }
      set
      {
        //No changes
        if (LastImportedOPMLPath == value)
          return;

        m_settings.Set("LastImportedOPMLPath", value);
        m_SettingsChanged = true;
      }
    }

    public static string LastPlayedTrackPath
    {
      get
      {
        String k = m_settings.Get("LastPlayedTrackPath");
        return k ==null ? string.Empty : k;
      }
      set
      {
        //No changes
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
        String k = m_settings.Get("LastActiveScreen");
        try
        {
          // A missing key or a stored value that is not an integer reads as 0.
          return k == null ? 0 : Int32.Parse(k);
        }
        catch
        {
          return 0;
        }
      }
      set
      {
        //No changes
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
            string k = m_settings.Get("ShortSkipInterval");
            try
            {
                // Int32.Parse throws on null as well as on bad text, so a missing key and an
                // unparsable value both end in the catch and return 5.
                return Int32.Parse(k);
            }
            catch
            {
                return 5;
            }
        }
      set
      {
        //No changes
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
          string k = m_settings.Get("LongSkipInterval");
          try
          {
              // Follows the same fallback rule as ShortSkipInterval, with 30 as the default.
              return Int32.Parse(k);
          }
          catch
          {
              return 30;
          }
      }
      set
      {
        //No changes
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
          string k = m_settings.Get("MediaEndAction");
          try
          {
              // The parsed integer is cast without a range check, so any number is accepted, even
              // one that matches no named member. Only a missing or non-numeric value gives
              // PlayNext.
              return (CoreHelper.MediaEndAction)Int32.Parse(k);
          }
          catch
          {
              return CoreHelper.MediaEndAction.PlayNext;
          }
      }
      set
      {
        //No changes
        if (MediaEndAction == value)
          return;

        m_settings.Set("MediaEndAction", ((int)value).ToString());
        m_SettingsChanged = true;
      }
    }

    public static Guid LastSelectedFeed
    {
      get
      {
        string SelectedFeed = m_settings.Get("LastSelectedFeed");
        if (string.IsNullOrEmpty(SelectedFeed))
          return Guid.Empty;

        try
        {
          //Guarantee no exception will occur - if we cannot convert the guid we return empty
          return new Guid(SelectedFeed);
        }
        catch
        {
          // Malformed text therefore reads the same as an unset key: Guid.Empty.
          return Guid.Empty;
        } 
      }
      set
      {
        //No changes
        if (LastSelectedFeed == value)
          return;

        m_settings.Set("LastSelectedFeed", value.ToString());
        m_SettingsChanged = true;
      }
    }

    public static bool ShowUnsupportedFileTypes
    {
      get 
      {
        String k = m_settings.Get("ShowUnsupportedFileTypes");
        if (k == null)
          return false;
        // Only the exact string "1" means true. "0", "true" or any other text reads as false.
        return k == "1" ? true : false;
      }
      set
      {
        //No changes
        if (ShowUnsupportedFileTypes == value)
          return;

        m_settings.Set("ShowUnsupportedFileTypes", value ? "1" : "0");
        m_SettingsChanged = true;
      }
    }

    public static string ShortcutKeys
    {
      get
      {
        String k = m_settings.Get("ShortcutKeys");
        return k == null ? string.Empty : k;
      }
      set 
      {
        //No changes
        if (ShortcutKeys == value)
          return;

        m_settings.Set("ShortcutKeys", value);
        m_SettingsChanged = true;
      }
    }

    public static CoreHelper.PlayerView PlayerView
    {
      get
      {
        String k = m_settings.Get("PlayerView");
        if (k == null)
          return CoreHelper.PlayerView.Small;
        try
        {
            // Uses the same unchecked cast as MediaEndAction. A missing key and non-numeric text
            // both give Small.
            Int32 v = Int32.Parse(k);
            return (CoreHelper.PlayerView)v;
        }
        catch (Exception)
        {
            return CoreHelper.PlayerView.Small;
        }
      }
      set
      {
        //No changes
        if (PlayerView == value)
          return;

        m_settings.Set("PlayerView", ((int)value).ToString());
        m_SettingsChanged = true;
      }
    }

    public static Int32 TraceLevel
    {
      get
      {
        String k = m_settings.Get("TraceLevel");
        if (k == null)
          return 0;

        try
        {
            return Int32.Parse(k);
        }
        catch (Exception)
        {
            return 0;
        }
      }
      set
      {
        //No changes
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
        String k = m_settings.Get("FeedsSortOrder");
        if (k == null)
          return CoreHelper.SortOrder.ByNameAsc;
        try
        {
            Int32 o = Int32.Parse(k);
            return (CoreHelper.SortOrder)o;
        }
        catch (Exception)
        {
            return CoreHelper.SortOrder.ByNameAsc;
        }

      }
      set
      {
        //No changes
        if (FeedsSortOrder == value)
          return;

        m_settings.Set("FeedsSortOrder", ((int)value).ToString());
        m_SettingsChanged = true;
      }
    }

    public static CoreHelper.SortOrder TracksSortOrder
    {
      get
      {
        String k = m_settings.Get("TracksSortOrder");
        if (k == null)
          return CoreHelper.SortOrder.ByNameAsc;

        try
        {
            Int32 o = Int32.Parse(k);
            return (CoreHelper.SortOrder)o;
        }
        catch (Exception)
        {
            return CoreHelper.SortOrder.ByNameAsc;
        }
      }
      set
      {
        //No changes
        if (TracksSortOrder == value)
          return;

        m_settings.Set("TracksSortOrder", ((int)value).ToString());
        m_SettingsChanged = true;
      }
    }

    public static Int32 VolumeLevel
    {
      get
      {
          String k = m_settings.Get("VolumeLevel");
          try
          {
              return Int32.Parse(k);
          }
          catch
          {
              // Both a missing key and an unparsable value give a volume of 70.
              return 70;
          }
      }
      set
      {
        //No changes
        if (VolumeLevel == value)
          return;

        m_settings.Set("VolumeLevel", value.ToString());
        m_SettingsChanged = true;
      }
    }

    public static string OriginalPlayerSkinPath
    {
      get
      {
        string k = m_settings.Get("OriginalPlayerSkin");
        return k == null ? string.Empty : k;
      }
      set
      {
        //No changes
        if (OriginalPlayerSkinPath == value)
          return;

        m_settings.Set("OriginalPlayerSkin", value);
        m_SettingsChanged = true;
      }
    }

    public static string DefaultDocFontSize
    {
      get
      {
        string k = m_settings.Get("DocumentFontSize");
        // The default is the name of HtmlFontSize.medium, so the property returns the text
        // "medium" rather than a number.
        return k == null ? CoreHelper.HtmlFontSize.medium.ToString() : k;
      }
      set
      {
        //No changes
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
          string k = m_settings.Get("AutoCollapse");
          try
          {
              return Int32.Parse(k);
          }
          catch
          {
              // Both a missing key and an unparsable value give 500.
              return 500;
          }
      }
      set
      {
        //No changes
        if (AutoCollapseLevel == value)
          return;

        m_settings.Set("AutoCollapse", value.ToString());
        m_SettingsChanged = true;
      }
    }

    public static FeedCategory ActiveFeedCategory
    {
      get
      {
        string k = m_settings.Get("ActiveCategory");
        if (string.IsNullOrEmpty(k))
          return CategoryManager.AllFeeds;

        // The category is stored by its Value. A value that no longer matches any category makes
        // GetCategoryByValue return CategoryNull, which is replaced by AllFeeds, so the getter
        // never returns CategoryNull.
        FeedCategory c = CategoryManager.GetCategoryByValue(k);
        //This category doesn't exists anymore
        if (c == CategoryManager.CategoryNull)
          c = CategoryManager.AllFeeds;
        return c;
      }
      set
      {
        // Compares with the resolved getter value. If the stored category no longer exists,
        // assigning AllFeeds counts as no change and the old key is kept.
        if (ActiveFeedCategory == value)
          return;

        m_settings.Set("ActiveCategory", value.Value);
        m_SettingsChanged = true;
      }
    }

    public static string FeedCategories
    {
      get
      {
        string c = m_settings.Get("FeedCategories");
        // All categories are held in one pipe-separated string. An unset or empty value gives four
        // built-in names.
        return string.IsNullOrEmpty(c) ? @"News|Technology|Entertainment|Software" : c;
      }
      set
      {
        if (FeedCategories == value)
          return;

        m_settings.Set("FeedCategories", value);
        m_SettingsChanged = true;
      }
    }
    #endregion

    public static void SaveSettings()
    {
      // Returns without writing unless some setter changed a value since loading or the last save.
      if (!m_SettingsChanged)
        return;
      try
      {
        // Overwrites Settings.xml in full, encoded as UTF-8.
        XmlTextWriter writer = new XmlTextWriter(m_settingsPath, Encoding.UTF8);
      
        writer.WriteStartDocument();
        writer.WriteStartElement("configuration");
        writer.WriteStartElement("appSettings");

        for (int x = 0; x < m_settings.Count; x++)
        {
          writer.WriteStartElement("add");

          writer.WriteAttributeString("key", m_settings.GetKey(x));
          // For a key holding several values, Get(x) returns them joined by commas, so they are
          // written back as a single value.
          writer.WriteAttributeString("value", m_settings.Get(x));

          writer.WriteEndElement();
        }

        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.Close();
      }
      catch (Exception ex)
      {
        FeedCore.CoreHelper.WriteLogEntry("Unable to save the application seetings! Reason:" + ex.Message);
        // The flag stays set, so the next save writes the changes again.
        return;
      }
      m_SettingsChanged = false;

    } 
  }
}
