/*
 * Static hub that holds the six main views, switches between them with animated transitions and
 * keeps the main form's title and menu in step with background work. Initialize must run first: it
 * fills m_views in a fixed order and subscribes to download, update, repository and player events.
 * The event handlers turn those events into title text or view refreshes, and most of them marshal
 * onto the MasterForm thread through Invoke. A title set with lockTitle stays in place until the
 * next SetCustomTitle call, so view titles passed to TrySetTitle cannot overwrite progress text.
 */
using System;
using System.Collections.Generic;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using symenia.Mobile.EvviDor.UiCore;
using symenia.Mobile.EvviDor.Objects;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore;
using static symenia.Mobile.EvviDor.Objects.Helpers;
using symenia.Mobile.EvviDor.Forms;
using symenia.Mobile.EvviDor.UiCore.KineticControls;
using Microsoft.WindowsCE.Forms;
using symenia.Mobile.EvviDor.Controls;
using symenia.Mobile.EvviDor.Transitions;
using static symenia.Mobile.EvviDor.Forms.Master;

namespace symenia.Mobile.EvviDor.Objects {
	internal class ViewManager {
		/// <summary>
		/// Custom blocks TrySetTitle from changing the form text. Default lets view titles through.
		/// </summary>
		public enum TitleType {
			Default = 0,
			Custom = 1
		}

		#region ViewDelegates
		#pragma warning disable 108
		private delegate void RefreshViewDelegate();
		private delegate void RefreshViewsDelegate(Feed aFeed);
		private delegate void ViewDelegate(Track track);
		public delegate void ActivateViewDelegate(ViewNames i_View);
		#pragma warning restore 108
		private delegate void TrySetCustomTitleDelegate(string title);
		private delegate void SetCustomTitleDelegate(string title, bool lockTitle);
		#endregion

		private static TitleType m_CurrentTitleType = TitleType.Default;
		/// <summary>
		/// Changes only in OnViewTransitionCompleted, not when a transition is requested.
		/// </summary>
		private static ViewNames m_CurrentViewName = ViewNames.Feeds;
		/// <summary>
		/// Remembers whichever of Tracks or FeedContent was shown last.
		/// </summary>
		private static ViewNames m_LastTrackView = ViewNames.FeedContent;

		private static readonly List<Control> m_views = new List<Control>(6);

		/// <summary>
		/// The list position of each view must equal the integer value of its ViewNames member. The
		/// view properties index by (int)ViewNames, and OnViewTransitionCompleted casts a position
		/// back to ViewNames.
		/// </summary>
		public static void Initialize(Control i_Feeds, Control i_Tracks, Control i_Player, Control i_FeedContent,
								 Control i_WebBrowser, Control i_Categories) {
			m_views.Clear();
			m_views.Add(i_Categories);
			m_views.Add(i_Feeds);
			m_views.Add(i_Tracks);
			m_views.Add(i_Player);
			m_views.Add(i_FeedContent);
			m_views.Add(i_WebBrowser);


			EnclosureDownloadManager.EnclosureDownloadFailed += OnEnclosureDownloadFailed;
			EnclosureDownloadManager. EnclosureDownloadTerminated+= OnEnclosureDownloadTerminated;
			EnclosureDownloadManager.EnclosureDownloadProgress += OnEnclosureDownloadProgress;
			EnclosureDownloadManager.EnclosureDownloadStarted += OnEnclosureDownloadStarted;
			EnclosureDownloadManager.EnclosureDownloadCompleted += OnEnclosureDownloadCompleted;
			EnclosureDownloadManager.DownloadBatchCanceled += OnDownloadBatchCanceled;
			EnclosureDownloadManager.DownloadBatchCompleted += OnDownloadBatchCompleted;
			EnclosureDownloadManager.EnclosureDownloadStarting += OnEnclosureDownloadStarting;

			UpdateAndDownloadManager.ProcessingStarted += OnProcessingStarted;
			UpdateAndDownloadManager.ProcessingCanceled += OnProcessingCanceled;
			UpdateAndDownloadManager.ProcessingCompleted += OnProcessingCompleted;

			RssFeedUpdateManager.UpdateCanceled += OnUpdateCanceled;
			RssFeedUpdateManager.UpdateStarting += OnUpdateStarting;
			RssFeedUpdateManager.UpdateCompleted += OnUpdateCompleted;
			RssFeedUpdateManager.FeedChanged += OnFeedChanged;
			RssFeedUpdateManager.FeedUpdateProgress += OnFeedUpdateProgress;

			FeedRepository.TrackDeleted += OnTrackDeleted;
			FeedRepository.RepositorySave += OnRepositorySave;
			FeedRepository.TrackChanged += OnTrackChanged;
			FeedRepository.FeedChanged += OnFeedChanged;

			MediaPlayer.MediaPlayerPlayStateChanged += OnPlayerStateChanged;
			MobileDevice.Hibernate += OnMobileDeviceHibenrate;
		}

