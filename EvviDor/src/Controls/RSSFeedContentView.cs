/*
 * Shows one feed's cached RSS content in an embedded browser, starts and reports feed updates, and
 * turns clicks on special local links into application commands. Assigning CurrentFeed either
 * starts an update through the catcher or loads the cached feed; a finished download comes back
 * through OnFeedDownloaded into OnNewFeedAvailable. Catcher callbacks can arrive off the UI
 * thread, so the handlers re-enter themselves through Invoke. A display of the generated feed page
 * goes through the blank page: SetURL parks the target in the static m_CurrentDocument, and
 * OnDocumentCompleted rebuilds the page and navigates to it. CurrentRssFeed being null means no
 * content is loaded, which changes how refresh, navigation and download status are handled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using symenia.Mobile.EvviDor.Objects;
using static symenia.Mobile.EvviDor.Objects.Helpers;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;
using symenia.Mobile.EvviDor.FeedCore.RSS.Templates;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.UiCore;
using symenia.Mobile.EvviDor.UiCore.GDI;

using symenia.Mobile.EvviDor.Properties;

namespace symenia.Mobile.EvviDor.Controls
{
  public partial class RSSFeedContentView : WebBrowser, IView
  {
    #region Private Constants
    /// <summary>
    /// Intermediate navigation target: SetURL loads this first, and the real document is loaded
    /// from OnDocumentCompleted once it completes.
    /// </summary>
    static readonly Uri m_BlankDocument = new Uri("about:blank");
    /// <summary>
    /// Text file written by SpeakCurrentDocument and handed to the configured speech handler.
    /// </summary>
    static readonly Uri m_DefaultTTSDocument = new Uri(Path.Combine(Configuration.RssCachePath, "BeyondPodTTSFeed.txt"));
    /// <summary>
    /// Generated feed page, rebuilt by ConstructDefaultDocument each time it is about to be shown.
    /// </summary>
    static readonly Uri m_DefaultDocument = new Uri(Path.Combine(Configuration.RssCachePath, "BeyondPodFeed." + Configuration.DocumentFileExtension));
    /// <summary>
    /// Page used for info and load-error messages that the templating engine writes to disk.
    /// </summary>
    static readonly Uri m_InfoDocument = new Uri(Path.Combine(Configuration.RssCachePath, "BeyondPodInfo." + Configuration.DocumentFileExtension));
    #endregion

    #region Private Static Vars
    /// <summary>
    /// Document waiting to be loaded after the blank page completes; it is consumed and cleared in
    /// OnDocumentCompleted. Being static, it is shared by every instance.
    /// </summary>
    static Uri m_CurrentDocument;
    #endregion

    #region Private Vars
    /// <summary>
    /// Performs feed downloads and reports back through the five events wired in the constructor.
    /// </summary>
    private readonly RSSFeedCatcher m_Catcher = new RSSFeedCatcher();
    /// <summary>
    /// Path prefixes of pages that count as local content rather than web pages. Index 0 is the
    /// feed-page prefix, which BrowserRefresh and OnNavigating also use directly.
    /// </summary>
    private readonly Uri[] m_StartingPoints;
    private Feed m_CurrentFeed;
    /// <summary>
    /// Set when a refresh was requested while the view was hidden; honoured and cleared by the next
    /// CurrentFeed assignment.
    /// </summary>
    private bool m_RefreshOnVisible;
    #endregion

    #region Events
    public event EventHandler BackClick;
    public event NavigationEvent Navigation;
    #endregion

    #region Constructor
    public RSSFeedContentView()
    {
      m_Catcher.FeedDownloaded += OnFeedDownloaded;
      m_Catcher.FeedUpdateError += OnFeedUpdateError;
      m_Catcher.FeedUpdateProgress += OnFeedUpdateProgress;
      m_Catcher.FeedUpdateStarted += OnFeedUpdateStarted;
      m_Catcher.FeedUpdateTerminated += OnFeedUpdateTerminated;
      BrowserCtrl.Navigating += OnNavigating;
      BrowserCtrl.Navigated += OnNavigated;
      BrowserCtrl.DocumentCompleted += OnDocumentCompleted;

      // Entries are matched as path prefixes, so the first one, which has no extension, covers the
      // generated feed page whatever its extension. Null entries are skipped by IsShowingWebPage.
      m_StartingPoints = new Uri[]
      {
        new Uri(Path.Combine(FeedCore.Configuration.RssCachePath, @"BeyondPodFeed")),
        Configuration.HelpFilePath,
        new Uri(Configuration.FeedUpdateLogFilePath),
        Configuration.VersionCheckURL,
        m_InfoDocument,
        Configuration.SuggestFeatureURL,
        Configuration.DonateURL
      };
    }
    #endregion

    #region Public Propeties
    public Feed CurrentFeed
    {
      get { return m_CurrentFeed; }
      set
      {
        // Reloads when the feed is a different object, when nothing is loaded yet, or when the
        // current feed reports new content. Reassigning the same loaded feed only performs a
        // pending refresh.
        if (!ReferenceEquals(m_CurrentFeed, value) || CurrentRssFeed == null || (m_CurrentFeed != null && m_CurrentFeed.HasNewContent))
        {
          m_CurrentFeed = value;
          ViewManager.RefreshTitle();
          if (m_CurrentFeed != null)
          {
            m_CurrentFeed.HideReadItems = Configuration.HideReadItems;
          }
          try
          {
            if (m_CurrentFeed != null)
            {
              if (m_CurrentFeed.HasUrl)
              {
                // Cleared so that OnNewFeedAvailable reloads from the cache instead of treating
                // the feed as unchanged.
                CurrentRssFeed = null;
                // A feed whose last update failed is not fetched again automatically; its cached
                // copy is shown instead.
                if (Configuration.UpdateOnFeedOpen && !m_CurrentFeed.UpdateFailed)
                {
                  UpdateFeedContent(true);
                }
                else
                {
                  OnNewFeedAvailable(m_CurrentFeed);
                }
              }
              else
              {
                // A feed without a URL only produces a beep; the page stays as it was.
                Helpers.Beep();
              }
            }
          }
          catch (Exception)
          {
            MessageBoxEx.Show(Resources.UnableToOpenFeedUrl,
              Resources.UnableToOpenFeedUrlTitle,
              MessageBoxButtons.OK,
              MessageBoxIcon.Warning,
              MessageBoxDefaultButton.Button1);
          }
        }
        else if(m_RefreshOnVisible)
        {
          BrowserCtrl.Refresh();
        }
        // Cleared on both paths, so a deferred refresh never carries over to a later assignment.
        m_RefreshOnVisible = false;
        CustomizeMenus();
      }
    }
    public bool IsShowingWebPage
    {
      get
      {
        // A missing URL or an empty path counts as local content.
        if (BrowserCtrl.Url == null || BrowserCtrl.Url.AbsolutePath.Length == 0)
        {
          return false;
        }

        if (BrowserCtrl.Url.Equals(m_BlankDocument))
        {
          return false;
        }
        // For example, any URL whose path starts with the cache folder's feed-page prefix counts
        // as local content, so the back menu reads Feeds rather than Go Back.
        foreach (Uri startingPoint in m_StartingPoints)
        {
          if (startingPoint != null && BrowserCtrl.Url.AbsolutePath.StartsWith(startingPoint.AbsolutePath))
          {
            return false;
          }
        }
        return true;
      }
    }
    public bool IsUpdating
    {
      get { return m_Catcher.IsUpdating; }
    }
    public bool IsBrowserBusy
    {
      get { return BrowserCtrl.IsBusy; }
    }
    public string Title
    {
      get
      {
        // For example, a feed named News with unread items and 12 loaded items gives ":News (12)".
        // Without loaded content the count is left out.
        return m_CurrentFeed != null
          ? (m_CurrentFeed.HasUnreadItems ? ":" : string.Empty) + m_CurrentFeed.Name +
              (CurrentRssFeed != null ? " (" + CurrentRssFeed.Items.Count + ")" : string.Empty)
          : "Feed Content";
      }
    }
    public MainMenu ViewMenu
    {
      get { return MenuManager.GetMenu(ViewNames.FeedContent); }
    }
    /// <summary>
    /// Null until a cache load succeeds. Null also stops OnNavigating from acting on feed-page
    /// links and from redirecting web links.
    /// </summary>
    public RssFeed CurrentRssFeed { get; private set; }
    #endregion

    #region IView Methods
    public void OnBeforeActivate()
    {
    }
    public Bitmap CreateScreenShot()
    {
      return Gdi.CreateControlSnapshot(this);
    }
    public void OnAfterDeactivate()
    {
    }
    public void OnAfterActivate()
    {
      BrowserCtrl.Focus();
    }
    #endregion

    #region Public Methods
    public void SetURL(Uri aUri, bool showInfo)
    {
      // Marshals to the UI thread, because this runs from catcher callbacks as well.
      if (InvokeRequired)
      {
        Invoke(new SetUrlDelegate(SetURL), new object[] { aUri, showInfo });
        return;
      }
      // The feed page, and a reload of the URL already shown, go through the blank page. The
      // target is remembered for OnDocumentCompleted, which regenerates the feed page or reloads
      // the target.
      if (aUri.Equals(m_DefaultDocument) ||
        (BrowserCtrl.Url != null && BrowserCtrl.Url.Equals(aUri)))
      {
        m_CurrentDocument = aUri;
        SetURLInternal(m_BlankDocument);
      }
      else
      {
        if (showInfo)
        {
          // Placeholder shown until the requested page replaces it.
          SetDocumentTextTo("Loading ...");
        }
        SetURLInternal(aUri);
      }

      if (BrowserCtrl.Visible)
      {
        BrowserCtrl.Focus();
      }
    }
    private void SetDocumentTextTo(string text)
    {
      SetDocumentText(string.Format("<h3 align='center' style='color: {0};'>{1}</h3>", CoreHelper.SYS_COLOR_A, text));
    }
    public void SetExternalURL(Uri aUri, string title)
    {
      if (InvokeRequired)
      {
        Invoke(new SetExternalUrlDelegate(SetExternalURL), new object[] { aUri, title });
        return;
      }
      // With no feed and no content, OnNavigating returns early, so the external page and its
      // links open inside this browser.
      m_CurrentFeed = null;
      CurrentRssFeed = null;
      ViewManager.TrySetTitle(title);
      SetURL(aUri, true);
    }
    public void NavigateBack()
    {
      // Back history is used only on web pages; on local content it just beeps.
      if (IsDNSUrl(BrowserCtrl.Url) || IsShowingWebPage)
      {
        BrowserCtrl.GoBack();
      }
      else
      {
        Helpers.Beep();
      }
    }
    public void BrowserStop()
    {
      BrowserCtrl.Stop();
    }
    public void BrowserRefresh()
    {
      // On the feed page, or with nothing shown, the page is regenerated from the cache rather
      // than reloaded. Clearing CurrentRssFeed forces OnNewFeedAvailable to load again, for
      // example after read items are unhidden.
      if (m_CurrentFeed != null && (BrowserCtrl.Url == null ||
        BrowserCtrl.Url.AbsolutePath.StartsWith(m_StartingPoints[0].AbsolutePath)))
      {
        CurrentRssFeed = null;
        OnNewFeedAvailable(m_CurrentFeed);
      }
      else
      {
        BrowserCtrl.Refresh();
      }
    }
    /// <summary>
    /// Requires m_CurrentFeed to be non-null, since it is dereferenced after the two guards.
    /// </summary>
    public void UpdateFeedContent(bool showInfoMsg)
    {
      if (m_Catcher != null)
      {
        if (m_Catcher.IsUpdating)
        {
          MessageBoxEx.Show(Resources.AnotherDownloadInProgressMsg,
            Resources.AnotherDownloadInProgressTitle,
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning,
            MessageBoxDefaultButton.Button1);
          return;
        }
        else if (CoreHelper.IsDeviceConnected() == false)
        {
          MessageBoxEx.Show(Resources.DeviceNotConnectedMsg,
            Resources.DeviceNotConnectedTitle,
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning,
            MessageBoxDefaultButton.Button1); return;
        }
        // Aggregate feeds skip the info page; only the title shows the generating state.
        if (showInfoMsg && !m_CurrentFeed.IsAggregate)
        {
          RssTemplatingEngine.TransformNoCachedFeedInfo(CurrentFeed.Name, m_InfoDocument.LocalPath);
          SetURL(m_InfoDocument, false);
        }
        ViewManager.SetCustomTitle(m_CurrentFeed.IsAggregate ? "Generating..." : "Updating...", true);
        // Progress, completion, error and cancel are reported asynchronously through the catcher
        // events.
        m_Catcher.InitializeCatcher(m_CurrentFeed);
        m_Catcher.UpdateFeed(true);
      }
    }
    public void StopFeedUpdate()
    {
      m_Catcher.Stop();
    }
    /// <summary>
    /// Rebuilds only when the track belongs to the displayed feed and its content is loaded;
    /// otherwise the status change is ignored here.
    /// </summary>
    public void UpdateDownloadStaus(Feed feed, Track track)
    {
      if (!ReferenceEquals(CurrentFeed, feed))
        return;

      if (CurrentRssFeed == null)
        return;

      if (ConstructDefaultDocument())
      {
        RefreshOnVisible();
      }
    }
    /// <summary>
    /// A hidden view defers the refresh until the next CurrentFeed assignment.
    /// </summary>
    public void RefreshOnVisible()
    {
      if (Visible)
      {
        BrowserCtrl.Refresh();
      }
      else
      {
        m_RefreshOnVisible = true;
      }
    }
    public void GoBackToContent()
    {
      SetURL(m_DefaultDocument, false);
    }
    #endregion

    #region Private Properties
    private WebBrowser BrowserCtrl
    {
      // The control is itself the browser; the property only gives that role a name.
      get { return this; }
    }
    #endregion

    #region Overrides
    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Left and Right become Navigation events and never reach the browser. Other keys go to the
      // base class first, then to the shortcut manager if still unhandled.
      switch (e.KeyCode)
      {
        case Keys.Left:
          OnNavigation(NavigationDirection.Back);
          e.Handled = true;
          break;
        case Keys.Right:
          OnNavigation(NavigationDirection.Forward);
          e.Handled = true;
          break;
      }

      if (!e.Handled)
      {
        base.OnKeyDown(e);
        if (!e.Handled)
        {
          e.Handled = ShortcutKeyManager.HandleKey(e.KeyCode);
        }
      }
    }
    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      if (e.KeyChar == 27)
      {
        // Escape - capture it and do not pass forward, handle it internally!
        e.Handled = true;
        if (BackClick != null)
        {
          BackClick(this, null);
        }
      }
    }
    #endregion

    #region Event Handlers
    private void OnFeedUpdateTerminated(Feed aFeed)
    {
      if (InvokeRequired)
      {
        Invoke(new UpdateDelegate(OnFeedUpdateTerminated), new object[] { aFeed });
        return;
      }
      // Cancellation leaves the page as it was and changes only the title and menus.
      ViewManager.SetCustomTitle("Canceled!", false);
      CustomizeMenus();
    }
    private void OnFeedUpdateStarted(Feed aFeed)
    {
      if (InvokeRequired)
      {
        Invoke(new UpdateDelegate(OnFeedUpdateStarted), new object[] { aFeed });
        return;
      }
      ViewManager.SetCustomTitle("Connecting...", true);
      CustomizeMenus();
    }
    private void OnFeedUpdateProgress(Feed aFeed)
    {
      if (InvokeRequired)
      {
        Invoke(new UpdateDelegate(OnFeedUpdateProgress), new object[] { aFeed });
        return;
      }
      // When the total size is unknown (zero or less), only the amount received so far is shown;
      // otherwise a percentage of the total is shown.
      if (aFeed.UpdateSize <= 0)
      {
        ViewManager.SetCustomTitle(string.Format("Updated {0}", CoreHelper.GetFileLengthAsString(aFeed.UpdatedPortion)), true);
      }
      else
      {
        ViewManager.SetCustomTitle(string.Format(" {0}% of {1}", aFeed.UpdatePercent, CoreHelper.GetFileLengthAsString(aFeed.UpdateSize)), true);
      }
    }
    private void OnFeedUpdateError(Feed aFeed, Exception ex)
    {
      if (InvokeRequired)
      {
        Invoke(new UpdateErrorDelegate(OnFeedUpdateError), new object[] { aFeed, ex });
        return;
      }
      ViewManager.SetCustomTitle("Failed!", false);
      // Marks the feed so that the CurrentFeed setter will not update it again automatically when
      // it is opened.
      aFeed.UpdateFailed = true;
      SetDocumentText(RssTemplatingEngine.FormatFeedLoadError(aFeed.Name, "Feed update failed!<br/>" + ex.Message));
      CustomizeMenus();
    }
    private void OnFeedDownloaded(Feed aFeed)
    {
      // OnNewFeedAvailable performs the switch to the UI thread itself.
      ViewManager.SetCustomTitle("Loading...", false);
      OnNewFeedAvailable(aFeed);
    }
    private void OnNewFeedAvailable(Feed aFeed)
    {
      if (InvokeRequired)
      {
        Invoke(new UpdateDelegate(OnNewFeedAvailable), new object[] { aFeed });
        return;
      }
      CustomizeMenus();
      try
      {
        Cursor.Current = Cursors.WaitCursor;
        bool hasNewContent = false;
        // Loads only when nothing is loaded or the feed has new content; otherwise the content is
        // treated as unchanged.
        if (CurrentRssFeed == null || CurrentFeed.HasNewContent)
        {
          ViewManager.TrySetTitle("Loading...");

          CurrentRssFeed = RssFeedCache.LoadFromCache(CurrentFeed);
          if (CurrentRssFeed != null)
          {
            // Old read-history records are purged before the feed's read status is synchronised
            // from the loaded items.
            ItemReadHistory.PurgeOldRecordsForFeed(CurrentRssFeed);
            CurrentRssFeed.SyncOwnerFeedReadStatus();
          }

          hasNewContent = true;
        }
        if (CurrentRssFeed == null)
        {
          // Nothing is cached, so a download is started. Its result arrives back here through
          // OnFeedDownloaded.
          UpdateFeedContent(true);
        }
        else
        {
          System.Windows.Forms.Application.DoEvents();
          if (hasNewContent)
          {
            m_CurrentFeed.UpdateNameIfDefault(CurrentRssFeed.Title);
            // Goes through the blank page; the feed page itself is generated in
            // OnDocumentCompleted.
            SetURL(m_DefaultDocument, false);
            ViewManager.Feeds.NotifyFeedStatusChanged(m_CurrentFeed);
          }
          else
          {
            ViewManager.SetCustomTitle("Feed Unchanged!", false);
            System.Windows.Forms.Application.DoEvents();
            // The short pause keeps "Feed Unchanged!" visible before the finally block resets the
            // title.
            System.Threading.Thread.Sleep(700);
          }
        }
      }
      catch (CoreHelper.EncounteredOpmlFeedException)
      {
        // The feed turned out to be an outline list: it is retyped and handed to the feed import
        // instead of being shown.
        Cursor.Current = Cursors.Default;
          CurrentFeed.Type = FeedType.OPMLFeed;
          CommandManager.CmdImportFeeds(CurrentFeed);
      }
      catch (Exception ex)
      {
        // On a load error, the info page is shown if its template could be written; otherwise the
        // error HTML is set directly.
        CurrentRssFeed = null;
        if (RssTemplatingEngine.TransformFeedLoadError(CurrentFeed.Name, ex.Message, m_InfoDocument.LocalPath))
        {
          SetURL(m_InfoDocument, false);
        }
        else
        {
          SetDocumentText(RssTemplatingEngine.FormatFeedLoadError(CurrentFeed.Name, ex.Message));
        }
      }
      finally
      {
        Cursor.Current = Cursors.Default;
        // Clearing the flag means a later assignment of the same feed will not reload it. This
        // block requires CurrentFeed to be non-null.
        CurrentFeed.HasNewContent = false;
        ViewManager.RefreshTitle();
      }
    }
    private void OnNavigation(NavigationDirection i_direction)
    {
      if(Navigation != null)
      {
        Navigation(this, i_direction);
      }
    }
    private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
    {
      // Trace: SetURL(feed page) parks the target and loads the blank page. The first completion
      // builds the page and navigates to it. The second completion finds m_CurrentDocument null,
      // so it only updates the title and menus.
      bool updated = false;

      if (m_CurrentDocument != null)
      {
        if (m_CurrentDocument.Equals(m_DefaultDocument))
        {
          // When no content is loaded, nothing is built and the blank page stays.
          if (ConstructDefaultDocument())
          {
            updated = true;
          }
        }
        else
        {
          updated = true;
        }
      }
      if (updated)
      {
        SetURLInternal(m_CurrentDocument);
      }
      // Cleared so that completion of the real document does not start another navigation.
      m_CurrentDocument = null;
      ViewManager.TrySetTitle(Title);
      CustomizeMenus();
    }
    private void OnNavigated(object sender, WebBrowserNavigatedEventArgs e)
    {
      CustomizeMenus();
    }
    private void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
    {
      // Without loaded content, only the download-update, update-feed and stop-update link markers
      // are acted on. Every other link, web links included, navigates normally.
      if (CurrentRssFeed == null)
      {
        if (e.Url.ToString().EndsWith("BeyondPodDownloadUpdate"))
        {
          e.Cancel = true;
          CommandManager.CmdDownloadApplicationUpdate(e.Url);
        }
        else if (e.Url.ToString().EndsWith("BeyondPodUpdateFeed"))
        {
          e.Cancel = true;
          UpdateFeedContent(false);
        }
        else if (e.Url.ToString().EndsWith("BeyondPodStopUpdate"))
        {
          e.Cancel = true;
          StopFeedUpdate();
        }
        return;
      }

      // Local file links outside the feed-page prefix are command links or track paths. Navigation
      // is cancelled up front and the end of the link chooses the action.
      if (e.Url.Scheme == Uri.UriSchemeFile && !e.Url.AbsolutePath.StartsWith(m_StartingPoints[0].AbsolutePath))
      {
        e.Cancel = true;
        if (e.Url.ToString().EndsWith("BeyondPodDownloadAllPodcasts"))
        {
          var toDownload = new List<KeyValuePair<Feed, RssEnclosure>>();
          var enclosures = CurrentRssFeed.GetDownloadableEnclosures();

          // Beeps when there is no feed or nothing downloadable.
          if (CurrentFeed != null && enclosures.Count > 0)
          {
            // Nothing is queued if the feed still has no download path afterwards.
            if (!FeedRepository.EnsureFeedHasDownloadPath(CurrentFeed))
              return;
            // Loaded again, so that the enclosures of a feed that gets its download folder only now know where their files go.
            CurrentRssFeed = RssFeedCache.LoadFromCache(CurrentFeed);
            enclosures = CurrentRssFeed.GetDownloadableEnclosures();
            foreach (var enclosure in enclosures)
            {
              toDownload.Add(new KeyValuePair<Feed, RssEnclosure>(CurrentFeed, enclosure));
            }

            DownloadEnclosures(toDownload);
          }
          else
          {
            Helpers.Beep();
          }
        }
        else if(e.Url.ToString().EndsWith("BeyondPodShowAllPodcasts"))
        {
          CommandManager.CmdToggleFeedView(m_CurrentFeed, FeedViewType.Tracks);
        }
        else if (e.Url.ToString().EndsWith("BeyondPodShowNextFeed"))
        {
          CommandManager.CmdShowNextFeedContent(1, false);
        }
        else if (e.Url.ToString().EndsWith("BeyondPodShowPreviousFeed"))
        {
          CommandManager.CmdShowNextFeedContent(-1, false);
        }
        else if (e.Url.ToString().EndsWith("BeyondPodUpdateFeed"))
        {
          CommandManager.CmdUpdateFeed();
        }
        else if (e.Url.ToString().EndsWith("BeyondPodShowAllReadItems"))
        {
          CurrentFeed.HideReadItems = false;
          BrowserRefresh();
        }
        else if (e.Url.ToString().IndexOf("BeyondPodToggleReadStatusFor") != -1)
        {
          // The text after the toggle marker is parsed as the item id; a link ending in the marker
          // followed by 42 toggles item 42. A failed parse leaves 0, which is treated as no item.
          int id = 0;
          try
          {
            id = int.Parse(e.Url.ToString().Substring(
              e.Url.ToString().IndexOf("BeyondPodToggleReadStatusFor") + "BeyondPodToggleReadStatusFor".Length));
          }
          catch { }

          if (id != 0)
          {
            RssFeedItem item = CurrentRssFeed.GetItemById(id);
            if (item != null)
            {
              item.Read = !item.Read;
              ViewManager.RefreshTitle();
            }
          }
        }
        else if (e.Url.ToString().EndsWith("BeyondPodIgnore"))
        {
          e.Cancel = true;
        }
        else if (e.Url.ToString().EndsWith("BeyondPodPage"))
        {
          // The only local link under this branch that is let through to the browser.
          e.Cancel = false;
        }
        else if (e.Url.ToString().EndsWith("BeyondPodDeleteTrack"))
        {
          // The query marker is removed from the local path to get the track's file path.
          var track = FeedRepository.GetTrackByPath(e.Url.LocalPath.Replace("?BeyondPodDeleteTrack", string.Empty));
          if (track != null)
          {
            CommandManager.CmdDeleteTrack(track);
          }
          else
          {
            Helpers.Beep();
          }
        }
        else
        {
          // Any other local link is treated as a track file to play; an unknown path beeps.
          var track = FeedRepository.GetTrackByPath(e.Url.LocalPath);
          if (track != null)
          {
            CommandManager.PlayTrack(track);
          }
          else
          {
            Helpers.Beep();
          }
        }
      }
      else if (RssTemplatingEngine.IsDownloadEncodedEnclosureUrl(e.Url.OriginalString))
      {
        // The encoded link carries the enclosure's URL, which is looked up among the loaded items.
        e.Cancel = true;
        string url = RssTemplatingEngine.DecodeDownloadEnclosureUrl(e.Url.OriginalString);

        RssEnclosure enclosure = CurrentRssFeed.GetEnclosureByUrl(url);
        if (CurrentFeed != null && enclosure != null)
        {
          if (!FeedRepository.EnsureFeedHasDownloadPath(CurrentFeed))
            return;
          // Loaded again, so that the enclosure of a feed that gets its download folder only now knows where its file goes.
          CurrentRssFeed = RssFeedCache.LoadFromCache(CurrentFeed);
          enclosure = CurrentRssFeed.GetEnclosureByUrl(url);

          // An enclosure of unknown length is checked as 0 bytes.
          if (!FlashStorageLocation.CheckIfSpaceIsAvailable(Path.GetDirectoryName(CurrentFeed.FeedPath),
            enclosure.Length ?? 0L))
          {
            long? availableSpace = FlashStorageLocation.GetFreeSpaceAtFeedDownloadPath(CurrentFeed);
            // The message names the feed's own folder, or the global download folder when the feed
            // has none.
            MessageBoxEx.Show(string.Format(Resources.InsufficientSpaceToDownloadPodcastMsg,
                        CoreHelper.GetFileLengthAsString(enclosure.Length),
                        CoreHelper.GetFileLengthAsString(availableSpace),
                        string.IsNullOrEmpty(CurrentFeed.FeedPath)
                          ? Configuration.EnclosureDownloadPath
                          : CurrentFeed.FeedPath),
              Resources.InsufficientSpaceToDownloadPodcastTitle);
            return;
          }
          var toDownload = new List<KeyValuePair<Feed, RssEnclosure>>();
          toDownload.Add(new KeyValuePair<Feed, RssEnclosure>(CurrentFeed, enclosure));
          DownloadEnclosures(toDownload);
        }
      }
      else if (RssTemplatingEngine.IsStreamEncodedEnclosureUrl(e.Url.OriginalString))
      {
        // Streaming builds a Track with an empty path, named after the enclosure file and using
        // the URL's scheme as its protocol.
        e.Cancel = true;
        string url = RssTemplatingEngine.DecodeStreamEnclosureUrl(e.Url.OriginalString);

        RssEnclosure enclosure = CurrentRssFeed.GetEnclosureByUrl(url);
        if (enclosure == null)
        {
          Helpers.Beep();
          return;
        }

        Uri uri = CoreHelper.SafeCreateUri(enclosure.Url);
        // When no Uri results from the enclosure URL, it only beeps.
        if (uri != null)
        {
          CommandManager.CmdStreamTrack(new Track(string.Empty, m_CurrentFeed)
          {
            Name = enclosure.FileName,
            Url = enclosure.Url,
            Protocol = uri.Scheme
          });
        }
        else
        {
          Helpers.Beep();
        }
      }
      
      // Links still allowed update the menus. Web links are then cancelled here and opened through
      // the external navigation command, with the feed name as title.
      if (!e.Cancel)
      {
        CustomizeMenus();

        if (e.Url != null)
        {
        if (e.Url.Scheme == Uri.UriSchemeHttp ||
          e.Url.Scheme == Uri.UriSchemeHttps)
        {
          e.Cancel = true;
                    CommandManager.NavigateToPublicExternalUrl(e.Url, m_CurrentFeed == null ? "" : m_CurrentFeed.Name);
        }
      }
    }
    }
    #endregion

    #region Private Methods
    private void CustomizeMenus()
    {
      // Shared menu item label: Go Back on a web page, Feeds on local content.
      MenuManager.WellKnownMenus[MenuManager.WellKnownMenuItems.FeedContent_GoBack].Text =
        IsShowingWebPage ? "Go Back" : "Feeds";
    }
    private void DownloadEnclosures(List<KeyValuePair<Feed, RssEnclosure>> toDownload)
    {
      // A new batch resets the counters; during an active download they are added to. Example:
      // queuing 3 while 5 are pending gives 8 available.
      if (!EnclosureDownloadManager.IsDownloading)
      {
        CurrentFeed.NumDownloadedEnclosures = 0;
        CurrentFeed.NumEnclosuresAvailableForDownload = toDownload.Count;
      }
      else
      {
        CurrentFeed.NumEnclosuresAvailableForDownload += toDownload.Count;
      }

      EnclosureDownloadManager.DownloadEnclosures(toDownload);
    }
    private void SetDocumentText(string text)
    {
      BrowserCtrl.DocumentText = text;
    }
    // Returns whether view was constructed ot not!
    private bool ConstructDefaultDocument()
    {
      // Without content nothing is written, and callers then skip navigating or refreshing.
      if (CurrentRssFeed == null)
        return false;

      RssTemplatingEngine.BuildRssView(m_DefaultDocument.LocalPath,
        CurrentRssFeed,
        m_CurrentFeed,
        60, CurrentFeed.HideReadItems);

      return true;
    }
    public bool SpeakCurrentDocument()
    {
      // Returns false without content or without a configured speech handler; otherwise it returns
      // true after launching it.
      if (CurrentRssFeed == null || string.IsNullOrEmpty(Configuration.TTSHandler))
        return false;

      try
      {
        ViewManager.TrySetTitle("Generating...");
        Cursor.Current = Cursors.WaitCursor;

        System.Windows.Forms.Application.DoEvents();

        RssTemplatingEngine.BuildTTSView(m_DefaultTTSDocument.LocalPath,
          CurrentRssFeed,
          m_CurrentFeed,
          600, CurrentFeed.HideReadItems);

        // The %1 placeholder becomes the quoted path with a backslash prefix; for example, handler
        // `speak %1` with local path `p` runs `speak "\p"`.
        CommandManager.CmdExecuteCommandLine(Configuration.TTSHandler.Replace("%1",
          "\"" + "\\" + m_DefaultTTSDocument.LocalPath + "\""
          ));
      }
      finally
      {
        Cursor.Current = Cursors.Default;
        ViewManager.TrySetTitle(Title);
      }

      return true;
    }
    private static bool IsDNSUrl(Uri uri)
    {
      // Only http and https count; NavigateBack uses this together with IsShowingWebPage.
      return uri != null &&
        (uri.Scheme == Uri.UriSchemeHttp ||
         uri.Scheme == Uri.UriSchemeHttps);
    }
    private void SetURLInternal(Uri url)
    {
      // DoEvents lets the navigation proceed; a failure to set the URL is logged instead of
      // propagated.
      try
      {
        BrowserCtrl.Url = url;

        System.Windows.Forms.Application.DoEvents();
      }
      catch
      {
        CoreHelper.WriteLogEntry("Failed to set the URL to the Browser Control. Possible .htm extension handler in the registry is invalid!");
      }
      // A browser without a document engine (Mono) completes no navigation: complete the blank page as the engine would.
      if (BrowserCtrl.Url == null && url.Equals(m_BlankDocument))
        OnDocumentCompleted(this, new WebBrowserDocumentCompletedEventArgs(url));
    }
    #endregion
    #region IView Members
    /// <summary>
    /// Explicit IView members forward to the control's own Visible and Focus.
    /// </summary>
    bool IView.Visible
    {
      get { return Visible; }
      set
      {
        Visible = value;
      }
    }
    bool IView.Focus()
    {
      return Focus();
    }
    #endregion

    #region Private delegates
    /// <summary>
    /// Signatures used with Invoke to re-enter the matching methods on the UI thread.
    /// </summary>
    delegate void SetUrlDelegate(Uri i_uri, bool showInfoMsg);
    delegate void SetExternalUrlDelegate(Uri i_uri, string title);

    delegate void UpdateDelegate(Feed aFeed);
    delegate void UpdateErrorDelegate(Feed aFeed, Exception ex);
    #endregion
  }
}
