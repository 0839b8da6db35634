/*
 * The soft-key menus of the views: the left key does the view's main action, the right key opens
 * the view's menu. Each item runs a CommandManager command. WellKnownMenus holds the items whose
 * text or state the code changes as the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore;
using ViewNames = symenia.Mobile.EvviDor.Objects.Helpers.ViewNames;

namespace symenia.Mobile.EvviDor.Objects
{
    /// <summary>
    /// Every menu is built once, in the static constructor, and the same MainMenu object is handed
    /// out each time its view is shown. Nothing rebuilds a menu later, so any change made to one of
    /// its items stays for the rest of the run.
    /// </summary>
    internal static class MenuManager
    {
        /// <summary>
        /// Keys for the items other code must still reach after the menus are built. Each key needs
        /// an entry in WellKnownMenus before anyone reads it, or the dictionary lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public enum WellKnownMenuItems
        {
            Feed_Open,
            FeedContent_GoBack
        }

        /// <summary>
        /// The field is readonly but the dictionary is not. The values are the very MenuItem
        /// objects placed in the menus, so setting Text or Enabled on one of them changes the menu
        /// the user sees.
        /// </summary>
        public static readonly Dictionary<WellKnownMenuItems, MenuItem> WellKnownMenus = new Dictionary<WellKnownMenuItems, MenuItem>();
        /// <summary>
        /// Holds one menu per view. A view with no entry here has no menu, and GetMenu throws for
        /// it.
        /// </summary>
        private static readonly Dictionary<ViewNames, MainMenu> m_Menus = new Dictionary<ViewNames, MainMenu>();

        /// <summary>
        /// Each well-known item is stored in WellKnownMenus before it is passed to Menu. That way
        /// the dictionary and the menu share one object: Feed_Open is stored before the Feeds menu
        /// is built, and FeedContent_GoBack before the FeedContent menu.
        /// </summary>
        static MenuManager()
        {
            // The lambda bodies run when the item is clicked, not here. Values such as
            // ViewManager.Feeds.SelectedFeed or Configuration.ActiveFeedCategory are therefore
            // read at click time.
            WellKnownMenus[WellKnownMenuItems.Feed_Open] = Item("Open", delegate { CommandManager.CmdViewSelectedFeedPodcasts(); });
            // The first argument becomes the left soft key and the rest go under the right key's
            // "Menu". A nested Popup becomes a submenu inside that menu.
            m_Menus[ViewNames.Feeds] = Menu(WellKnownMenus[WellKnownMenuItems.Feed_Open],
                Popup("Update",
                      Item("Update Category", delegate { CommandManager.CmdStartBatchUpdate(Configuration.ActiveFeedCategory); }),
                      Item("Update Failed Feeds", delegate { CommandManager.CmdStartBatchUpdateForFailedFeeds(); }),
                      Item("Stop Update", delegate { CommandManager.CmdTerminateBatchUpdate(); }),
                      Item("Pause/Resume Download", delegate { CommandManager.CmdPauseResumeDownload(); }),
                      Item("Update Report", delegate { CommandManager.CmdShowUpdateReport(); })),
                Item("What is New", delegate { CommandManager.CmdShowWhatIsNewInCurrentCategory(); }),
                Item("Categories", delegate { CommandManager.CmdGoToView(ViewNames.Categories); }),
                Popup("Feed",
                      Item("Play", delegate { CommandManager.CmdPlaySelectedFeed(); }),
                      Item("Content", delegate { CommandManager.CmdOpenFeedUrl(); }),
                      Item("Add Feed...", delegate { CommandManager.CmdAddFeed(); }),
                      Item("Edit Feed...", delegate { CommandManager.CmdShowFeedPropertiesDialog(); }),
                      Item("Delete Feed", delegate { CommandManager.CmdDeleteFeed(); }),
                      Item("Mark All Downloaded", delegate { CommandManager.CmdMarkClearDownloaded(ViewManager.Feeds.SelectedFeed, CommandManager.DownloadHistoryOperation.MarkAllPodcastsAsDownloaded); }),
                      Item("Clear Download History", delegate { CommandManager.CmdMarkClearDownloaded(ViewManager.Feeds.SelectedFeed, CommandManager.DownloadHistoryOperation.MarkAllPodcastsAsNotDownloaded); })),
                Popup("Tools",
                      Item("Import Feeds...", delegate { CommandManager.CmdImportFeeds(ViewManager.Feeds.SelectedFeed); }),
                      Item("Export Feeds...", delegate { CommandManager.CmdExportFeeds(); }),
                      Item("Delete Played Podcasts", delegate { CommandManager.CmdDeleteAllPlayedTracks(); }),
                      Item("Delete Old Podcasts", delegate { CommandManager.CmdDeleteOldFeeds(); }),
                      Item("Clear Feed Cache", delegate { CommandManager.CmdClearFeedCache(); }),
                      Item("Settings...", delegate { CommandManager.CmdShowSettingsForm(); }),
                      Item("Shortcut Keys...", delegate { CommandManager.CmdShowShortcutEditorForm(); })),
                Popup("Help",
                      Item("Help", delegate { CommandManager.CmdShowHelp(); }),
                      Item("Check for Updates", delegate { CommandManager.CmdCheckForUpdates(); }),
                      Item("Donate", delegate { CommandManager.CmdOpenDonatePage(); }),
                      Item("Suggest a Feature", delegate { CommandManager.CmdOpenSuggestPage(); }),
                      Item("About", delegate { CommandManager.CmdShowAboutScreen(); })),
                Item("Exit", delegate { CommandManager.CmdExitApplication(); }));

            // The left key of the Tracks view runs CmdTogglePlaylist, the same command as the
            // Player view's "Playlist" item.
            m_Menus[ViewNames.Tracks] = Menu(Item("Player", delegate { CommandManager.CmdTogglePlaylist(); }),
                Item("Mark Played", delegate { CommandManager.CmdSetTrackPlayedStatus(); }),
                Item("Mark Unplayed", delegate { CommandManager.CmdResetTrackPlayedStatus(); }),
                Item("Toggle Played", delegate { CommandManager.CmdToggleTrackPlayedStatus(); }),
                Item("Download/Pause", delegate { CommandManager.CmdPauseResumeDownload(); }),
                Popup("Delete",
                      Item("Delete Podcast", delegate { CommandManager.DeleteSelectedTrack(); }),
                      Item("Delete Played in Feed", delegate { CommandManager.CmdDeletePlayedInFeed(); }),
                      Item("Delete All Played", delegate { CommandManager.CmdDeleteAllPlayedTracks(); }),
                      Item("Delete Old Podcasts", delegate { CommandManager.CmdDeleteOldFeeds(); })),
                Item("All Podcasts/This Feed", delegate { CommandManager.CmdToggleTrackViewAll(); }),
                Item("Group by Feed", delegate { CommandManager.CmdToggleGroupTracksByFeed(); }),
                Item("Feed Content", delegate { CommandManager.CmdOpenFeedUrl(); }),
                Item("Back", delegate { CommandManager.CmdGoBack(); }));

            // The left key here is Play/Pause. Skip, View and the rest stay one level down under
            // "Menu", with the skip commands and the two player sizes grouped in their own
            // submenus.
            m_Menus[ViewNames.Player] = Menu(Item("Play/Pause", delegate { CommandManager.CmdPlayPause(); }),
                Item("Stop", delegate { CommandManager.CmdStop(); }),
                Popup("Skip",
                      Item("Short Forward", delegate { CommandManager.CmdShortSkipForward(); }),
                      Item("Short Back", delegate { CommandManager.CmdShortSkipBack(); }),
                      Item("Long Forward", delegate { CommandManager.CmdLongSkipForward(); }),
                      Item("Long Back", delegate { CommandManager.CmdLongSkipBack(); }),
                      Item("Go to End", delegate { CommandManager.CmdGoToTheEndOfTrack(); })),
                Item("Next Podcast", delegate { CommandManager.CmdPlayNextTrack(); }),
                Item("Previous Podcast", delegate { CommandManager.CmdPlayPreviousTrack(); }),
                Item("Volume Up", delegate { CommandManager.CmdVolumeUp(); }),
                Item("Volume Down", delegate { CommandManager.CmdVolumeDown(); }),
                Item("Delete and Play Next", delegate { CommandManager.CmdDeleteCurrentAndPlayNext(); }),
                Popup("View",
                      Item("Small Player", delegate { CommandManager.CmdSwitchPlayerView(CoreHelper.PlayerView.Small); }),
                      Item("Large Player", delegate { CommandManager.CmdSwitchPlayerView(CoreHelper.PlayerView.Large); })),
                Item("Playlist", delegate { CommandManager.CmdTogglePlaylist(); }),
                Item("Back", delegate { CommandManager.CmdGoBack(); }));

            // Stored before use so the left key's text can be changed while the FeedContent view
            // is open.
            WellKnownMenus[WellKnownMenuItems.FeedContent_GoBack] = Item("Feeds", delegate { CommandManager.CmdGoBack(); });
            // The Go to items pass a step and a flag to CmdShowNextFeedContent. As the labels pair
            // them, (1, false) is "Next Feed", (1, true) "Next Unread Feed" and (-1, false)
            // "Previous Feed". Read Aloud beeps when SpeakCurrentDocument returns false.
            m_Menus[ViewNames.FeedContent] = Menu(WellKnownMenus[WellKnownMenuItems.FeedContent_GoBack],
                Item("Update", delegate { CommandManager.CmdUpdateFeed(); }),
                Item("Refresh", delegate { CommandManager.CmdRefreshFeedContent(); }),
                Item("Stop", delegate { CommandManager.CmdFeedContentBrowserStop(); }),
                Item("Back to Content", delegate { ViewManager.FeedContent.GoBackToContent(); }),
                Item("Mark All as Read", delegate { CommandManager.CmdMarkAllFeedItemsAsRead(ViewManager.FeedContent.CurrentRssFeed); }),
                Item("Read Aloud", delegate { if (!ViewManager.FeedContent.SpeakCurrentDocument()) Helpers.Beep(); }),
                Popup("Go to",
                      Item("Next Feed", delegate { CommandManager.CmdShowNextFeedContent(1, false); }),
                      Item("Next Unread Feed", delegate { CommandManager.CmdShowNextFeedContent(1, true); }),
                      Item("Previous Feed", delegate { CommandManager.CmdShowNextFeedContent(-1, false); }),
                      Item("Podcasts", delegate { CommandManager.CmdToggleFeedView(ViewManager.FeedContent.CurrentFeed, FeedViewType.Tracks); })));

            // The WebBrowser and Categories views get only a left key and a two-item menu.
            m_Menus[ViewNames.WebBrowser] = Menu(Item("Back", delegate { CommandManager.CmdGoBack(); }),
                Item("Stop", delegate { CommandManager.CmdWebBrowserStop(); }),
                Item("Feeds", delegate { CommandManager.CmdGoToView(ViewNames.Feeds); }));

            m_Menus[ViewNames.Categories] = Menu(Item("Feeds", delegate { CommandManager.CmdGoToView(ViewNames.Feeds); }),
                Item("Back", delegate { CommandManager.CmdGoBack(); }));
        }

        /// <summary>
        /// Returns the shared instance, not a copy. A view without an entry in m_Menus makes the
        /// Dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public static MainMenu GetMenu(ViewNames view)
        {
            return m_Menus[view];
        }

        /// <summary>
        /// A parameterless anonymous method converts to any delegate type, which is why the bare
        /// delegate blocks above can be passed as an EventHandler.
        /// </summary>
        private static MenuItem Item(string text, EventHandler click)
        {
            MenuItem item = new MenuItem();
            item.Text = text;
            item.Click += click;
            return item;
        }

        /// <summary>
        /// Children are added in argument order, and that is the order they appear in the submenu.
        /// With no items the result is a plain item with no children.
        /// </summary>
        private static MenuItem Popup(string text, params MenuItem[] items)
        {
            MenuItem popup = new MenuItem();
            popup.Text = text;
            foreach (MenuItem item in items)
                popup.MenuItems.Add(item);
            return popup;
        }

        /// <summary>
        /// A soft-key menu: the left key, and the right key's "Menu" with the items.
        /// </summary>
        private static MainMenu Menu(MenuItem leftKey, params MenuItem[] items)
        {
            // The order of the two adds matters. The first top-level item of a MainMenu takes the
            // left soft key and the second the right, so swapping them would swap the keys.
            MainMenu menu = new MainMenu();
            menu.MenuItems.Add(leftKey);
            menu.MenuItems.Add(Popup("Menu", items));
            return menu;
        }
    }
}