		private static void OnMobileDeviceHibenrate(object sender, EventArgs e) {
		}

		/// <summary>
		/// When auto screen-off is enabled and playback starts on a Pocket PC, a check is queued
		/// with a delay of 10 * 1000 = 10000. The check turns the backlight off only if the Player
		/// view is still current and media is still playing at that point.
		/// </summary>
		private static void OnPlayerStateChanged(Track track) {
			if (Configuration.AutoScreenOffOnPlayback) {
				if (track.CurrentPlayState == Track.PlayMode.Play && PlatformDetection.IsPocketPC()) {
					DelayedCommandExecutor.ExecuteCommand(10 * 1000, delegate {
																		if (CurrentViewName == ViewNames.Player && MediaPlayer.IsPlaying)
																			CommandManager.CmdTurnBacklightOff();
																	});
				}
			}
		}

		private static void OnTrackChanged(Track aTrack) {
			RefreshTracksView(aTrack);
		}

		/// <summary>
		/// While a save runs, the title gets a leading apostrophe ("Feeds" becomes "'Feeds"), and
		/// it is stripped again afterwards. ObjectDisposedException is ignored so a save that ends
		/// after the form is gone does not throw.
		/// </summary>
		private static void OnRepositorySave(bool isSaving) {
			try {
				if (MasterForm.InvokeRequired) {
					MasterForm.Invoke(new CoreHelper.RepositorySaveEvent(OnRepositorySave), new object[] { isSaving });
					return;
				}

				if (isSaving) {
					MasterForm.Text = "'" + MasterForm.Text;
				}
				else {
					if (MasterForm.Text.StartsWith("'")) {
						MasterForm.Text = MasterForm.Text.Substring(1);
					}
				}
			}
			catch (ObjectDisposedException) {
			}
		}

		public static ViewNames CurrentViewName {
			get { return m_CurrentViewName; }
			// Setting this starts a transition only, and the getter reports the new view once the
			// transition completes.
			set { ActivateView(value); }
		}

		public static IView CurrentView {
			get { return m_views[(int)CurrentViewName] as IView; }
		}

		public static IFeedsView Feeds {
			get { return m_views[(int)ViewNames.Feeds] as IFeedsView; }
		}

		public static ITracksView Tracks {
			get { return m_views[(int)ViewNames.Tracks] as ITracksView; }
		}

		public static MediaPlayerView MediaPlayer {
			get { return m_views[(int)ViewNames.Player] as MediaPlayerView; }
		}

		public static RSSFeedContentView FeedContent {
			get { return m_views[(int)ViewNames.FeedContent] as RSSFeedContentView; }
		}

		public static WebBrowserView WebBrowser {
			get { return m_views[(int)ViewNames.WebBrowser] as WebBrowserView; }
		}

		public static KineticCategoryListView Categories {
			get { return m_views[(int)ViewNames.Categories] as KineticCategoryListView; }
		}

