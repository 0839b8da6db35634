/*
 * Routes user commands and control events to feed, track, player and browser actions, using static
 * members of the view manager, the feed repository and the configuration.
 * SubscribeForControlEvents attaches the handlers, so it has to run after the controls exist for
 * selection, navigation, long-press and repository-loaded events to reach this code. Most commands
 * read the current view name and the selected feed or track. They then switch views, call the
 * media player or repository, or beep when there is nothing to act on. Launching other programs
 * goes through StartExternalPlayerFor or CmdExecuteCommandLine, which catch launch errors and show
 * a message box. OnBeforeApplicationExit stops batch work and then saves settings, repository and
 * histories.
 */
using System;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.Controls;
using static symenia.Mobile.EvviDor.Forms.Master;
using symenia.Mobile.EvviDor.UiCore;

namespace symenia.Mobile.EvviDor.Objects
{
    /// <summary>
    /// A static command hub whose only state of its own is the delayed deleter field. Every other
    /// piece of state it reads or changes lives in ViewManager, FeedRepository and Configuration.
    /// </summary>
    class CommandManager
    {
        /// <summary>
        /// Delegate subscription with += does not check for duplicates, so a second call would
        /// attach every handler again and each event would then run its handler twice. Four
        /// controls share OnNavigation, which decides what to do from the current view name, not
        /// from the sender.
        /// </summary>
        public static void SubscribeForControlEvents()
        {
            ViewManager.Feeds.Select += OnFeedSelected;
            ViewManager.Feeds.SelectedIndexChanged += OnSelectedFeedChanged;
            ViewManager.Feeds.ReturnLongPress += OnFeedsReturnLongPress;
            ViewManager.Tracks.Select += OnTrackSelected;
            ViewManager.MediaPlayer.Navigation += OnNavigation;
            ViewManager.Tracks.Navigation += OnNavigation;
            ViewManager.Feeds.Navigation += OnNavigation;
            ViewManager.FeedContent.Navigation += OnNavigation;
            FeedRepository.RepositoryLoaded += OnRepositoryLoaded;
            ViewManager.Categories.Select += OnCategorySelected;
            
        }

        static void OnCategorySelected(FeedCategory category)
        {
            // A null category, or the one already active, leaves the feed tree as it is. A new
            // category resets the feed list to the repository root with nothing passed as the
            // second argument.
            if(category!=null && category != Configuration.ActiveFeedCategory)
            {
                Configuration.ActiveFeedCategory = category;
                ViewManager.Feeds.SetRootFeed(FeedRepository.RootFeed, null);
            }
            // Runs in every case, so picking the current category again just returns to the Feeds
            // view.
            CmdGoToView(Helpers.ViewNames.Feeds);

        }

        static void OnFeedsReturnLongPress(object sender, EventArgs e)
        {
            // A long press of return in the feed list opens the category picker.
            CmdGoToView(Helpers.ViewNames.Categories);            
        }

        public static void CmdShowWhatIsNewInCurrentCategory()
        {
            // Builds a throwaway feed with a fresh ID and no parent that is never added to the
            // repository. Its URL is the aggregate URL of the active category, so
            // ActiveFeedCategory must not be null.
            Feed f = new Feed(Guid.NewGuid(), null);
            FeedCore.RSS.Aggregators.CategoryAggregate ca = new symenia.Mobile.EvviDor.FeedCore.RSS.Aggregators.CategoryAggregate(FeedCore.Configuration.ActiveFeedCategory);
            f.FeedUrl = ca.ToUrl().ToString();
            f.Name = "What is New in " + Configuration.ActiveFeedCategory.Name;
            // Clears any cache entry for this feed before it is opened in the feed content view.
            FeedCore.RSS.RssFeedCache.DeleteFeedCacheFor(f);
            CmdOpenFeedBrowser(f);
            
        }

        static void OnSelectedFeedChanged(object sender, EventArgs e)
        {
            // Relabels and enables the Feed_Open menu item to match the selection. A selected feed
            // with tracks gives "Podcasts" and one without tracks gives "Content". With no
            // selection the item reads "Player" and is enabled only when the player holds a
            // playlist.
            if (ViewManager.Feeds.SelectedFeed != null)
            {
                MenuManager.WellKnownMenus[MenuManager.WellKnownMenuItems.Feed_Open].Enabled = true;
                if (ViewManager.Feeds.SelectedFeed.Tracks.Count > 0)
                {
                    MenuManager.WellKnownMenus[MenuManager.WellKnownMenuItems.Feed_Open].Text = "Podcasts";
                }
                else
                {
                    MenuManager.WellKnownMenus[MenuManager.WellKnownMenuItems.Feed_Open].Text = "Content";
                }
            }
            else
            {
                MenuManager.WellKnownMenus[MenuManager.WellKnownMenuItems.Feed_Open].Text = "Player";
                MenuManager.WellKnownMenus[MenuManager.WellKnownMenuItems.Feed_Open].Enabled = ViewManager.MediaPlayer.HasPlaylist;
            }
        }

        static void OnRepositoryLoaded()
        {
            // A reload replaces the repository contents, so the track list and the playlist are
            // cleared before the feed list is rebuilt from the new root.
            ViewManager.Tracks.Clear();
            ViewManager.MediaPlayer.ClearPlaylist();
            InitializeFeeds();

        }

        /// <summary>
        /// Used only by CmdDeleteCurrentAndPlayNext when the finished track has no next track. When
        /// a next track exists, that method calls FeedRepository.DeleteTrack directly instead.
        /// </summary>
        private static readonly DelayedDeleter m_DelayedDeleter = new DelayedDeleter();

