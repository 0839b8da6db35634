/*
 * Shows the child feeds of one root feed as a kinetic list, filtered by the active category, with
 * an optional go-up placeholder row. SetRootFeed or Reload calls GenerateListItems to fill
 * m_Items, and SetRootFeedInternal then clamps the selection and hands the rows from
 * BuildNativeControlItems to the base list. Track add and delete events from FeedRepository
 * refresh only the row of the affected parent feed. On Return, KeyDown starts a 700 ms timer.
 * Releasing the key before the timer fires raises Select, and the timer firing raises
 * ReturnLongPress instead. m_IsLocalKeyUp makes sure only one of the two happens.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using static symenia.Mobile.EvviDor.Forms.Master;
using symenia.Mobile.EvviDor.Objects;
using static symenia.Mobile.EvviDor.Objects.Helpers;
using symenia.Mobile.EvviDor.Properties;
using symenia.Mobile.EvviDor.UiCore.KineticControls;

#endregion

namespace symenia.Mobile.EvviDor.Controls {
  internal class KineticFeedsView : KineticListView, IFeedsView, IView {
    #region Delegates
    private delegate void ReloadDelegate();
    private delegate void TrackCountChangedDelegate(Track i_track);
    #endregion

    #region Events
    public event EventHandler ReturnLongPress;
    public event FeedSelectedEvent Select;
    public event NavigationEvent Navigation;
    public event EventHandler SelectedIndexChanged;
    #endregion

    #region Declarations
    /// <summary>
    /// Timer for a long press of Return. It is enabled on Return KeyDown and disabled on KeyUp or
    /// when it fires. Its Tick handler and 700 ms interval are set only when the constructor gets
    /// supportCategories true.
    /// </summary>
    private readonly Timer m_EnterTimer = new Timer(); 

    /// <summary>
    /// The feeds shown in the view.
    /// </summary>
    private FeedList m_Items = new FeedList();
    /// <summary>
    /// Root feed whose children are listed. GenerateListItems sets it and Clear resets it to null,
    /// which makes Reload do nothing.
    /// </summary>
    protected Feed m_Feed;
    /// <summary>
    /// True only between a Return KeyDown seen by this control and the next KeyUp or long-press
    /// tick. OnKeyUp raises Select only while it is set, so a release whose press went elsewhere,
    /// or whose press already fired as a long press, is ignored.
    /// </summary>
    protected bool m_IsLocalKeyUp;
    /// <summary>
    /// One-shot flag: the next SetRootFeedInternal shows the header and then clears it.
    /// </summary>
    private bool m_AutoShowHeader;
    #endregion
    
    #region Ctor
    /// <summary>
    /// The repository events are static. Any track added or deleted refreshes its parent feed's row
    /// here through OnTrackCountChanged.
    /// </summary>
    public KineticFeedsView(bool supportCategories) {
      FeedRepository.TrackDeleted += OnTrackCountChanged;
      FeedRepository.TrackAdded += OnTrackCountChanged;

      if(supportCategories) {
        m_EnterTimer.Tick += OnLongPressReturn;
        m_EnterTimer.Interval = 700;
        FeedImageList.Initialize(Settings.PrimaryIconPixSize, Settings.ScreenDPI);
      }
    }
    #endregion

    #region Properties
    public bool AutoShowHeader {
      get { return m_AutoShowHeader; }
      set { m_AutoShowHeader = value; }
    }

    public FeedList Items { get { return m_Items; } }
 
    public Feed SelectedFeed {
      // Returns null for -1 or for an index left stale after Items shrank.
      get { return (SelectedIndex >= 0 && SelectedIndex < Items.Count) ? Items[SelectedIndex] : null; }
      set { SelectedIndex = GetItemIndex(value); }
    }

    private int GetItemIndex(Feed value) { 
      // Returns -1 for null, an empty list, or a feed not in Items.
      return (Items.Count > 0 && value != null) ? Items.IndexOf(value) : -1;
    }

    public Feed Feed { get { return m_Feed;} }

    protected override string IfEmptyText {
      get { return (Configuration.ActiveFeedCategory != CategoryManager.AllFeeds) ? Resources.FeedViewCategoryIsEmpty : Resources.FeedViewIsEmpty; }
    }

    public string Title {
      // With five feeds under the all-feeds category this gives "All Feeds (5)". With no items it
      // gives "Feeds " with a trailing space.
      get { return string.Format("{0} {1}", Configuration.ActiveFeedCategory == CategoryManager.AllFeeds ? "All Feeds" : "Feeds",
        m_Items == null || m_Items.Count == 0 ? string.Empty : "(" + m_Items.Count + ")");
      }
    }
    #endregion

    #region Events Methods
    private void OnNavigation(NavigationDirection i_direction) {
      if(Navigation != null) {
        Navigation(this, i_direction);
      }
    }

    /// <summary>
    /// The target index is not passed on; handlers read SelectedIndex or SelectedFeed themselves.
    /// </summary>
    protected override void OnSelectionChanged(int target) {
      if(SelectedIndexChanged != null) {
        SelectedIndexChanged(this, EventArgs.Empty);
      }
    }
    #endregion

    #region IFeedsView Impl.
    event System.EventHandler IFeedsView.BackClick
    {
      add { base.BackClick += value; }
      remove { base.BackClick -= value; }
    }
    #endregion
    #region IView Impl.
    /// <summary>
    /// Returns the menu used for the feeds view.
    /// </summary>
    public MainMenu ViewMenu { get { return MenuManager.GetMenu(ViewNames.Feeds); } }
    public void OnAfterDeactivate() { }
    public void OnAfterActivate() { }
    public void OnBeforeActivate() {
      Focus();
    }
    bool IView.Visible {
      get { return base.Visible; }
      set { base.Visible = value; }
    }

    bool IView.Focus() {
      return Focus();
    }

    Bitmap IView.CreateScreenShot() {
      return base.CreateScreenShot();
    }
    #endregion

    public void Clear() {
      m_Feed = null;

      Items.Clear();
      ClearItems();
    }

    /// <summary>
    /// Marshals onto MasterForm's thread, rebuilds from the current root and keeps the current
    /// index and scroll position. An index past the new end is clamped by SetRootFeedInternal.
    /// </summary>
    public void Reload() {
      if(MasterForm.InvokeRequired) {
        MasterForm.Invoke(new ReloadDelegate(Reload));
      }
      else {
        if(Feed == null) {
          return;
        }
        GenerateListItems(Feed);
        SetRootFeedInternal(SelectedIndex, true);
      }
    }

    public void SetRootFeed(Feed root, Feed selected) {
      GenerateListItems(root);
      // A null selected feed selects row 0. A feed not in Items gives IndexOf -1, so nothing is
      // selected. Scroll position is not kept.
      SetRootFeedInternal(selected == null ? 0 : Items.IndexOf(selected), false);
    }

    private void SetRootFeedInternal(int selectedIndex, bool preserveScroll) {
      int index = -1;
      if(Items.Count > 0) {
        // -1 and in-range indexes pass through unchanged. An index past the end moves to the last
        // row, for example 7 with 5 items becomes 4. Indexes below -1, or any index on an empty
        // list, leave index at -1.
        if(selectedIndex == -1 || (selectedIndex >= 0 && selectedIndex < Items.Count)) {
          index = selectedIndex;
        }
        else if(selectedIndex >= Items.Count) {
          index = Items.Count - 1;
        }
      }

      if(AutoShowHeader) {
        // Rows and selection are set in two steps on this path. The flag is then cleared so only
        // one load shows the header.
        SetItemsAndShowHeader(BuildNativeControlItems());
        SelectedIndex = index;
        AutoShowHeader = false;
      }
      else {
        SetItems(BuildNativeControlItems(), index, preserveScroll);
      }
    }

    private void GenerateListItems(Feed root) {
      m_Feed = root;
      Items.Clear();

      // With a null root the list stays empty and m_Feed becomes null.
      if(root == null) {
        return;
      }

      FilterByCategory();

      // Inserted after filtering and grouping so the placeholder always stays at row 0.
      if(Feed.CanNavigateUp) {
        Items.Insert(0, FeedRepository.GoUpPlaceholder);
      }
    }

    public Feed GetNextUnreadFeed() {
      // Circular search that starts after the selection, wraps around and never returns the
      // selected row itself. With 4 items and row 2 selected, it checks rows 3, 0 and 1. It
      // returns null when nothing is selected or when only one item exists.
      if(SelectedIndex >= 0 && Items.Count > 0) {
        var i = (SelectedIndex == Items.Count - 1 ? 0 : SelectedIndex + 1);
        while(i != SelectedIndex) {
          if(Items[i].HasUnreadItems) {
            return Items[i];
          }
          if(++i == Items.Count) {
            i = 0;
          }
        }
      }
      return null;
    }

    public Feed GetNextFeed() {
      // With SelectedIndex -1 and a non-empty list this returns Items[0]. With an empty list it
      // returns null.
      return (SelectedIndex < Items.Count - 1 ? Items[SelectedIndex + 1] : null);
    }

    public Feed GetPreviousFeed() {
      return (SelectedIndex > 0 ? Items[SelectedIndex - 1] : null);
    }

    public void NotifyFeedStatusChanged(Feed feed) {
      // Rebuilds only this feed's row. It also raises SelectedIndexChanged even when the feed is
      // not the selected one, so listeners refresh whatever depends on the selection.
      int index = GetItemIndex(feed);
      if(index != -1) {
        OnSelectionChanged(index);
        UpdateItem(BuiltNativeControlItem(feed), index);
      }
    }

    protected override void OnCustomizeControlSettings(ListViewSettings settings) {
      settings.ListNoteTextColor = Color.Green;
      settings.ListNoteSelectedTextColor = Color.Green;
    }

    /// <summary>
    /// Appends the children of Feed that pass the active-category check. Only the all-feeds
    /// category is regrouped; any other category keeps the order of Feed.Feeds.
    /// </summary>
    protected virtual void FilterByCategory() {
      Items.AddRange(
        Feed.Feeds.FindAll(CategoryManager.IsInActiveCategory)
        );

      if(Configuration.ActiveFeedCategory == CategoryManager.AllFeeds) {
        GroupByFirstCategory(Items);
      }
    }

    /// <summary>
    /// Buckets feeds by primary category, sorts the category keys by their own ordering and sorts
    /// each bucket by the configured feed order. It then refills the same list in place, so the
    /// Items reference is unchanged.
    /// </summary>
    private static void GroupByFirstCategory(FeedList items) {
      var groups = new Dictionary<FeedCategory, FeedList>();
      items.ForEach(f => {
                      if(!groups.ContainsKey(f.Categories.Primary)) {
                        groups[f.Categories.Primary] = new FeedList();
                      }
                      groups[f.Categories.Primary].Add(f);
                    });
      items.Clear();
      var keys = new List<FeedCategory>(groups.Keys);
      keys.Sort();
      keys.ForEach(c => {
                     groups[c].Sort(new FeedComparer<Feed>(Configuration.FeedsSortOrder));
                     items.AddRange(groups[c]);
                   }
        );
    }

    #region Key actions
    protected void OnLongPressReturn(object sender, EventArgs e) {
      // Disabling the timer makes it fire once. Clearing m_IsLocalKeyUp stops the following KeyUp
      // from also raising Select.
      m_EnterTimer.Enabled = false;
      m_IsLocalKeyUp = false;
      if (ReturnLongPress != null) {
        ReturnLongPress(this, null);
      }
    }

    protected override void OnKeyUp(KeyEventArgs e) {
      // Stopping the timer first cancels a pending long press when the key is released before 700
      // ms.
      m_EnterTimer.Enabled = false;
      try {
        Keys key = e.KeyCode;
        switch(key) {
          case Keys.Return:
            if(Select != null && SelectedIndex != -1 && m_IsLocalKeyUp) {
              Select(SelectedFeed, FeedViewType.Auto);
            }
            e.Handled = true;
            break;
        }

        if(!e.Handled) {
          base.OnKeyUp(e);
        }
      } finally {
        // Reset in finally so the flag cannot stay set if a Select handler throws.
        m_IsLocalKeyUp = false;
      }
    }

    protected override void OnKeyDown(KeyEventArgs e) {
      switch(e.KeyCode) {
        case Keys.Return:
          m_IsLocalKeyUp = true;
          m_EnterTimer.Enabled = true;
          e.Handled = true;
          break;

        case Keys.Left:
          OnNavigation(NavigationDirection.Back);
          e.Handled = true;
          break;
        
        case Keys.Right:
           // Right plays the selected feed when it has tracks, and otherwise navigates forward.
           if(SelectedFeed != null && SelectedFeed.Tracks.Count > 0) {
             CommandManager.CmdPlaySelectedFeed();
           }
           else {
             OnNavigation(NavigationDirection.Forward);
           }
           e.Handled = true;
          break;
      }
      // Keys not handled here go to the base list first and then to the global shortcut handler.
      if(!e.Handled) {
        base.OnKeyDown(e);
        if(!e.Handled) {
          e.Handled = ShortcutKeyManager.HandleKey(e.KeyCode);
        }
      }
    }
    #endregion

    #region Click Actions
    protected override void OnSecondaryIconClicked(int index) {
      // Uses the same condition that gives the row its podcast icon in BuiltNativeControlItem.
      // Otherwise it acts like a click on the row body.
      if(Items[index].AllowEnclosures && Items[index].Tracks.Count > 0) {
        CommandManager.CmdPlaySelectedFeed();
      }
      else {
        OnItemBodyClicked(index);
      }
    }

    protected override void OnItemBodyClicked(int index) {
      if(Select != null) {
        // Pending window messages are processed before Select is raised. The clicked index is
        // ignored and SelectedFeed is used instead.
        Application.DoEvents();
        Select(SelectedFeed, FeedViewType.Auto);
      }
    }
    #endregion

    #region Helper Methods
    protected override List<ListViewItemData> BuildNativeControlItems() {
      var items = new List<ListViewItemData>(m_Items.Count);
      foreach (Feed feed in m_Items) {
        items.Add(BuiltNativeControlItem(feed));
      }
      return items;
    }

    protected virtual ListViewItemData BuiltNativeControlItem(Feed feed) {
      // Sub-feeds are grouped under the root's name. Other feeds go under their primary category
      // in the all-feeds view, or under the active category otherwise.
      string group = feed.IsSubFeed ? Feed.Name : (Configuration.ActiveFeedCategory == CategoryManager.AllFeeds ? feed.Categories.Primary.Name : Configuration.ActiveFeedCategory.Name);
      ListViewItemData result = new ListViewItemData { Group = group, PrimaryText = feed.Name, SecondaryText = GetInfoTextForFeed(feed), PrimaryImage = null, OverlayImage = null, SecondaryImage = null };

      if (feed.Equals(FeedRepository.GoUpPlaceholder)) {
        result.PrimaryImage = FeedImageList.GoUpImage;
        // Names the root's parent when the parent is a sub-feed, and otherwise the active
        // category.
        result.PrimaryText = string.Format("Back to {0}", Feed.ParentFeed.IsSubFeed ? Feed.ParentFeed.Name : Configuration.ActiveFeedCategory.Name);
      }
      else if (feed.Type == FeedType.LocalFolder) {
        result.PrimaryImage = feed.IsSubFeed ? FeedImageList.DefaultSubAudioFolderImage : FeedImageList.DefaultAudioFolderImage;
      }
      else if (feed.Type == FeedType.OPMLFeed) {
        result.PrimaryImage = FeedImageList.DefaultOpmlImage;
      }
      else if (feed.Type == FeedType.RSSFeed || feed.Type == FeedType.RSSFeedWithPodcasts) {
        result.PrimaryImage = FeedImageList.GetFeedImageFor(feed);
      }
      if (!feed.CanDeleteTracks) {
        result.OverlayImage = FeedImageList.LockedOverlay;
      }

      // Assigned after the locked overlay, so the warning wins when both apply.
      if (feed.UpdateFailed || feed.DownloadFailed) {
        result.OverlayImage = FeedImageList.WarnOverlay;
      }
      // A track count note and podcast icon take precedence over the more-arrow shown for feeds
      // with children.
      if (feed.AllowEnclosures && feed.Tracks.Count > 0) {
        result.SecondaryImage = FeedImageList.FeedHasPodcastImage;
        result.Note = feed.Tracks.Count.ToString(CultureInfo.InvariantCulture);
      }
      else if (feed.Feeds.Count > 0) {
        result.SecondaryImage = FeedImageList.MoreArrowImage;
      }

      if (feed.HasUnreadItems) {
        result.BoldPrimary = true;
      }

      return result;
    }

    private static string GetInfoTextForFeed(Feed feed) {
      // Priority order: the feed being updated, the feed being downloaded, feeds waiting while
      // another feed downloads, then a date summary.
      string line2 = null;
      if (RssFeedUpdateManager.IsUpdating && RssFeedUpdateManager.CurrentFeed == feed) {
        if (feed.UpdateSize <= 0) {
          line2 = string.Format("Updating {0}...", feed.UpdatedPortion > 0 ? CoreHelper.GetFileLengthAsString(feed.UpdatedPortion) : string.Empty);
        }
        else {
          line2 = string.Format("Updating {0}% of {1}...", feed.UpdatePercent, CoreHelper.GetFileLengthAsString(feed.UpdateSize));
        }
      }
      else if (EnclosureDownloadManager.IsDownloading && EnclosureDownloadManager.CurrentFeed == feed) {
        line2 = string.Format("Downloading {0} of {1}...", feed.NumDownloadedEnclosures + 1, feed.NumEnclosuresAvailableForDownload);
      }
      else if (EnclosureDownloadManager.IsDownloading && !feed.DownloadFailed && (feed.NumEnclosuresAvailableForDownload > 0)
               && (feed.NumDownloadedEnclosures == 0)) {
        line2 = string.Format("{0} Pending...", feed.NumEnclosuresAvailableForDownload);
      }
      else {
        if (feed.DownloadPathExists && feed.Feeds.Count == 0) {
          string podcastInfo = string.Empty;
          if (feed.NumEnclosuresAvailableForDownload > 0) {
            if (feed.DownloadFailed) {
              if (feed.NumDownloadedEnclosures == 0) {
                // Here NumDownloadedEnclosures is 0, so with 3 available this gives "3 Failed!
                // ".
                podcastInfo = (feed.NumEnclosuresAvailableForDownload - feed.NumDownloadedEnclosures) + " Failed!   ";
              }
              else if (feed.Tracks.Count > 0) {
                podcastInfo = string.Format("{0} of {1} New   ", feed.NumDownloadedEnclosures, feed.NumEnclosuresAvailableForDownload);
              }
            }
            else if (feed.NumDownloadedEnclosures > 0 && feed.Tracks.Count > 0) {
              podcastInfo = string.Format("{0} New   ", feed.NumDownloadedEnclosures);
            }
          }
          // With podcast info the result reads date, comma, info. The trailing spaces in the info
          // are usually cut by the 29-character limit below.
          line2 = string.Format("{0}{1}", CoreHelper.FormatDate(feed.LastModifiedDate), podcastInfo.Length > 0 ? ", " + podcastInfo : string.Empty);
        }
        else if (feed.DownloadPathExists) {
          string date = CoreHelper.FormatDate(feed.LastModifiedDate);
          line2 = string.Format("{0}{1}{2} Feeds", date, string.IsNullOrEmpty(date) ? string.Empty : ",  ", feed.Feeds.Count);
        }
        else {
          line2 = CoreHelper.FormatDate(feed.LastModifiedDate);
        }
      }
      // Rows show at most 29 characters. For example, "Updating 45% of 12.3 MB..." fits, while a
      // longer date summary is cut mid-word.
      return line2.Length > 29 ? line2.Substring(0, 29) : line2;
    }

    private void OnTrackCountChanged(Track i_track) {
      // The repository may raise this off the UI thread. Invoke runs it synchronously on the
      // control's thread before the parent's row is rebuilt.
      if(InvokeRequired) {
        TrackCountChangedDelegate del = OnTrackCountChanged;
        Invoke(del, new object[] { i_track });
      }
      else {
        NotifyFeedStatusChanged(i_track.ParentFeed);
      }
    }
    #endregion
  }
}