		public static ViewNames LastFeedItemsView {
			get { return m_LastTrackView; }
		}


		#region View Transfer Functionality
		/// <summary>
		/// The transition always starts from the view recorded in m_CurrentViewName.
		/// </summary>
		private static void ActivateView(ViewNames i_View) {
			if (MasterForm.InvokeRequired) {
				MasterForm.Invoke(new ActivateViewDelegate(ActivateView), new object[] { i_View });
				return;
			}


			IView from = m_views[(int)m_CurrentViewName] as IView;
			IView to = m_views[(int)i_View] as IView;

			ViewTransitionManager.Execute(from, to, CalculateTransitionType(from, to));
		}

		/// <summary>
		/// Tracks to Player flips right, and the reverse flips left. Among list positions 0 to 3,
		/// moving to a lower position slides right and a higher one slides left, e.g. Feeds (1) to
		/// Tracks (2) gives SlideLeft and Tracks (2) to Categories (0) gives SlideRight. Any move
		/// that involves FeedContent or WebBrowser, or stays on the same view, uses Basic.
		/// </summary>
		private static ViewTransitionManager.TransitionType CalculateTransitionType(IView from, IView to) {
			if (from == to)
				return ViewTransitionManager.TransitionType.Basic;

			int fromIndex = m_views.IndexOf(from as Control);
			int toIndex = m_views.IndexOf(to as Control);
			if (from == Tracks && to == MediaPlayer)
				return ViewTransitionManager.TransitionType.FlipRight;
			else if (from == MediaPlayer && to == Tracks)
				return ViewTransitionManager.TransitionType.FlipLeft;
			else if (fromIndex < 4 && toIndex < 4) {
				if (fromIndex >= toIndex)
					return ViewTransitionManager.TransitionType.SlideRight;
				else
					return ViewTransitionManager.TransitionType.SlideLeft;
			}


			return ViewTransitionManager.TransitionType.Basic;
		}
		#endregion

		#region Title Functionality
		public static void RefreshTitle() {
			TrySetTitle(CurrentView.Title);
		}

		/// <summary>
		/// Does nothing while a locked custom title is active.
		/// </summary>
		public static void TrySetTitle(string title) {
			if (MasterForm.InvokeRequired) {
				MasterForm.Invoke(new TrySetCustomTitleDelegate(TrySetTitle), new object[] { title });
				return;
			}

			if (m_CurrentTitleType != TitleType.Custom) {
				MasterForm.Text = title;
			}
		}

		/// <summary>
		/// Passing lockTitle true keeps this text until a later call releases it. Exceptions raised
		/// while setting the text are swallowed.
		/// </summary>
		public static void SetCustomTitle(string title, bool lockTitle) {
			if (MasterForm.InvokeRequired) {
				MasterForm.Invoke(new SetCustomTitleDelegate(SetCustomTitle), new object[] { title, lockTitle });
				return;
			}

			m_CurrentTitleType = lockTitle ? TitleType.Custom : TitleType.Default;
			try {
				MasterForm.Text = title;
			}
			catch { }
		}
		#endregion

		#region Core Event Handlers

		private static void OnFeedChanged(Feed feed) {
			RefreshViews(feed);
		}

		private static void OnTrackDeleted(Track t) {
			RefreshContentView(t);
		}
		#region Updating

		/// <summary>
		/// The feed list is reloaded only for unread-count sort orders, because an update can
		/// change unread counts and therefore the order. "Update Completed!" is shown only when
		/// UpdateAndDownloadManager is idle, and otherwise its own handlers set the title.
		/// </summary>
		private static void OnUpdateCompleted() {
			if (Configuration.FeedsSortOrder == CoreHelper.SortOrder.UnreadItemsDescending ||
				Configuration.FeedsSortOrder == CoreHelper.SortOrder.UnreadItemsAscending) {
				Feeds.Reload();
			}

			FeedRepository.SaveRepository();
			VersionCheckManager.CheckForNewVersionIfNeeded();
			if (!UpdateAndDownloadManager.IsWorking) {
				SetCustomTitle("Update Completed!", false);
			}
		}

