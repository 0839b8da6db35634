/*
 * Hosts the application's main window and drives startup and shutdown. The constructor stores the
 * start arguments and keeps the form disabled. OnLoad makes sure a download folder exists, points
 * FeedRepository at it, and builds the five docked views, which it hands to ViewManager. It then
 * restores the last track or feed, checks free storage and, when started for a category, runs a
 * batch update. Closing only proceeds from the Feeds view, and it saves the feed store unless it
 * is empty. OnPaint lets a running ScreenTransition take over drawing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.Objects;
using symenia.Mobile.EvviDor.GraphicsAPI;
using symenia.Mobile.EvviDor.Controls;
using static symenia.Mobile.EvviDor.Objects.Helpers;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using System.IO;

namespace symenia.Mobile.EvviDor
{
   public class Master : Form
   {
	  private IContainer components;
	  /// <summary>
	  /// Set in the constructor, so it refers to the most recently created Master.
	  /// </summary>
	  public static Master MasterForm;

	  WinMessageHandler _MessageHandler;

	  protected override void Dispose(bool disposing)
	  {
		 if (disposing && components != null)
			components.Dispose();
		 base.Dispose(disposing);
	  }
	  private void InitializeComponent()
	  {
		 System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(
			typeof(Master));
		 this.SuspendLayout();
		 this.AutoScaleDimensions = new System.Drawing.SizeF(131F, 131F);
		 this.AutoScaleMode = AutoScaleMode.Dpi;

		 this.AutoScroll = true;
		 this.ClientSize = new System.Drawing.Size(240, 293);
		 this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		 this.KeyPreview = true;
		 this.Name = "Master";
		 this.Text = "BeyondPod";
		 this.Load += new System.EventHandler(this.OnLoad);
		 this.ResumeLayout(false);
	  }

	  #region Construction
	  private NotificationManager m_NotificationMgr = new NotificationManager();
	  
	  /// <summary>
	  /// The form stays disabled until OnLoad has built the views, so no input reaches an empty
	  /// window.
	  /// </summary>
	  public Master(CmdArgs args)
	  {
		 //// Required for Windows Form Designer support
		 InitializeComponent();

		 MasterForm = this;

		 KeyPreview = true;
		 _StartArgumetns = args;
		 KeyPress += new KeyPressEventHandler(OnKeyPress);
		 Enabled = false;
	  }

	  void OnKeyPress(object sender, KeyPressEventArgs e)
	  {
		 // Character code 27 is Escape; it is routed to the same back handling the on-screen back
		 // buttons use.
		 if (e.KeyChar == 27)
		 {
			e.Handled = true;
			OnBackButton(sender, e);
		 };
	  }


	  void OnLoad(object sender, EventArgs e)
	  {
		 // Set only when the default download folder had to be created, which is taken as a first
		 // run.
		 bool showWelcomeScreen = false;

		 Program.WriteSplashInfo("Loading configuration...");
		 if (string.IsNullOrEmpty(Configuration.EnclosureDownloadPath))
		 {
			Configuration.EnclosureDownloadPath = Configuration.DefaultDownloadPath;
			if (!Directory.Exists(Configuration.EnclosureDownloadPath))
			{
			   // A failed folder creation only warns; the path is still used as the repository
			   // root below.
			   try
			   {
				  Directory.CreateDirectory(Configuration.EnclosureDownloadPath);
				  showWelcomeScreen = true;
			   }
			   catch
			   {
				  UiCore.MessageBoxEx.Show(Properties.Resources.InvalidFeedDownloadFolderMsg,
					Properties.Resources.InvalidFeedDownloadFolderTitle, icon: MessageBoxIcon.Warning);
			   };
			}
		 }

		 Program.WriteSplashInfo("Loading feed store...");
		 // The root must be set before LoadViews, because restoring the last track or feed looks
		 // items up in the repository.
		 FeedRepository.RootPath = Configuration.EnclosureDownloadPath;

		 Program.WriteSplashInfo(String.Format("Loading views...",
			FeedRepository.RootFeed.Feeds.Count));
		 LoadViews();
		 Enabled = true;
		 Visible = true;
		 Program.CloseSplashScreen();

		 if (showWelcomeScreen)
		 {
			Welcome wf = new Welcome();
			wf.ShowDialog();
		 }

		 // Runs after the splash closes and any welcome dialog is dismissed, so the warning
		 // appears over the main window.
		 CheckForAvailableDiskSpace();

		 StartAutoUpdate();
		 _MessageHandler = new WinMessageHandler();
	  }

	  private void CheckForAvailableDiskSpace()
	  {
		 if (!IsStartedForOutoUpdate())
		 {
			var appPath = new FlashStorageLocation(Configuration.ApplicationInstallPath);
			// 204800 bytes is 200 × 1024, which matches the "200 K" shown in the message.
			if (!appPath.CheckIfSpaceIsAvailable(204800L))
			{
			   UiCore.MessageBoxEx.Show(String.Format(Properties.Resources.IssuficientStorageSpaceMsg,
				  appPath.AvailableSpaceAsString, appPath.FriendlyLocationName,
				  "200 K"),
				  Properties.Resources.IssuficientStorageSpaceTitle, icon: MessageBoxIcon.Warning);
			};
		 };
	  }

	  private void StartAutoUpdate()
	  {
		 if (IsStartedForOutoUpdate())
		 {
			// Falls back to the configured download path so a batch update always has a root to
			// work in.
			if (string.IsNullOrEmpty(FeedRepository.RootPath))
			{
			   FeedRepository.RootPath = Configuration.EnclosureDownloadPath;
			};
			// The exit command is attached before the batch starts, so the application closes once
			// the batch completes.
			if (_StartArgumetns.ExitAfterUpdate)
			{
			   UpdateAndDownloadManager.UpdateAndDownloadBatchCompleted +=
				  new UpdateAndDownloadManager.UpdateAndDownloadEvent(
					 CommandManager.CmdExitApplication);
			};
			CommandManager.CmdStartBatchUpdate(_StartArgumetns.CategoryToUpdate);
		 };
	  }

	  /// <summary>
	  /// Auto-update mode means the arguments name a category other than CategoryNull; both the
	  /// disk-space warning and StartAutoUpdate depend on this check.
	  /// </summary>
	  bool IsStartedForOutoUpdate() { return _StartArgumetns.CategoryToUpdate != CategoryManager.CategoryNull; }


	  delegate void CloseFormDelegate();
	  /// <summary>
	  /// When called from another thread, CloseForm re-invokes itself on the UI thread and returns;
	  /// the second call runs Close directly.
	  /// </summary>
	  public void CloseForm()
	  {
		 if (InvokeRequired)
		 {
			Invoke(new CloseFormDelegate(CloseForm));
			return;
		 }
		 Close();
	  }

	  private void LoadViews()
	  {
		 try
		 {
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			BuildControls();
			CommandManager.SubscribeForControlEvents();
			Track lastPlayedTrack = null;
			// Restore order: last played track first, then the last selected feed, otherwise the
			// default feed initialization.
			if (!string.IsNullOrEmpty(Configuration.LastPlayedTrackPath))
			{
			   lastPlayedTrack = FeedRepository.GetTrackByPath(Configuration.LastPlayedTrackPath);
			};

			if (lastPlayedTrack != null)
			{
			   CommandManager.PlayTrack(lastPlayedTrack);
			}
			else
			{
			   Feed f = null;
			   if (Configuration.LastSelectedFeed != Guid.Empty)
			   {
				  f = FeedRepository.GetFeedById(Configuration.LastSelectedFeed);
			   };
			   if (f != null)
			   {
				  // A feed directly under the root opens the root list; any other feed opens its
				  // parent list. Either way the feed itself is selected, so the user sees it
				  // inside its containing folder.
				  if (f.ParentFeed.FeedPath == FeedRepository.RootFeed.FeedPath)
				  {
					 ViewManager.Feeds.Feed = FeedRepository.RootFeed;
				  }
				  else
				  {
					 ViewManager.Feeds.Feed = f.ParentFeed;
				  };
				  ViewManager.Feeds.SelectedFeed = f;
				  ViewManager.CurrentViewName = ViewNames.Feeds;
			   }
			   else
			   {
				  CommandManager.InitializeFeeds();
			   };
			};
			// Only reached when views loaded without running out of memory.
			m_NotificationMgr.StartMonitoring();
		 }
		 catch(OutOfMemoryException)
		 {
			UiCore.MessageBoxEx.Show("There is not enough memory to run BeyondPod. Please close some of your open applications and try again!",
			  "Out of memory", icon: MessageBoxIcon.Stop);
		 }
		 finally
		 {
			System.Windows.Forms.Cursor.Current = Cursors.Default;
		 }
	  }


	  private void BuildControls()
	  {
		 FeedsView feesView;
		 TracksView tracksView;
		 MediaPlayerView playerView = null;
		 RSSFeedContentView feedContentView = null;
		 WebBrowserView browserView = null;

		 tracksView = new TracksView();
		 feesView = new FeedsView(true);
		 playerView = new MediaPlayerView();
		 feedContentView = new RSSFeedContentView();
		 browserView = new WebBrowserView();

		 // Clearing first means that rebuilding replaces the earlier views instead of stacking new
		 // ones on top.
		 Controls.Clear();
		 // 
		 // trackControl
		 // 
		 tracksView.Dock = DockStyle.Fill;
		 tracksView.Location = new Point(0, 0);
		 tracksView.Name = "Tracks";
		 tracksView.Size = new Size(176, 180);
		 tracksView.TabIndex = 1;
		 tracksView.Visible = false;
		 tracksView.Initialize();
		 // 
		 // feedControl
		 // 
		 feesView.Dock = DockStyle.Fill;
		 feesView.Location = new Point(0, 0);
		 feesView.Name = "Feeds";
		 feesView.Size = new Size(176, 180);
		 feesView.Visible = false;
		 feesView.TabIndex = 0;
		 // 
		 // playerControl
		 // 
		 playerView.Dock = DockStyle.Fill;
		 playerView.Location = new Point(0, 0);
		 playerView.Name = "Player";
		 playerView.Size = new Size(176, 180);
		 playerView.Visible = false;
		 playerView.TabIndex = 2;
		 // 
		 // feedContentView
		 // 
		 feedContentView.Dock = DockStyle.Fill;
		 feedContentView.Location = new Point(0, 0);
		 feedContentView.Name = "FeedContent";
		 feedContentView.Size = new Size(176, 180);
		 feedContentView.Visible = false;
		 feedContentView.TabIndex = 3;
		 // 
		 // webControl
		 // 
		 browserView.Dock = DockStyle.Fill;
		 browserView.Location = new Point(0, 0);
		 browserView.Name = "WebBrowser";
		 browserView.Size = new Size(176, 180);
		 browserView.Visible = false;
		 browserView.TabIndex = 4;
		 // 
		 // Master
		 // 
		 Controls.Add(playerView);
		 Controls.Add(tracksView);
		 Controls.Add(feesView);
		 Controls.Add(feedContentView);
		 Controls.Add(browserView);
		 // Every view's back button leads to the same Escape handling.
		 playerView.BackClick += new System.EventHandler(this.OnBackButton);
		 tracksView.BackClick += new System.EventHandler(this.OnBackButton);
		 feesView.BackClick += new System.EventHandler(this.OnBackButton);
		 feedContentView.BackClick += new System.EventHandler(this.OnBackButton);
		 browserView.BackClick += new System.EventHandler(this.OnBackButton);

		 ViewManager.Initialize(feesView, tracksView, playerView, feedContentView, browserView);
	  }

	  private void OnBackButton(object sender, EventArgs e)
	  {
		 ShortcutKeyManager.HandleKey(Keys.Escape);
	  }
	  #endregion

	  #region Events

	  protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
	  {
		 // Closing from any other view just returns to Feeds and cancels the close, so the store
		 // is saved only when leaving from the Feeds view.
		 if (ViewManager.CurrentViewName != ViewNames.Feeds)
		 {
			CommandManager.CmdGoToView(ViewNames.Feeds);
			e.Cancel = true;
			return;
		 }

		 ViewManager.SetCustomTitle("Saving feed store...", false);
		 _MessageHandler.Dispose();
		 m_NotificationMgr.StopMonitoring();
		 if (!FeedRepository.IsEmpty)
		 {
			CommandManager.OnBeforeApplicationExit();
		 }
		 base.OnClosing(e);
	  }



		 /// <summary>
		 /// While a transition is running it paints the whole form; otherwise normal painting
		 /// applies.
		 /// </summary>
		 protected override void OnPaint(PaintEventArgs e)
		 {
			if (_Transition != null && _Transition.IsRunning)
			{
			   _Transition.Paint(e);
			}
			else
			{
			   base.OnPaint(e);
			}
		 }
		 protected override void OnPaintBackground(PaintEventArgs e)
		 {
			//avoid default drawing of background
		 }
	  #endregion

	  CmdArgs _StartArgumetns;
	  ScreenTransition _Transition;
	  #region Public methods
	  /// <summary>
	  /// A null or finished transition returns painting to the default path.
	  /// </summary>
	  internal void SetTransition(ScreenTransition transition)
	  {
		 _Transition = transition;
	  }
	  #endregion
   }
}