        public static void OnTrackSelected(Track aTrack)
        {
            // aTrack and its ParentFeed must be non-null. The new-content flag is cleared before
            // the dispatch on the feed's player setting, so it is cleared even if the launch later
            // fails.
            aTrack.ParentFeed.HasNewContent = false;
            if (aTrack.ParentFeed.CurrentFeedPlayer == PlayerIntegration.UseInternalPlayer)
            {
                // only handle supported track types here
                // if we have unsupported types, then play in ext.player
                if (aTrack.SupportedFileType)
                {
                    // Plays the whole current track list starting at the chosen track, rather than
                    // that track alone. The view then switches to the player and the title is
                    // refreshed.
                    ViewManager.MediaPlayer.PlayTracks(ViewManager.Tracks.CurrentPlaylist, aTrack);
                    CmdGoToView(Helpers.ViewNames.Player);
                    ViewManager.RefreshTitle();
                }
                else
                {
                    // Even with the internal player chosen, an unsupported file type is handed to
                    // the shell. The track is marked played, and the selection moves on, only when
                    // StartExternalPlayerFor reports that the launch succeeded.
                    if (StartExternalPlayerFor(aTrack.TrackPath))
                    {
                        aTrack.MarkPlayed();//setting the track as played
                        ViewManager.Tracks.SelectNextTrack(); // there could be more tracks that are supported
                    }
                }
            }
            else if (aTrack.ParentFeed.CurrentFeedPlayer == PlayerIntegration.UseExternalPlayerTrack)
            {
                if (StartExternalPlayerFor(aTrack.TrackPath))
                {
                    aTrack.MarkPlayed();//setting the track as played
                    ViewManager.Tracks.SelectNextTrack(); // there could be more tracks that are supported
                }
            }
            else
            {
                // Any other player setting is treated as a playlist format. The repository writes
                // a playlist of the current track list starting at aTrack, and the playlist path,
                // not the track file, goes to the shell. In this branch the track is not marked
                // played.
                try
                {
                    string playlistPath = FeedRepository.GeneratePlaylistFor(
                        ViewManager.Tracks.CurrentPlaylist, aTrack, aTrack.ParentFeed.CurrentFeedPlayer);
                    StartExternalPlayerFor(playlistPath);

                }
                catch (Exception ex)
                {
                    // Reached when playlist generation throws. StartExternalPlayerFor handles its
                    // own launch errors and returns false rather than throwing.
                    MessageBoxEx.Show(string.Format(Properties.Resources.PlaylistGenerationFailedMsg, ex.Message),
                     Properties.Resources.PlaylistGenerationFailedTitle, System.Windows.Forms.MessageBoxButtons.OK,
                     System.Windows.Forms.MessageBoxIcon.Hand,
                     System.Windows.Forms.MessageBoxDefaultButton.Button1);

                }

            }
        }

        public static void OnFeedSelected(Feed aFeed, FeedViewType view)
        {
            if (aFeed != null)
            {
                // ViewManager.Feeds.Feed is dereferenced before the placeholder test, so the feed
                // list must have a root. Selecting the go-up placeholder re-roots the list on the
                // parent, passing the current feed as the second argument as CmdGoBack does.
                if (ViewManager.Feeds.Feed.CanNavigateUp && aFeed.Equals(FeedRepository.GoUpPlaceholder))
                {
                    Feed fd = ViewManager.Feeds.Feed;
                    ViewManager.Feeds.SetRootFeed(fd.ParentFeed, fd);
                    return;
                }
                // The requested view type is stored on the feed itself, and OpenDefaultFeedView
                // reads it back to pick the tracks or content view. A null feed is ignored
                // silently here, whereas OpenDefaultFeedView would beep.
                aFeed.ViewType = view;
                OpenDefaultFeedView(aFeed);
            }
        }

        public static void OnNavigation(object sender, Helpers.NavigationDirection i_direction)
        {
            // In the Player view, Back goes to Feeds and any other direction goes to the feed
            // content view.
            if (ViewManager.CurrentViewName == Helpers.ViewNames.Player)
                if (i_direction == Helpers.NavigationDirection.Back)
                {
                    CmdGoToView(Helpers.ViewNames.Feeds);
                }
                else
                    NavigateToFeedContentView();
            else
            {
                // In the Tracks and Feeds views, Forward opens feed content. Back opens the player
                // if it has a playlist and beeps otherwise. In every other view this handler does
                // nothing.
                if ((ViewManager.CurrentViewName == Helpers.ViewNames.Tracks)
                    || (ViewManager.CurrentViewName == Helpers.ViewNames.Feeds))
                {
                    if (i_direction == Helpers.NavigationDirection.Forward)
                    {
                        NavigateToFeedContentView();
                    }
                    else
                    {
                        if (!ViewManager.MediaPlayer.HasPlaylist)
                            Helpers.Beep();
                        else
                            CmdGoToView(Helpers.ViewNames.Player);
                    }
                }
            }
        }
        internal static void OnBeforeApplicationExit()
        {
            try
            {
                // Batch updates are stopped first. The view, feed and player state is then copied
                // into Configuration, and all of that has to happen before SaveSettings writes it
                // out. An exception at any step skips every later save and is only logged.
                CmdTerminateBatchUpdate();

                Configuration.LastActiveScreen = (int)ViewManager.CurrentViewName;
                CategoryManager.Save();

                if (ViewManager.Feeds.SelectedFeed != null)
                    Configuration.LastSelectedFeed = ViewManager.Feeds.SelectedFeed.ID;
                                
                if (ViewManager.MediaPlayer.IsPlayerLoaded)
                {
                    // The track path is kept only while playing; a paused or stopped player stores
                    // an empty path. The volume is stored whenever the player is loaded. OnClosing
                    // runs after all the reads from the player.
                    if (ViewManager.MediaPlayer.IsPlaying)
                    {
                        Configuration.LastPlayedTrackPath = ViewManager.MediaPlayer.CurrentTrack.TrackPath;
                    }
                    else
                    {
                        Configuration.LastPlayedTrackPath = "";
                    }
                    //also remember last used volume
                    Configuration.VolumeLevel = ViewManager.MediaPlayer.VolumeLevel;
                    ViewManager.MediaPlayer.OnClosing();
                }

                CoreHelper.SaveTraceBuffer();
                ShortcutKeyManager.SaveMappings();
                Configuration.SaveSettings();
                FeedRepository.SaveRepository();
                FeedCore.RSS.EnclosureDownloadHistory.SaveHistory();
                FeedCore.RSS.ItemReadHistory.SaveHistory();

            }
            catch (Exception ex)
            {

                CoreHelper.WriteLogEntry("Exception was thrown during application exit! Reason:" + ex.ToString());
            }

        }
        
        static bool ExportLocationValidator(string input)
        {
            // Validator for the export input box. It rejects null or empty input and requires the
            // parent folder of the entered path to exist; the file itself need not exist. For
            // example, "\My Documents\feeds.opml" passes when "\My Documents" exists. A bare root
            // path has no directory name, and Directory.Exists(null) returns false.
            return !string.IsNullOrEmpty(input) &&System.IO.Directory.Exists( System.IO.Path.GetDirectoryName(input) );
        }