		/// <summary>
		/// Locked so that view titles cannot replace the progress count.
		/// </summary>
		private static void OnUpdateStarting() {
			SetCustomTitle(string.Format("Updating... ({0} left)", RssFeedUpdateManager.QueueCount), true);
		}

		private static void OnUpdateCanceled() {
			SetCustomTitle("Update Canceled!", false);
		}
		#endregion



		#region Downloading
		/// <summary>
		/// A count of zero gives "Nothing to Download!".
		/// </summary>
		private static void OnProcessingCompleted(int numItems) {
			if (numItems > 0)
				SetCustomTitle("Update Completed!", false);
			else
				SetCustomTitle("Nothing to Download!", false);
		}

		private static void OnProcessingCanceled(int numItems) {
			SetCustomTitle("Canceled!", false);
		}

		private static void OnProcessingStarted(int numItems) {
			SetCustomTitle("Processing...", true);
		}

		/// <summary>
		/// The "Retrying" text needs both a non-null track and a retry. Every other case shows
		/// "Downloading".
		/// </summary>
		private static void OnEnclosureDownloadStarting(Track t, bool isRetrying) {
			if (t != null && isRetrying) {
				SetCustomTitle(string.Format("Retrying... ({0} left)", EnclosureDownloadManager.QueueCount), true);
				return;
			}
			SetCustomTitle(string.Format("Downloading... ({0} left)", EnclosureDownloadManager.QueueCount), true);
		}

		/// <summary>
		/// Successful downloads are the total minus the failures, e.g. DownloadCount 5 and
		/// FailedDownloadsCount 2 give "Downloaded 3 of 5!".
		/// </summary>
		private static void OnDownloadBatchCompleted() {
			SetCustomTitle(string.Format("Downloaded {0} of {1}!", EnclosureDownloadManager.DownloadCount - EnclosureDownloadManager.FailedDownloadsCount, EnclosureDownloadManager.DownloadCount),
						   false);
		}


		private static void OnDownloadBatchCanceled() {
			SetCustomTitle("Download canceled!", false);
			ReloadFeedsView();
		}

		private static void OnEnclosureDownloadCompleted(Track t) {
			RefreshContentView(t);
			RefreshTracksView(t);
			ReloadFeedsView();
		}

		private static void OnEnclosureDownloadStarted(Track t) {
			ReloadFeedsView();
			RefreshTracksView(t);
		}

		private static void OnEnclosureDownloadTerminated(Track t) {
			RefreshTracksView(t);
			ReloadFeedsView();
		}

		/// <summary>
		/// Ignored unless the track is actively downloading. If the size is unknown (zero or less),
		/// the title shows the amount downloaded so far before the status. Otherwise the percent is
		/// truncated, so 42.7 shows as 42, followed by the total size.
		/// </summary>
		private static void OnEnclosureDownloadProgress(Track t) {
			if (t.DownloadStatus != Track.DownloadStatuses.Downloading)
				return;

			string downloadInfo = t.DownloadSize <= 0 ?
				string.Format("{1} - {0}", t.DownloadStatus, CoreHelper.GetFileLengthAsString(t.DownloadedPortion)) :
				string.Format("{1}% of {2} - {0}...", t.DownloadStatus, (int)t.DownloadPercent, CoreHelper.GetFileLengthAsString(t.DownloadSize));

			SetCustomTitle(string.Format("{0} - {1}", EnclosureDownloadManager.QueueCount, downloadInfo), true);
			RefreshTracksView(t);
		}

		private static void OnEnclosureDownloadFailed(Track t) {
			ReloadFeedsView();
		}

