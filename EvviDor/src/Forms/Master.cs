/*
 * Runs the main window: on load it makes sure a download folder is configured, points
 * FeedRepository at it, builds every view stacked full-size, then restores the last played track
 * or last selected feed and starts background feed updates. The start arguments decide whether the
 * run is an unattended auto-update, which skips the disk-space warning and may exit when the batch
 * finishes. FeedRepository.RootPath must be set before LoadViews, because LoadViews looks up
 * tracks and feeds, and ViewManager must be initialized before the Feeds view header is
 * configured. Closing from any view but Feeds only navigates back to Feeds, unless
 * ForceApplicationExit is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using symenia.Mobile.EvviDor.Controls;
using symenia.Mobile.EvviDor.Objects;
using symenia.Mobile.EvviDor.Properties;
using System.ComponentModel;
using ViewNames = symenia.Mobile.EvviDor.Objects.Helpers.ViewNames;
using symenia.Mobile.EvviDor.UiCore;
using Microsoft.WindowsCE.Forms;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using symenia.Mobile.EvviDor.FeedCore;

namespace symenia.Mobile.EvviDor.Forms
{
    public partial class Master : Form
    {
        /// <summary>
        /// Lets CloseForm call itself again on the UI thread through Invoke.
        /// </summary>
        private delegate void CloseFormDelegate();

        /// <summary>
        /// When true, OnClosing skips the return to the Feeds view and shuts down from whatever
        /// view is showing.
        /// </summary>
        public bool ForceApplicationExit;
        /// <summary>
        /// Static handle to the form, set in the constructor; each new Master overwrites it.
        /// </summary>
        public static Master MasterForm;
        /// <summary>
        /// Started at the end of LoadViews and stopped in OnClosing.
        /// </summary>
        private NotificationManager m_NotificationMgr = new NotificationManager();
        /// <summary>
        /// Created as the last step of OnLoad and disposed in OnClosing.
        /// </summary>
        private WinMessageHandler _MessageHandler;
        /// <summary>
        /// CategoryToUpdate selects auto-update mode when it is not CategoryNull, and
        /// ExitAfterUpdate decides whether the app exits after that batch.
        /// </summary>
        private CmdArgs _StartArgumetns;
        /// <summary>
        /// Created in BuildControls and stays null until then, which OnResize and the
        /// TransitionControl property must allow for.
        /// </summary>
        private TransitionControl _TransitionControl;

        public Master( CmdArgs args )
        {
            InitializeComponent();
            MasterForm = this;
            KeyPreview = true;
            _StartArgumetns = args;
            KeyPress += OnKeyPress;
            // The form starts disabled and OnLoad enables it only after the views are built.
            this.Enabled = false;
        }

        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 27 is Escape. Marking it handled and routing it to OnBackButton gives the
            // key the same path as the views' back buttons.
            if ( e.KeyChar == 27 )
            {
                e.Handled = true;
                OnBackButton( sender, e );
            }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            bool showWelcome = false;
            // Load configuration string
            Program.WriteSplashInfo("Loading configuration...");
            // The folder is created only when no path is configured. The welcome dialog appears
            // only if that creation succeeds here. For example, if the default folder already
            // exists, the path is set but showWelcome stays false.
            if (String.IsNullOrEmpty(FeedCore.Configuration.EnclosureDownloadPath))
            {
                FeedCore.Configuration.EnclosureDownloadPath = FeedCore.Configuration.DefaultDownloadPath;
                if (!Directory.Exists(FeedCore.Configuration.EnclosureDownloadPath))
                {
                    // If creation fails, a warning is shown and loading continues with the default
                    // path still stored in the configuration.
                    try
                    {
                        Directory.CreateDirectory(FeedCore.Configuration.EnclosureDownloadPath);
                        showWelcome = true;
                    }
                    catch { MessageBoxEx.Show(Resources.InvalidFeedDownloadFolderMsg, Resources.InvalidFeedDownloadFolderTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1); }
                    
                }
            }

            Program.WriteSplashInfo("Loading feed store...");

            // This must come before LoadViews, which resolves the last played track and last
            // selected feed through the repository. The splash line that follows reads the counts
            // from it.
            FeedRepository.RootPath = FeedCore.Configuration.EnclosureDownloadPath;
            Program.WriteSplashInfo(string.Format("Loaded {0} feeds, {1} podcasts", FeedRepository.FeedCount, FeedRepository.TrackCount));
            // Load views
            LoadViews();
            
            // Display view.
            Enabled = true;
            // The form is shown before the splash screen closes.
            Visible = true;
            Program.CloseSplashScreen();
            // ShowDialog is modal, so the disk-space check, the auto-update start and the message
            // handler all wait until the welcome dialog is dismissed.
            if (showWelcome)
            {
                Welcome welcome = new Welcome();
                welcome.ShowDialog();
            }

            CheckForAvailableDiskSpace();
            StartAutoUpdate();
            _MessageHandler = new WinMessageHandler();
        }
        /// <summary>
        /// Skipped for auto-update starts. 204800 is 200 × 1024, which the message reports as "200
        /// K", and the check runs against the install path's storage.
        /// </summary>
        private void CheckForAvailableDiskSpace()
        {
            if (!IsStartedForOutoUpdate())
            {
                FlashStorageLocation storeLocation = new FlashStorageLocation(FeedCore.Configuration.ApplicationInstallPath);
                if (!storeLocation.CheckIfSpaceIsAvailable(204800))
                {
                    MessageBoxEx.Show(String.Format(Resources.IssuficientStorageSpaceMsg,
                                                    storeLocation.AvailableSpaceAsString,
                                                    storeLocation.FriendlyLocationName, "200 K"),
                                      Resources.IssuficientStorageSpaceTitle, MessageBoxButtons.OK,
                                      MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
            }
        }
        /// <summary>
        /// In auto-update mode it updates only the category named in the arguments. Otherwise it
        /// updates all feeds, and only if UpdateOnStartup is set.
        /// </summary>
        private void StartAutoUpdate()
        {
            if (IsStartedForOutoUpdate())
            {
                // Guards the repository root in case it is still empty when auto-update starts.
                if (String.IsNullOrEmpty(FeedRepository.RootPath))
                {
                    FeedRepository.RootPath = FeedCore.Configuration.EnclosureDownloadPath;
                }
                if(_StartArgumetns.ExitAfterUpdate)
                {
                    // Subscribed before the batch is started, so completion of this batch runs the
                    // exit command.
                    UpdateAndDownloadManager.UpdateAndDownloadBatchCompleted += CommandManager.CmdExitApplication;
                }
                CommandManager.CmdStartBatchUpdate( _StartArgumetns.CategoryToUpdate);
            }
            else
            {
                if (FeedCore.Configuration.UpdateOnStartup)
                {
                    CommandManager.CmdStartBatchUpdate(CategoryManager.AllFeeds);
                }
            }
        }
        /// <summary>
        /// True for any CategoryToUpdate other than CategoryManager.CategoryNull.
        /// </summary>
        private bool IsStartedForOutoUpdate()
        {
            return !(_StartArgumetns.CategoryToUpdate == CategoryManager.CategoryNull);
        }
        
        /// <summary>
        /// When called off the UI thread, Invoke re-enters this method on the UI thread and blocks
        /// until Close returns.
        /// </summary>
        public void CloseForm()
        {
            if (InvokeRequired)
            {
                Invoke(new CloseFormDelegate(CloseForm));
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Loads all default feeds and initializes all controls
        /// </summary>
        private void LoadViews()
        {
            // Steps run in order: build and register the views, hook command events, set the Feeds
            // header, restore the last position, then start monitoring.
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                BuildControls();
                // Runs after BuildControls, which has just registered the views with ViewManager.
                CommandManager.SubscribeForControlEvents();
                // The Feeds view's header and footer, whichever view the app starts on.
                ConfigureFeedsViewNotificationMessages();
                
                // Restore priority is the last played track first, then the last selected feed,
                // then CommandManager.InitializeFeeds as the fallback.
                Track track = null;
                if (!String.IsNullOrEmpty(FeedCore.Configuration.LastPlayedTrackPath))
                {
                    track =
                        FeedRepository.GetTrackByPath(FeedCore.Configuration.LastPlayedTrackPath);
                }
                if (track != null)
                {
                    CommandManager.PlayTrack(track);
                }
                else
                {
                    Feed defaultFeed = null;
                    if( FeedCore.Configuration.LastSelectedFeed != Guid.Empty )
                    {
                        defaultFeed = FeedRepository.GetFeedById(FeedCore.Configuration.LastSelectedFeed);
                    }
                    if( defaultFeed != null)
                    {
                        // If the feed's parent has the root's path, the root feed is shown.
                        // Otherwise the parent is used, so the list opens on the folder that holds
                        // the feed, with that feed selected.
                        ViewManager.Feeds.SetRootFeed(defaultFeed.ParentFeed.FeedPath == FeedRepository.RootFeed.FeedPath? FeedRepository.RootFeed : defaultFeed.ParentFeed, defaultFeed);
                        ViewManager.CurrentViewName = ViewNames.Feeds;
                    }
                    else
                    {
                        CommandManager.InitializeFeeds();
                    }
                }
                // Not reached if an out-of-memory error is thrown earlier, so monitoring and the
                // interceptor stay off in that case.
                m_NotificationMgr.StartMonitoring();
                Objects.RSS.SMSMessageInterceptor.StartAppLaunchInterceptor();
            }
            catch (OutOfMemoryException )
            {
                 // The error is reported and OnLoad goes on to enable and show the form anyway.
                 MessageBoxEx.Show("There is not enough memory to run BeyondPod. Please close some of your open applications and try again!", "Out of memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                // The wait cursor is reset on every path, including the out-of-memory path.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Recent version information is used when it is under 168 hours old. A new public version
        /// takes precedence over a dev version, and the header opens automatically only when that
        /// information is under 48 hours old, with blue colours. Otherwise the header shows the
        /// server message or the donation text in green, and opens automatically at most once every
        /// two days.
        /// </summary>
        private static void ConfigureFeedsViewNotificationMessages()
        {
            // BuildControls registers a KineticFeedsView as the Feeds view, so this cast yields
            // that instance.
            KineticFeedsView feedView = ViewManager.Feeds as KineticFeedsView;
            bool isNewVersionAvail = false;
            // 24 * 7 = 168 hours, which is one week.
            if (VersionCheckManager.VersionInfoAgeInHours < 24 * 7 && VersionCheckManager.VersionInfoAgeInHours != null)
            {
                if(VersionCheckManager.VersionInfo.IsNewPublicVersionAvailable)
                {
                    feedView.BackgroundHeaderText = String.Format(Resources.NewVersionAvailableMessage,
                                                        "public", VersionCheckManager.VersionInfo.LastPublicVersion);
                    isNewVersionAvail = true;
                }
                else if (VersionCheckManager.VersionInfo.IsNewDevVersionAvailable)
                {
                    feedView.BackgroundHeaderText = String.Format(Resources.NewVersionAvailableMessage,
                                                        "BETA", VersionCheckManager.VersionInfo.LastDevVersion);
                    isNewVersionAvail = true;
                }
            }
            if (isNewVersionAvail)
            {
                if (VersionCheckManager.VersionInfoAgeInHours < 48 && VersionCheckManager.VersionInfoAgeInHours != null)
                {
                    feedView.AutoShowHeader = true;
                }
                feedView.Settings.HeaderBackgroundColor = Color.FromArgb(212, 230, 252);
                feedView.Settings.HeaderTextColor = Color.Navy;
                feedView.Settings.HeaderLineColor = Color.FromArgb(189,202,216);

            }
            else
            {
                if (VersionCheckManager.VersionInfo.HasMessage)
                {
                    feedView.BackgroundHeaderText = VersionCheckManager.VersionInfo.Message;
                }
                else
                {
                    feedView.BackgroundHeaderText = Resources.DonationPledgeMessage;
                }
                // Example: if NextNotificationTime has passed, the header shows and the next time
                // moves to now plus 2 days, so a relaunch the next day leaves it closed.
                feedView.AutoShowHeader = FeedCore.Configuration.NextNotificationTime < DateTime.Now;
                if (feedView.AutoShowHeader)
                {
                    FeedCore.Configuration.NextNotificationTime = DateTime.Now.AddDays(2);
                }
                feedView.Settings.HeaderBackgroundColor = Color.FromArgb(200, 228, 179);
                feedView.Settings.HeaderTextColor = Color.FromArgb(77,127, 74);
                feedView.Settings.HeaderLineColor = Color.FromArgb(165,201, 139);
            }

            // The footer is set in both branches and carries the product version.
            feedView.BackgroundFooterText = String.Format(Resources.DefaultFooterText, FeedCore.Configuration.ProductVersion);

        }

        /// <summary>
        /// Every view is docked Fill at 0,0, sized to the client area and hidden. ViewManager later
        /// decides which one is visible. Controls.Clear removes anything added earlier before the
        /// new views go in.
        /// </summary>
        private void BuildControls()
        {
            ITracksView tracksView = new KineticTracksView();
            IFeedsView feedsView = new KineticFeedsView( true );
            MediaPlayerView playerView = new MediaPlayerView();
            RSSFeedContentView rssFeedView = new RSSFeedContentView();
            WebBrowserView webBrowserView = new WebBrowserView();
            KineticCategoryListView categoryView = new KineticCategoryListView();
            _TransitionControl = new TransitionControl();
            Controls.Clear();

            // 
            // _TransitionControl
            // 
            _TransitionControl.Dock = DockStyle.Fill;
            _TransitionControl.Location = new Point(0, 0);
            _TransitionControl.Name = "Transition";
            _TransitionControl.Size = ClientSize;
            _TransitionControl.TabIndex = 0;
            _TransitionControl.Visible = false;

            // 
            // TracksView
            // 
            (tracksView as Control).Dock = DockStyle.Fill;
            (tracksView as Control).Location = new Point(0, 0);
            (tracksView as Control).Name = "Tracks";
            (tracksView as Control).Size = ClientSize;
            (tracksView as Control).TabIndex = 1;
            (tracksView as Control).Visible = false;
            // 
            // FeedsView
            // 
            (feedsView as Control).Dock = DockStyle.Fill;
            (feedsView as Control).Location = new Point(0, 0);
            (feedsView as Control).Name = "Feeds";
            (feedsView as Control).Size = ClientSize;
            feedsView.Visible = false;
            (feedsView as Control).TabIndex = 0;
            // 
            // PlayerView
            // 
            playerView.Dock = DockStyle.Fill;
            playerView.Location = new Point(0, 0);
            playerView.Name = "Player";
            playerView.Size = ClientSize;
            playerView.Visible = false;
            playerView.TabIndex = 2;
            //
            // RssFeedContentView
            // 
            rssFeedView.Dock = DockStyle.Fill;
            rssFeedView.Location = new Point(0, 0);
            rssFeedView.Name = "FeedContent";
            rssFeedView.Size = ClientSize;
            rssFeedView.Visible = false;
            rssFeedView.TabIndex = 3;
            // 
            // WebBrowserView
            // 
            webBrowserView.Dock = DockStyle.Fill;
            webBrowserView.Location = new Point(0, 0);
            webBrowserView.Name = "WebBrowser";
            webBrowserView.Size = ClientSize;
            webBrowserView.Visible = false;
            webBrowserView.TabIndex = 3;
            
            // 
            // categoryView
            // 
            categoryView.Dock = DockStyle.Fill;
            categoryView.Location = new Point(0, 0);
            categoryView.Name = "Categories";
            categoryView.Size = ClientSize;
            categoryView.Visible = false;
            categoryView.TabIndex = 4;
         
            // 
            // Add all controls
            //
            
            Controls.Add(_TransitionControl);
            Controls.Add(categoryView);
            Controls.Add(feedsView as Control);
            Controls.Add(tracksView as Control);
            Controls.Add(playerView);
            Controls.Add(rssFeedView);
            Controls.Add(webBrowserView);
            // Back clicks from these five views all go to OnBackButton.
            playerView.BackClick += OnBackButton;
            tracksView.BackClick += OnBackButton;
            feedsView.BackClick += OnBackButton;
            rssFeedView.BackClick += OnBackButton;
            webBrowserView.BackClick += OnBackButton;
            // The Feeds and Tracks views are passed as Control because they are created through
            // their interfaces.
            ViewManager.Initialize(feedsView as Control, tracksView as Control, playerView, rssFeedView, webBrowserView, categoryView);
        }

        /// <summary>
        /// Turns a back request into an Escape key press for ShortcutKeyManager, so hardware Escape
        /// and the on-screen back buttons are handled in one place.
        /// </summary>
        private static void OnBackButton(object sender, EventArgs e)
        {
            ShortcutKeyManager.HandleKey(Keys.Escape);
        }
        
        /// <summary>
        /// A close request from a view other than Feeds switches to Feeds and cancels the close, so
        /// leaving the app takes a second close from the Feeds view. On shutdown, the message
        /// handler, notification monitoring and the interceptor are stopped before the store is
        /// saved.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Close current window 
            if (!ForceApplicationExit && ViewManager.CurrentViewName != ViewNames.Feeds)
            {
                CommandManager.CmdGoToView(ViewNames.Feeds);
                e.Cancel = true;
                return;
            }
            ViewManager.SetCustomTitle("Saving feed store...",false);
            _MessageHandler.Dispose();
            m_NotificationMgr.StopMonitoring();
            Objects.RSS.SMSMessageInterceptor.StopAppLaunchInterceptor();
            // Save feed store
            if (!FeedRepository.IsEmpty)
            {
                CommandManager.OnBeforeApplicationExit();
            }
            base.OnClosing(e);
        }
        /// <summary>
        /// No background is painted, because the docked views cover the client area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            
        }

        /// <summary>
        /// Keeps the transition overlay matching the client area. The null check is needed because
        /// resizes can happen before BuildControls creates it.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if( _TransitionControl != null )
            {
                _TransitionControl.Size = ClientSize;   
                
            }
        }

        /// <summary>
        /// Returns null until OnLoad has built the controls.
        /// </summary>
        public TransitionControl TransitionControl
        {
            get { return _TransitionControl; }
        }

    }
}