        static bool StartExternalPlayerFor(string path)
        {
            // Opens a file through the shell and returns true once the launch is accepted. Only
            // Win32Exception is caught, so other exceptions reach the caller. Disposing the
            // Process object in finally releases the handle and does not end the program that was
            // started.
            System.Diagnostics.Process p = new System.Diagnostics.Process();            
            try
            {
                p.StartInfo.FileName = path;
                p.StartInfo.Verb = "Open";
                p.StartInfo.UseShellExecute = true;
                // Mono on Unix runs a shell-execute target as a program and never reaches the
                // desktop's opener (it finds xdg-open, then gives up): hand the file to the opener.
                bool viaOpener = Environment.OSVersion.Platform == PlatformID.Unix;
                if (viaOpener)
                {
                    // Quotes the path and turns backslashes into slashes for the opener. For
                    // example, \Podcasts\a.mp3 becomes "/Podcasts/a.mp3" with the quotes included.
                    p.StartInfo.Arguments = "\"" + path.Replace('\\', '/') + "\"";
                    p.StartInfo.FileName = "xdg-open";
                }
                p.Start();
                // Waits up to 10 seconds. A nonzero exit code is raised as a Win32Exception so it
                // reaches the same message box. An opener still running after the wait counts as
                // success, and ExitCode is then never read because the && short-circuits.
                if (viaOpener && p.WaitForExit(10000) && p.ExitCode != 0)
                    throw new System.ComponentModel.Win32Exception(p.ExitCode);
                return true;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // The message names only the file extension of the original path, for example
                // ".ogg".
                MessageBoxEx.Show(string.Format(Properties.Resources.UnsupportedFileTypeMessage, System.IO.Path.GetExtension(path)), Properties.Resources.UnsupportedFileTypeTitle,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            finally
            {
                p.Dispose();
            }
            return false;
        }

        public static void CmdStreamTrack(Track aTrack)
        {
            try
            {
                // Streams one track by wrapping it in a single-item track list and generating an
                // ASX playlist for it. With the player set to that playlist type, the playlist
                // path goes to StartExternalPlayerFor.
                PlayerIntegration player = PlayerIntegration.UseExternalPlayerPlaylistASX;
                FeedCore.Helpers.TrackList tl = new EvviDor.FeedCore.Helpers.TrackList();
                tl.Add(aTrack);
                string playlistPath = FeedRepository.GeneratePlaylistFor(tl, aTrack, player);
                // Overwrites the track's own TrackPath, so any later read of aTrack.TrackPath sees
                // the playlist path instead of the original location.
                aTrack.TrackPath = playlistPath;


                if (player == PlayerIntegration.UseInternalPlayer)
                {

                    ViewManager.MediaPlayer.PlayTracks(tl, aTrack);
                    CmdGoToView(Helpers.ViewNames.Player);
                    ViewManager.RefreshTitle();

                }
                else
                {
                    StartExternalPlayerFor(aTrack.TrackPath);
                }
                // Runs after the launch attempt even when StartExternalPlayerFor returned false,
                // because that method reports failure without throwing.
                aTrack.ParentFeed.HasNewContent = false;
                
            }

            catch (Exception ex)
            {
                MessageBoxEx.Show(string.Format(Properties.Resources.PlaylistGenerationFailedMsg, ex.Message),
                    Properties.Resources.PlaylistGenerationFailedTitle, System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }

        }

        public static void CmdToggleTrackViewAll()
        {
            // Switches between showing one feed's tracks and showing all tracks in the category,
            // and stores the choice in ShowAllPodcastsInCategory, which CmdOpenTracksView reads.
            // With no filter set and no feed selected, nothing changes.
            if (!ViewManager.Tracks.HasFeedFilter())
            {
                if (ViewManager.Feeds.SelectedFeed != null)
                {
                    ViewManager.Tracks.SetFeedFilter(ViewManager.Feeds.SelectedFeed);
                    Configuration.ShowAllPodcastsInCategory = false;
               }
            }
            else
            {
                ViewManager.Tracks.ClearFeedFilter();
                Configuration.ShowAllPodcastsInCategory = true;
            }
        }

        public static void CmdShowUpdateReport()
        {
            // Opens the update log inside the feed content view. The Uri constructor throws
            // UriFormatException if the configured log path is not absolute.
            NavigateToPrivateExternalUrl(new Uri(Configuration.FeedUpdateLogFilePath), "Update Log");
        }

        public static void CmdShowHelp()
        {
            NavigateToPrivateExternalUrl(Configuration.HelpFilePath, "BeyondPod Help");
        }

        public static void CmdCheckForUpdates()
        {
            // The beta page is chosen only when a new development build exists and no new public
            // release does. If both exist, the regular update page wins.
            if (VersionCheckManager.VersionInfo.IsNewDevVersionAvailable && !VersionCheckManager.VersionInfo.IsNewPublicVersionAvailable)
            {
                NavigateToPrivateExternalUrl(Configuration.VersionCheckBetaURL, "BeyondPod BETA");
            }
            else
            {
                NavigateToPrivateExternalUrl(Configuration.VersionCheckURL, "BeyondPod Updates");
            }

        }
        
        public static void CmdOpenDonatePage()
        {
            NavigateToPrivateExternalUrl(Configuration.DonateURL, "Support Beyondpod");
        }

        public static void CmdOpenSuggestPage()
        {
            NavigateToPrivateExternalUrl(Configuration.SuggestFeatureURL, "Suggest Feature");
        }

        private static void NavigateToFeedContentView()
        {
            // Beeps instead of switching views when no feed has been loaded into the content view.
            if (ViewManager.FeedContent.CurrentFeed != null)
                CmdGoToView(Helpers.ViewNames.FeedContent);
            else
                Helpers.Beep();
        }
       
        private static void NavigateToPrivateExternalUrl(Uri url, string name)
        {
            // Private pages always open in the in-app feed content view. The view is switched
            // before the URL is set.
            ViewManager.CurrentViewName = Helpers.ViewNames.FeedContent;
            ViewManager.FeedContent.SetExternalURL(url, name);
        }

        public static void NavigateToPublicExternalUrl(Uri url, string name)
        {
            if (!string.IsNullOrEmpty(Configuration.ExternalUrlHandler))
            {
                CmdExecuteCommandLine(Configuration.ExternalUrlHandler.Replace("%1", url.ToString()));
                return;
            }
            ViewManager.CurrentViewName = Helpers.ViewNames.WebBrowser;            
            ViewManager.WebBrowser.SetExternalURL(url, name);
        }

        public static void CmdViewSelectedFeedPodcasts()
        {
            Feed f = ViewManager.Feeds.SelectedFeed;
            if (f != null)
            {

                // Forcing the Tracks view type shows tracks only when OpenDefaultFeedView sees no
                // child feeds and either no URL or enclosures allowed. A folder feed is still
                // re-rooted instead.
                f.ViewType = FeedViewType.Tracks;
                OpenDefaultFeedView(f);
            }
            else
            {
                // With no feed selected, the player view opens if there is a playlist; otherwise
                // nothing happens and there is no beep.
                if (ViewManager.MediaPlayer.HasPlaylist)
                {
                    CmdGoToView(Helpers.ViewNames.Player);
                }

            }
        }

        public static void CmdPlaySelectedFeed()
        {
            Feed f = ViewManager.Feeds.SelectedFeed;
            if (f != null)
            {
                // Picks the feed's first unplayed or partly played track and plays it through
                // PlayTrack. The command does nothing if no such track exists.
                Track aTrack = f.Tracks.GetFirstUnplayedOrPartiallyPlayedTrack();
                if (aTrack != null)
                {
                    PlayTrack(aTrack);
                }
            }
        }

        internal static void CmdGoToView(Helpers.ViewNames i_view)
        {
            // Setting CurrentViewName is what switches views; several methods below set it
            // directly instead of calling this.
            ViewManager.CurrentViewName = i_view;
        }
        #region Commands definitions
        public static void CmdDeleteAllPlayedTracks()
        {
            FeedRepository.DeleteAllPlayedTracks(null);
        }

        internal static void CmdGoBack()
        {
            // Back from the player goes to Tracks. OnNavigation's Back goes to Feeds instead.
            if (ViewManager.CurrentViewName == Helpers.ViewNames.Player)
            {
                ViewManager.CurrentViewName = Helpers.ViewNames.Tracks;
                return;
            }
            // From Tracks, Back goes to the feed list if it has a root, otherwise to the player if
            // it has a playlist, and beeps if neither exists.
            if (ViewManager.CurrentViewName == Helpers.ViewNames.Tracks)
            {
                if (ViewManager.Feeds.Feed != null)
                {
                    ViewManager.CurrentViewName = Helpers.ViewNames.Feeds;
                    return;
                }
                if (ViewManager.MediaPlayer.HasPlaylist)
                {
                    ViewManager.CurrentViewName = Helpers.ViewNames.Player;
                    return;
                }
                Helpers.Beep();
                return;
            }
            if (ViewManager.CurrentViewName == Helpers.ViewNames.Feeds)
            {
                // From Feeds, Back moves up one folder level while there is a parent, passing the
                // current feed as the second argument. At the top it falls back to the player and
                // then to a beep.
                if ((ViewManager.Feeds.Feed != null) && (ViewManager.Feeds.Feed.ParentFeed != null))
                {
                    ViewManager.Feeds.SetRootFeed(ViewManager.Feeds.Feed.ParentFeed, ViewManager.Feeds.Feed);
                    return;
                }
                if (ViewManager.MediaPlayer.HasPlaylist)
                {
                    ViewManager.CurrentViewName = Helpers.ViewNames.Player;
                    return;
                }
                Helpers.Beep();
                return;
            }
            if (ViewManager.CurrentViewName == Helpers.ViewNames.FeedContent)
            {
                // Inside feed content, Back first walks the browser history of a shown web page
                // and only leaves for Feeds when no page is shown. Views not listed here ignore
                // Back.
                if (ViewManager.FeedContent.IsShowingWebPage)
                {
                    ViewManager.FeedContent.NavigateBack();
                    return;
                }
                ViewManager.CurrentViewName = Helpers.ViewNames.Feeds;
                return;


            }

            if (ViewManager.CurrentViewName == Helpers.ViewNames.WebBrowser)
            {
                ViewManager.WebBrowser.NavigateBack();
            }
        }

        internal static void CmdExitApplication()
        {
            // The force-exit flag is set before CloseForm, so it is already true while the form
            // closes.
            MasterForm.ForceApplicationExit = true;
            MasterForm.CloseForm();
        }


        public static void CmdRefreshFeeds()
        {
            // For an empty repository the feed list is cleared instead of refreshed.
            if (!FeedRepository.IsEmpty)
            {
                FeedRepository.Refresh();
            }
            else
            {
                ViewManager.Feeds.Clear();
            }
        }

        internal static void CmdShowSettingsForm()
        {
            Forms.Settings.Settings settForm = new Forms.Settings.Settings();
            settForm.ShowDialog();
            // After the modal dialog closes, DoEvents lets pending window messages run before any
            // reload. A reload happens only when the dialog asks for one, and the dialog is
            // disposed in every case.
            System.Windows.Forms.Application.DoEvents();           
            if (settForm.ShouldReloadRepository)
            {
                CmdRefreshFeeds();
                ViewManager.Feeds.Reload();
                ViewManager.Tracks.Reload();
            }
            settForm.Dispose();
        }

        internal static void CmdResetTrackPlayedStatus()
        {
            Track t = ViewManager.Tracks.SelectedTrack;
            if (t != null)
                t.ClearPlayed();
            // Notifies the Tracks view even when no track was selected, passing whatever t holds.
            ViewManager.Tracks.NotifyTrackStatusChanged(t);
        }

        internal static void CmdSetTrackPlayedStatus()
        {
            Track t = ViewManager.Tracks.SelectedTrack;
            if (t != null)
                t.MarkPlayed();
            ViewManager.Tracks.NotifyTrackStatusChanged(t);
        }

        internal static void CmdToggleTrackPlayedStatus()
        {
            Track t = ViewManager.Tracks.SelectedTrack;
            // Flips the selected track between played and unplayed, then notifies the Tracks view.
            if (t != null)
                if(t.IsPlayed)
                    t.ClearPlayed();
                else
                t.MarkPlayed();
            ViewManager.Tracks.NotifyTrackStatusChanged(t);

        }

        internal static void CmdDeletePlayedInFeed()
        {
            // Passes the Tracks view's current feed filter, where CmdDeleteAllPlayedTracks passes
            // null.
            FeedRepository.DeleteAllPlayedTracks(ViewManager.Tracks.GetFeedFilter());
        }

        internal static void CmdSwitchPlayerView(CoreHelper.PlayerView playerView)
        {
            ViewManager.MediaPlayer.ViewMode = playerView;

        }

        internal static void CmdGoToTheEndOfTrack()
        {
            // Only local files can jump to the end. The position is set to the duration minus one,
            // in the player's own units, and streams or an empty player beep.
            if ((ViewManager.MediaPlayer.CurrentTrack!=null) && (ViewManager.MediaPlayer.CurrentTrack.TrackType == Track.StreamType.LocalFile))
                ViewManager.MediaPlayer.CurrentStreamPosition = ViewManager.MediaPlayer.CurrentStreamDuration - 1;
            else
                Helpers.Beep();

        }

        internal static void CmdPlayNextTrack()
        {
            ViewManager.MediaPlayer.SkipTrack(Helpers.MoveDirection.Forward);
        }

        internal static void CmdPlayPreviousTrack()
        {
            ViewManager.MediaPlayer.SkipTrack(Helpers.MoveDirection.Back);
        }

        internal static void CmdShowAboutScreen()
        {
            // The player version reads "N/A" unless the player is loaded, and the OS text gets an
            // " (SP)" or " (PPC)" suffix from smartphone detection. The format arguments are, in
            // order: product version, runtime version, OS with suffix, player version, managed
            // memory and total process memory.
            string playerVersion = "N/A";

            if (ViewManager.MediaPlayer.IsPlayerLoaded)
            {
                playerVersion = ViewManager.MediaPlayer.PlayerVersion;
            }

            string suffix;
            if (UiCore.PlatformDetection.IsSmartphone())
            {
                suffix = " (SP)";
            }
            else
            {
                suffix = " (PPC)";
            }



            string messageToShow = string.Format(Properties.Resources.AboutScreenMessage, Configuration.ProductVersion,
                Environment.Version, Environment.OSVersion + suffix, playerVersion, CoreHelper.GetManagedMemoryUsedAsString(), CoreHelper.GetTotalProcessMemoryUsedAsString());

            MessageBoxEx.Show(messageToShow, Properties.Resources.AboutScreenTitle, System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Asterisk,
                System.Windows.Forms.MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// These transport and volume commands forward straight to the media player. MoveDirection
        /// Forward and Back choose skip or volume direction.
        /// </summary>
        public static void CmdPlayPause()
        {
            ViewManager.MediaPlayer.PlayPause();
        }
        public static void CmdPlay()
        {
            ViewManager.MediaPlayer.Play();
        }
        public static void CmdStop()
        {
            ViewManager.MediaPlayer.Stop();
        }
        public static void CmdPause()
        {
            ViewManager.MediaPlayer.Pause();
        }
        public static void CmdShortSkipForward()
        {
            ViewManager.MediaPlayer.SkipShort(Helpers.MoveDirection.Forward);
        }
        public static void CmdShortSkipBack()
        {
            ViewManager.MediaPlayer.SkipShort(Helpers.MoveDirection.Back);
        }
        public static void CmdLongSkipForward()
        {
            ViewManager.MediaPlayer.SkipLong(Helpers.MoveDirection.Forward);
        }
        public static void CmdLongSkipBack()
        {
            ViewManager.MediaPlayer.SkipLong(Helpers.MoveDirection.Back);
        }
        public static void CmdVolumeUp()
        {
            ViewManager.MediaPlayer.ChangeVolume(Helpers.MoveDirection.Forward);
        }
        public static void CmdVolumeDown()
        {
            ViewManager.MediaPlayer.ChangeVolume(Helpers.MoveDirection.Back);
        }

       

        internal static void CmdDeleteCurrentAndPlayNext()
        {
            // Beeps and stops when the player has no current track.
            Track tPrev = ViewManager.MediaPlayer.CurrentTrack;
            if (tPrev == null)
            {
                Helpers.Beep();
                return;
            }
            // The next track is looked up while tPrev is still current, and playback moves to it
            // before tPrev is deleted.
            Track t = ViewManager.MediaPlayer.GetNextPrevTrack(Helpers.MoveDirection.Forward);

            if (t != null)
            {
                ViewManager.MediaPlayer.PlayTrack(t);
                if (tPrev.AllowAutoDelete)
                {
                    // Passes true as the second argument, where CmdDeleteTrack passes false.
                    FeedRepository.DeleteTrack(tPrev, true);
                }
            }
            else
            {
                // When no next track exists, an auto-deletable track goes to the delayed deleter.
                // If the Player or Tracks view is showing, the view moves to Feeds.
                if (tPrev.AllowAutoDelete)
                {
                    m_DelayedDeleter.DeleteTrack(tPrev);
                }
                if (ViewManager.CurrentViewName == Helpers.ViewNames.Player || ViewManager.CurrentViewName == Helpers.ViewNames.Tracks)
                    CmdGoToView(Helpers.ViewNames.Feeds);
            }
            

        }


        internal static void CmdShowShortcutEditorForm()
        {
            ShortcutEditor editor = new ShortcutEditor();
            editor.ShowDialog();


            editor.Dispose();
        }

        internal static void CmdShowFeedPropertiesDialog()
        {
            // Needs a selected feed and beeps without one.
            if (ViewManager.Feeds.SelectedFeed == null)
            {
                Helpers.Beep();
                return;
            }
           
            FeedProperties fp = new FeedProperties();
            fp.CurrentFeed = ViewManager.Feeds.SelectedFeed;
            // On OK, the repository is fully refreshed if the dialog asks for it; otherwise only
            // the selected feed's tracks are re-sorted. The tracks view is reloaded only when it
            // shows that feed, and the feed list is always reloaded. The dialog is disposed
            // whether or not OK was pressed.
            if (fp.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (fp.MustRefreshRepository)
                    
                    FeedRepository.Refresh();
                else
                    FeedRepository.SortTracks(ViewManager.Feeds.SelectedFeed);

                if (ViewManager.Tracks.IsShowingFeed(ViewManager.Feeds.SelectedFeed))
                    ViewManager.Tracks.Reload();
                ViewManager.Feeds.Reload();

            }


            fp.Dispose();
        }

        internal static void CmdDeleteFeed()
        {
            if (ViewManager.Feeds.SelectedFeed == null)
            {
                Helpers.Beep();
                return;
            }

            // The confirmation defaults to Cancel (Button2), so an accidental confirm key keeps
            // the feed.
            DialogResult dr = MessageBoxEx.Show(string.Format(Properties.Resources.ConfirmFeedDeleteMsg, ViewManager.Feeds.SelectedFeed.Name),
                Properties.Resources.ConfirmFeedDeleteTitle, System.Windows.Forms.MessageBoxButtons.OKCancel,
                System.Windows.Forms.MessageBoxIcon.Question,
                System.Windows.Forms.MessageBoxDefaultButton.Button2);

            if (dr == DialogResult.OK)
            {
                string currFeedPath = null;
                // The folder path is captured before removal, so the later folder prompt does not
                // depend on the selection after the reload.
                if (ViewManager.Feeds.SelectedFeed.DownloadPathExists)
                    currFeedPath = ViewManager.Feeds.SelectedFeed.FeedPath;
                // Deletes the feed's content cache, image cache and read history, which is keyed
                // by ID, before removing the feed itself. The repository is auto-saved after the
                // list reloads.
                FeedCore.RSS.RssFeedCache.DeleteFeedCacheFor(ViewManager.Feeds.SelectedFeed);
                FeedCore.RSS.FeedImageCache.DeleteImageCacheFor(ViewManager.Feeds.SelectedFeed);
                FeedCore.RSS.ItemReadHistory.RemoveAllItemsFor(ViewManager.Feeds.SelectedFeed.ID);
                FeedRepository.DeleteFeed(ViewManager.Feeds.SelectedFeed);
                
                ViewManager.Feeds.Reload();
                FeedRepository.AutoSaveRepository();
                if (currFeedPath != null)
                {
                    System.Windows.Forms.DialogResult drDelDir =
                        MessageBoxEx.Show(Properties.Resources.ConfirmDeleteFeedDirectoryMsg,
                        Properties.Resources.ConfirmDeleteFeedDirectoryTitle,
                        System.Windows.Forms.MessageBoxButtons.YesNo,
                        System.Windows.Forms.MessageBoxIcon.Question,
                        System.Windows.Forms.MessageBoxDefaultButton.Button2);
                    if (drDelDir == System.Windows.Forms.DialogResult.Yes)
                    {
                        try
                        {
                            // Deletes only the files directly in the folder. Directory.Delete
                            // without recursion throws if subfolders remain, and the exception is
                            // logged and answered with a beep.
                            foreach (string file in System.IO.Directory.GetFiles(currFeedPath))
                            {
                                System.IO.File.Delete(file);
                            }
                            System.IO.Directory.Delete(currFeedPath);
                        }
                        catch (Exception ex)
                        {
                            CoreHelper.WriteLogEntry("Unable to delete feed download directory! Reason: " + ex.Message);
                            Helpers.Beep(); }

                    }
                }

            }


        }

        internal static void CmdAddFeed()
        {
            // A new feed is created under the root but joins the root's feed list only if the
            // dialog returns OK. It is then refreshed, selected and saved; on Cancel the object is
            // dropped.
            Feed f = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
            FeedProperties fp = new FeedProperties();
            fp.CurrentFeed = f;
            if (fp.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FeedRepository.RootFeed.Feeds.Add(f);
                FeedRepository.Refresh();
                ViewManager.Feeds.SelectedFeed = f;
                FeedRepository.AutoSaveRepository();

            }
            fp.Dispose();
        }
        #endregion Commands definitions


        public static void CmdOpenFeedBrowser(Feed i_Feed)
        {
            // The view is switched before the feed is assigned to the content view.
            ViewManager.CurrentViewName = Helpers.ViewNames.FeedContent;
            ViewManager.FeedContent.CurrentFeed = i_Feed;

        }

        public static void CmdOpenExternalBrowser(string URL)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();

            try
            {
                // Null, empty or whitespace-only URLs start nothing. Otherwise the named
                // executable is launched with the URL as its argument, and launch errors show a
                // message box.
                if (URL != null && URL.Trim().Length > 0)
                {
                    p.StartInfo.FileName = "iexplore.exe";
                    p.StartInfo.Arguments = URL;
                    p.StartInfo.Verb = "Open";
                    p.Start();
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                MessageBoxEx.Show(Properties.Resources.UnableToOpenFeedUrl, Properties.Resources.UnableToOpenFeedUrlTitle,
                   System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation,
                   System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            finally
            {
                p.Dispose();
            }

        }
        public static void CmdExecuteCommandLine(string commandLine)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();

            try
            {
                if (commandLine != null && commandLine.Trim().Length > 0)
                {
                    int offset = commandLine.IndexOf(".exe", StringComparison.InvariantCultureIgnoreCase);
                    if (offset > 0 && offset + 4 < commandLine.Length)
                    {
                        offset += 4;
                        // Keeps a closing quote with the program name. With "\"app.exe\" -u", the
                        // offset goes from 4 to 8 and then to 9, so FileName is "\"app.exe\"" and
                        // Arguments is "-u".
                        if (commandLine.Substring(offset, 1) == "\"")
                        {
                            offset++;
                        }
                        p.StartInfo.Arguments = commandLine.Substring(offset).Trim();
                        p.StartInfo.FileName = commandLine.Substring(0, offset);                        
                    }
                    else
                    {
                        // With no ".exe", a leading ".exe" (index 0), or ".exe" at the very end,
                        // the whole line is shell-opened as a single target.
                        p.StartInfo.FileName = commandLine;                        
                        p.StartInfo.Verb = "Open";
                    }
                    p.StartInfo.UseShellExecute = true;
                    p.Start();
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                MessageBoxEx.Show(Properties.Resources.UnableToOpenFeedUrl, Properties.Resources.UnableToOpenFeedUrlTitle,
                   System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation,
                   System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            finally
            {
                p.Dispose();
            }

        }

        public static void CmdExecuteCommandLine(string application, string parameters)
        {
         
            try
            {
                // Program and parameters are passed separately, so nothing is split. Only
                // Win32Exception is caught; other exceptions propagate.
                System.Diagnostics.Process.Start(application, parameters);                
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                MessageBoxEx.Show(Properties.Resources.UnableToOpenFeedUrl, Properties.Resources.UnableToOpenFeedUrlTitle,
                   System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation,
                   System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }

        }

        public static void CmdUpdateFeed()
        {
            // The same command stops an update in progress or starts one.
            if (ViewManager.FeedContent.IsUpdating)
                ViewManager.FeedContent.StopFeedUpdate();
            else
                ViewManager.FeedContent.UpdateFeedContent(false);
        }

        public static void CmdDeleteOldFeeds()
        {
            FeedRepository.DeleteOldTracks();
        }

        public static void CmdPauseResumeDownload()
        {
            // Works in priority order: stop a running batch update, else stop enclosure downloads,
            // else start downloading the selected track if it is not fully downloaded. If none of
            // these applies, nothing happens.
            if (FeedCore.RSS.UpdateAndDownloadManager.IsWorking)
            {
                FeedCore.RSS.UpdateAndDownloadManager.TerminateAll();
            }
            else
                if (FeedCore.RSS.EnclosureDownloadManager.IsDownloading)
                {
                    FeedCore.RSS.EnclosureDownloadManager.TerminateAllDownloads();
                }
                else
            if (ViewManager.Tracks.SelectedTrack != null && !ViewManager.Tracks.SelectedTrack.IsFullyDownloaded)
                FeedCore.RSS.EnclosureDownloadManager.DownloadEnclosure(ViewManager.Tracks.SelectedTrack);

        }
        
        public static void CmdToggleFeedView(Feed feed, FeedViewType i_Type)
        {
            if (feed == null)
            {
                Helpers.Beep();
                return;
            }

            bool canToggle = false;

            // The Tracks view is allowed only for feeds that accept enclosures, and the RSS view
            // only for feeds with a URL. The view type is stored only when allowed, and a refused
            // request beeps.
            if (i_Type == FeedViewType.Tracks && feed.AllowEnclosures)
            {
                feed.ViewType = FeedViewType.Tracks;
                canToggle = true;

            }

            if (i_Type == FeedViewType.RSS && feed.HasUrl)
            {
                feed.ViewType = FeedViewType.RSS;
                canToggle = true;

            }

            if (canToggle)
                OpenDefaultFeedView(feed);
            else
                Helpers.Beep();
        }

        public static void CmdOpenFeedUrl()
        {
            // In the Feeds view this opens the selected feed. In the Tracks view it opens the
            // selected track's parent feed, or the selected feed when no track is selected. Other
            // views do nothing, including when reached through OpenDefaultFeedView.
            if (ViewManager.CurrentViewName == Helpers.ViewNames.Feeds)
            {
                if (ViewManager.Feeds.SelectedFeed != null)
                    CmdOpenFeedBrowser(ViewManager.Feeds.SelectedFeed);
            }
            else
                if (ViewManager.CurrentViewName == Helpers.ViewNames.Tracks)
                {

                    Feed fd = ViewManager.Tracks.SelectedTrack != null ? ViewManager.Tracks.SelectedTrack.ParentFeed : ViewManager.Feeds.SelectedFeed;

                    if (fd != null)
                    {
                        CmdOpenFeedBrowser(fd);
                    }

                }
        }

        /// <summary>
        /// Chooses whether CmdMarkClearDownloaded adds all of a feed's enclosures to the download
        /// history or removes them.
        /// </summary>
        public enum DownloadHistoryOperation { MarkAllPodcastsAsDownloaded = 0, MarkAllPodcastsAsNotDownloaded };

        public static void CmdMarkClearDownloaded(Feed feed, DownloadHistoryOperation operation)
        {
            if (feed == null)
            {
                Helpers.Beep();
                return;
            }

            // Both the message and the title depend on the operation, and Cancel is the default
            // button.
            DialogResult dr = MessageBoxEx.Show(operation == DownloadHistoryOperation.MarkAllPodcastsAsNotDownloaded ?
                Properties.Resources.ConfirmDeleteFeedHistoryMessage : Properties.Resources.ConfirmAddFeedHistoryMessage,
                operation == DownloadHistoryOperation.MarkAllPodcastsAsNotDownloaded ? Properties.Resources.ConfirmDeleteFeedHistoryTitle :
               Properties.Resources.ConfirmAddFeedHistoryTitle,
                System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question,
                System.Windows.Forms.MessageBoxDefaultButton.Button2);

            if (dr != DialogResult.OK)
                return;

            try
            {
                // The wait cursor is restored in finally, including on the early return when no
                // cached feed exists.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                FeedCore.RSS.Entities.RssFeed rss = null;
                try
                {
                    // Any failure while loading the cache is swallowed and treated like a missing
                    // cache, which produces the "not updated" message.
                    rss = FeedCore.RSS.RssFeedCache.LoadFromCache(ViewManager.Feeds.SelectedFeed);
                }
                catch { }

                if (rss == null)
                {
                    MessageBoxEx.Show(Properties.Resources.RssFeedNotUpdatedMsg, Properties.Resources.RssFeedNotUpdatedTitle,
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    return;
                }

                if (operation == DownloadHistoryOperation.MarkAllPodcastsAsDownloaded)
                    FeedCore.RSS.EnclosureDownloadHistory.AddAllEnclosures(rss);
                else
                    FeedCore.RSS.EnclosureDownloadHistory.RemoveAllEnclosuresForFeed(rss);
                ViewManager.FeedContent.UpdateDownloadStaus(ViewManager.Feeds.SelectedFeed, null);

            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }


        public static void CmdStartBatchUpdate(Feed feed)
        {
            FeedList fl = new EvviDor.FeedCore.Helpers.FeedList();
            // A feed without a URL leaves the list empty, and the empty list is still passed to
            // StartUpdateDownload.
            if (feed.HasUrl) { fl.Add(feed); }
            FeedCore.RSS.UpdateAndDownloadManager.StartUpdateDownload(fl);
        }


        public static void CmdStartBatchUpdate(FeedCategory kind)
        {
            FeedList fl = new EvviDor.FeedCore.Helpers.FeedList();
            // Looks only at the root's direct children. The AllFeeds category selects every one of
            // them that has a URL; any other category selects those marked with it.
            foreach (Feed fd in FeedRepository.RootFeed.Feeds)
            {
                if (fd.HasUrl & ((kind ==  CategoryManager.AllFeeds)  || fd.Categories.IsOfCategory(kind)))
                {
                    fl.Add(fd);
                }
            }    
            FeedCore.RSS.UpdateAndDownloadManager.StartUpdateDownload(fl);
        }
        public static void CmdStartBatchUpdateForFailedFeeds()
        {
            FeedList fl = new EvviDor.FeedCore.Helpers.FeedList();
            foreach (Feed fd in FeedRepository.RootFeed.Feeds)
            {
                if (fd.HasUrl)
                {
                    // Collects the root's direct children that have a URL and whose last update or
                    // download failed.
                    if (fd.UpdateFailed || fd.DownloadFailed)
                    {
                        fl.Add(fd);
                    }
                }
            }
            FeedCore.RSS.UpdateAndDownloadManager.StartUpdateDownload(fl);

        }

        public static void CmdTerminateBatchUpdate()
        {
            // Stops at most one of the three managers, checked in this order.
            // OnBeforeApplicationExit calls this first.
            if (FeedCore.RSS.UpdateAndDownloadManager.IsWorking)
            {
                FeedCore.RSS.UpdateAndDownloadManager.TerminateAll();
            }
            else
            if (FeedCore.RSS.RssFeedUpdateManager.IsUpdating)
            {
                FeedCore.RSS.RssFeedUpdateManager.TerminateAllUpdates();
            }
            else
                if (FeedCore.RSS.EnclosureDownloadManager.IsDownloading)
                {
                    FeedCore.RSS.EnclosureDownloadManager.TerminateAllDownloads();
                }
        }
        public static void CmdFeedContentBrowserStop()
        {
            ViewManager.FeedContent.BrowserStop();
        }

        public static void CmdWebBrowserStop()
        {
            ViewManager.WebBrowser.BrowserStop();
        }

        internal static void CmdImportFeeds(Feed feed)
        {
            // The view is switched to Feeds before the modal OPML dialog opens for the given feed.
            ViewManager.CurrentViewName = Helpers.ViewNames.Feeds;
            Opml opmlForm = new Opml();
            opmlForm.OpmlFeed = feed;            
            opmlForm.ShowDialog();

        }
        internal static void CmdExportFeeds()
        {
            // The input box is prefilled with the last export path and checks input with
            // ExportLocationValidator. A null or empty result ends the command.
            string exportFileName = OpenNETCF.Windows.Forms.InputBoxEx.ShowInputBox("Export Feeds", "Export To", Configuration.ExportedOPMLPath,
                "Enter a path and the name of to the exported file. (for example:\n \\My Documents\\BeyondPodFeeds.opml)",
                new OpenNETCF.Windows.Forms.InputBoxEx.InputValidator
                (ExportLocationValidator), "The file name is empty or the destination folder does not exist!", "Invalid Export File");


            if (string.IsNullOrEmpty(exportFileName))
                return;
            try
            {
                FeedRepository.SaveRepositoryAsOpml(exportFileName);
                // The path is stored only after a successful save, so a failed export keeps the
                // previous default.
                Configuration.ExportedOPMLPath = exportFileName;
            }
            catch
            {
                MessageBoxEx.Show(Properties.Resources.FailedToExportOpmlMsg, Properties.Resources.FailedToExportOpmlTitle,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
        }

        public static void CmdClearFeedCache()
        {
            // Clearing both the feed content cache and the image cache for every feed requires
            // confirmation, with Cancel as the default.
            DialogResult dr = MessageBoxEx.Show(Properties.Resources.DeleteFeedCacheMsg,
                Properties.Resources.DeleteFeedCacheTitle, System.Windows.Forms.MessageBoxButtons.OKCancel,
                System.Windows.Forms.MessageBoxIcon.Question,
                System.Windows.Forms.MessageBoxDefaultButton.Button2);

            if (dr != DialogResult.OK)
                return;
            FeedCore.RSS.RssFeedCache.DeleteCacheForAllFeeds();
            FeedCore.RSS.FeedImageCache.DeleteImageCacheForAllFeeds();
        }

        public static void CmdDownloadApplicationUpdate(Uri url)
        {
            // Opens the download URL externally and then exits through the force-exit path.
            CmdOpenExternalBrowser(url.ToString());
            CmdExitApplication();
        }
        public static void CmdShowNextFeedContent(int direction, bool unreadOnly)
        {
            Feed nextFeed;
            // Only a positive direction moves forward, and only forward moves honour unreadOnly;
            // zero or a negative value takes the previous feed. A feed without a URL, or no feed
            // at all, beeps instead of opening.
            if (direction > 0)            
                nextFeed = unreadOnly ? ViewManager.Feeds.GetNextUnreadFeed() : ViewManager.Feeds.GetNextFeed();
            else
                nextFeed =ViewManager.Feeds.GetPreviousFeed();

            if (nextFeed != null && nextFeed.HasUrl)
            {
                ViewManager.Feeds.SelectedFeed = nextFeed;
                CmdOpenFeedBrowser(nextFeed);
            }
            else
                Helpers.Beep();
        }

        public static void CmdTurnBacklightOff()
        {
           // Sets the device power state to the value CoreHelper names PassOffWakeSourceList.
           FeedCore.CoreHelper.SetDevicePowerState(FeedCore.CoreHelper.PowerState.PassOffWakeSourceList);
        }

        public static void CmdMarkAllFeedItemsAsRead(FeedCore.RSS.Entities.RssFeed rss)
        {
            if (rss == null)
            {
                Helpers.Beep();
                return;
            }
            // Marks every item of the given feed as read, then refreshes the browser so the change
            // shows.
            rss.SetAllItemsAsRead();
            ViewManager.FeedContent.BrowserRefresh();
        }


        public static void CmdTogglePlaylist()
        {
            // Swaps between the player and the track list; other views are left unchanged.
            if (ViewManager.CurrentViewName == Helpers.ViewNames.Player)
                CmdGoToView(Helpers.ViewNames.Tracks);
            else
                if (ViewManager.CurrentViewName == Helpers.ViewNames.Tracks)
                    CmdGoToView(Helpers.ViewNames.Player);

        }

        public static void CmdRefreshFeedContent()
        {
            // Aggregate feeds are fetched again; any other content is only refreshed in the
            // browser.
            if (ViewManager.FeedContent.CurrentFeed != null && ViewManager.FeedContent.CurrentFeed.IsAggregate)
                ViewManager.FeedContent.UpdateFeedContent(false);//refreshing   
            else
                ViewManager.FeedContent.BrowserRefresh();
        }

        public static void CmdToggleGroupTracksByFeed()
        {
            // The Tracks view is reloaded so the flipped grouping setting takes effect at once.
            Configuration.GroupByFeedIfShowingCategoryTracks = !Configuration.GroupByFeedIfShowingCategoryTracks;
            ViewManager.Tracks.Reload();

        }

        internal static void DeleteSelectedTrack()
        {
            if (ViewManager.Tracks.SelectedTrack != null)
                CmdDeleteTrack(ViewManager.Tracks.SelectedTrack);
        }

        internal static void CmdDeleteTrack(Track t)
        {
            // The false argument differs from the true passed in CmdDeleteCurrentAndPlayNext.
            if (t != null)
                FeedRepository.DeleteTrack(t, false);
        }

        internal static void InitializeFeeds()
        {
            // Shows the repository root with no second argument and switches to the Feeds view.
            ViewManager.Feeds.SetRootFeed(FeedRepository.RootFeed, null);
            ViewManager.CurrentViewName = Helpers.ViewNames.Feeds;
        }

        public static void PlayTrack(Track i_Track)
        {
            // i_Track and its ParentFeed must be non-null. The track filter is switched to the
            // track's feed only if needed, and then the track is selected.
            if (ViewManager.Tracks.GetFeedFilter() != i_Track.ParentFeed)
                ViewManager.Tracks.SetFeedFilter(i_Track.ParentFeed);

            ViewManager.Tracks.SelectedTrack = i_Track;
            
            // When the track's feed sits in a folder not already shown, the feed list is re-rooted
            // on that folder, with the feed passed as the second argument. Only after that is the
            // selected track played.
            if (i_Track.ParentFeed.ParentFeed != null && (ViewManager.Feeds.Feed == null || !ViewManager.Feeds.Feed.Equals(i_Track.ParentFeed.ParentFeed)))
                ViewManager.Feeds.SetRootFeed(i_Track.ParentFeed.ParentFeed, i_Track.ParentFeed);
            ViewManager.Tracks.PlaySelected();
        }

        public static void OpenDefaultFeedView(Feed aFeed)
        {
            // Decision order: null beeps; a feed with children becomes the new list root; a feed
            // with a URL but no enclosures opens its content. For example, a feed with a URL and
            // enclosures shows tracks when ViewType is Tracks and content otherwise. Anything
            // left, such as a feed with no URL, gets the tracks view.
            if (aFeed == null)
            {
                Helpers.Beep();
                return;
            }
            if (aFeed.Feeds.Count > 0)
            {
                ViewManager.Feeds.SetRootFeed(aFeed, null);
                return;
            }
            if (aFeed.HasUrl && !aFeed.AllowEnclosures)
            {
                CmdOpenFeedUrl();
                return;
            }
            if (aFeed.HasUrl && aFeed.AllowEnclosures)
            {
                if (aFeed.ViewType == FeedViewType.Tracks)
                {
                    CmdOpenTracksView(aFeed);
                }
                else
                {
                    CmdOpenFeedUrl();
                }
                return;
            }

            CmdOpenTracksView(aFeed);

        }

        private static void CmdOpenTracksView(Feed aFeed)
        {
            // Shows every track when ShowAllPodcastsInCategory is set; otherwise shows only this
            // feed's tracks.
            if (Configuration.ShowAllPodcastsInCategory)
                ViewManager.Tracks.ClearFeedFilter();
            else
                ViewManager.Tracks.SetFeedFilter(aFeed);            
            CmdGoToView(Helpers.ViewNames.Tracks);
        }

        public static void CmdProcessExternalMessage(int wParam, string data)
        {
            // wParam is mapped to a scheduled-update category through Helpers, and a batch update
            // starts for it.
            CmdStartBatchUpdate(Helpers.GetScheduledUpdateCategoryForTaskNumber(wParam));
        }
    }
}