		/// <summary>
		/// Progress text appears only once the feed size or the downloaded portion exceeds 2048
		/// (1024 * 2), so small updates leave the title alone. The feed row is refreshed in every
		/// case.
		/// </summary>
		private static void OnFeedUpdateProgress(Feed feed) {
			const long minDisplaySize = 1024 * 2;

			if (feed.UpdateSize > minDisplaySize || feed.UpdatedPortion > minDisplaySize) {
				string downloadInfo = feed.UpdateSize <= 0 ?
				  string.Format("{0} - Updating...", CoreHelper.GetFileLengthAsString(feed.UpdatedPortion)) :
				  string.Format("{0}% of {1}", feed.UpdatePercent, CoreHelper.GetFileLengthAsString(feed.UpdateSize));

				SetCustomTitle(string.Format("{0} - {1}", RssFeedUpdateManager.QueueCount, downloadInfo), true);
			}

			RefreshFeedsView(feed);
		}

		#endregion



		#endregion

		#region UI Event Handlers
		/// <summary>
		/// Records the new current view by looking up toView's position in m_views and casting it
		/// to ViewNames. It then swaps the form menu, enables the minimize box only on Feeds,
		/// deactivates the old view (null is allowed), activates the new one and refreshes the
		/// title, in that order.
		/// </summary>
		public static void OnViewTransitionCompleted(IView fromView, IView toView) {
			m_CurrentViewName = (ViewNames)m_views.IndexOf(toView as Control);
			MasterForm.Menu = CurrentView.ViewMenu;
			if (m_CurrentViewName == ViewNames.Tracks || m_CurrentViewName == ViewNames.FeedContent)
				m_LastTrackView = m_CurrentViewName;
			MasterForm.MinimizeBox = (m_CurrentViewName == ViewNames.Feeds);
			if (fromView != null)
				fromView.OnAfterDeactivate();

			toView.OnAfterActivate();
			RefreshTitle();
		}

		#endregion

		#region Support Methods

		/// <summary>
		/// The Tracks view is notified only when it is showing the track's parent feed.
		/// </summary>
		private static void RefreshTracksView(Track track) {
			if (MasterForm.InvokeRequired) {
				MasterForm.Invoke(new ViewDelegate(RefreshTracksView), new object[] { track });
				return;
			}
			if (Tracks.IsShowingFeed(track.ParentFeed))
				Tracks.NotifyTrackStatusChanged(track);
		}

		private static void RefreshFeedsView(Feed feed) {
			if (MasterForm.InvokeRequired) {
				MasterForm.Invoke(new RefreshViewsDelegate(RefreshFeedsView), new object[] { feed });
				return;
			}
			Feeds.NotifyFeedStatusChanged(feed);
		}

		private static void ReloadFeedsView() {
			if (MasterForm.InvokeRequired) {
				MasterForm.Invoke(new RefreshViewDelegate(ReloadFeedsView));
				return;
			}
			Feeds.Reload();
		}

		private static void RefreshContentView(Track track) {
			if (MasterForm.InvokeRequired) {
				MasterForm.Invoke(new ViewDelegate(RefreshContentView), new object[] { track });
				return;
			}

			FeedContent.UpdateDownloadStaus(track.ParentFeed, track);
		}

		/// <summary>
		/// A null feed skips the content update and the selection change but is still passed on to
		/// RefreshFeedsView. The feed is selected in the Feeds view only when the update queue is
		/// at its start.
		/// </summary>
		private static void RefreshViews(Feed aFeed) {
			if (MasterForm.InvokeRequired) {
				MasterForm.Invoke(new RefreshViewsDelegate(RefreshViews), new object[] { aFeed });
				return;
			}
			if (aFeed != null) {
				if (aFeed.HasNewContent)
					FeedContent.UpdateDownloadStaus(aFeed, null);
				if (RssFeedUpdateManager.IsAtQueueStart)
					Feeds.SelectedFeed = aFeed;
			}

			RefreshFeedsView(aFeed);
		}

		#endregion
	}
}
