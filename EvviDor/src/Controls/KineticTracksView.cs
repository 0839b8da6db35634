/*
 * Shows the tracks of either one feed or the active category, keeps them in step with
 * FeedRepository, and reports a track to play through the Select event. LoadTracks is the central
 * path. It filters all repository tracks with IsAllowed and sorts them when no feed filter is set.
 * It then chooses the track to select, updates the title when this is the current view, and passes
 * rows from BuiltNativeControlItem to the KineticListView base. SetFeedFilter, Reload and the
 * track-added handler all go through LoadTracks. Deleting a track removes just that entry, and
 * NotifyTrackStatusChanged redraws a single row. Repository events are marshalled onto the
 * control's thread with Invoke before m_Items is touched.
 */
namespace symenia.Mobile.EvviDor.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using symenia.Mobile.EvviDor.FeedCore;
	using symenia.Mobile.EvviDor.FeedCore.Helpers;
	using static symenia.Mobile.EvviDor.Forms.Master;
	using symenia.Mobile.EvviDor.Objects;
	using static symenia.Mobile.EvviDor.Objects.Helpers;
	using symenia.Mobile.EvviDor.UiCore.GDI;
	using symenia.Mobile.EvviDor.UiCore.KineticControls;
	
	
	internal class KineticTracksView : KineticListView, IView, ITracksView
	{
		/// <summary>
		/// Offset into the downloading image strip. It advances by one viewport width each time a
		/// downloading row is built and wraps at the strip width.
		/// </summary>
		private Point m_AnimationFrame;
		private readonly TrackList m_Items = new TrackList();
		private Feed m_FeedFilter;

		public KineticTracksView()
		{
			FeedRepository.TrackDeleted+=new CoreHelper.TrackDeletedEvent(OnTrackDeleted);
			FeedRepository.TrackAdded+=new CoreHelper.TrackAddedEvent(OnTrackAdded);
		}
		
		public TrackList Items
		{
			get 
			{
				return m_Items;
			}
		}

		/// <summary>
		/// Forwards subscriptions to the base BackClick event, so ITracksView callers attach
		/// straight to the list's own back handling.
		/// </summary>
		event EventHandler ITracksView.BackClick
		{
			add
			{
				base.BackClick+=value;
			}
			remove
			{
				base.BackClick-=value;
			}
		}
		
		#region Overrides defined by CoreHelper

		protected virtual void OnTrackAdded(Track i_track)
		{
			// The call is re-run on the control's thread, and this call returns without touching
			// the list.
			if (InvokeRequired)
			{
				TrackUpdatedDelegate del=new TrackUpdatedDelegate(OnTrackAdded);

				Invoke(del,new object[]{i_track});
				
				return;
			}
			
			// Only a track that passes the current filter triggers a full reload. The current
			// selection is passed along so the same track stays selected if it is still listed.
			if(IsAllowed(i_track))
				LoadTracks(SelectedTrack,false);

			return;
		}
		
		private void LoadTracks(Track trackToSelect, bool preserveScrollPosition)
		{
			m_Items.Clear();

			TrackList itemsToAdd = new TrackList();
			itemsToAdd.AddRange(
				FeedRepository.GetAllTracks().FindAll(
					IsAllowed));

			// Sort using the sort settings - this sort method handles category filters vs feed filters
			// If we're not filtering by feed, sort the itemsToAdd tracklist
			if (m_FeedFilter == null)
			{
				if (symenia.Mobile.EvviDor.FeedCore.Configuration.GroupByFeedIfShowingCategoryTracks)
				{
					FeedRepository.SortTrackUsingDefaultSettingsGroupedByFeed(itemsToAdd);
				}
				else
				{
					FeedRepository.SortTrackUsingDefaultSettings(itemsToAdd);
				}
			}

			m_Items.AddRange(itemsToAdd);

			// With no track to keep, the first new or partially played track is chosen. If every
			// track is played, or trackToSelect is no longer listed, the index is -1 and nothing
			// is selected.
			int index = trackToSelect != null ? GetItemIndex(trackToSelect) : GetFirstUnplayedTrack();

			// The title is pushed only while the tracks view is current, so another view's title
			// is left alone.
			if (ViewManager.CurrentViewName == ViewNames.Tracks)
				ViewManager.TrySetTitle(Title);


			base.SetItems(BuildNativeControlItems(), index, preserveScrollPosition);
		}

		private bool IsAllowed(Track track)
		{
			if (track != null)
			{
				// Without a feed filter, a track is allowed when its parent feed is in the active
				// category. Otherwise its parent feed must be the filter feed itself. Null tracks
				// are rejected.
				if (m_FeedFilter == null)
				{
					return (CategoryManager.IsInActiveCategory(track.ParentFeed));
				}
				else
				{
					return (track.ParentFeed == m_FeedFilter);
				}
			}

			return false;
		}

		protected virtual void OnTrackDeleted(Track i_track)
		{
			if (InvokeRequired)
			{
				TrackUpdatedDelegate del=new TrackUpdatedDelegate(OnTrackDeleted);

				Invoke(del,new object[]{i_track});
				
				return;
			}
			
			// Deleted tracks that are not shown are ignored.
			if (m_Items.Contains(i_track))
			{
				// Both values are captured before removal, because SelectedTrack reads Items by
				// index.
				int index=SelectedIndex;
				Track selected=SelectedTrack;
				
				m_Items.Remove(i_track);

				// If the selected track is deleted, the same index is kept, which selects the
				// following track. With A, B and C and B selected, deleting B leaves index 1,
				// which is C. With C selected, the index is clamped from 2 to 1, selecting B. An
				// empty list gives -1.
				if (selected==i_track)
				{
					if (m_Items.Count>0)
					{
						if (index >= m_Items.Count)
						{
							index=m_Items.Count-1;
						}
					}
					else
					{
						index=-1;
					}
				}
				else
				{
					// If another track is deleted, the selection follows the selected track to its
					// new position.
					index=m_Items.IndexOf(selected);
				}

				if (ViewManager.CurrentViewName == ViewNames.Tracks)
				{
					ViewManager.TrySetTitle(Title);
				}

				base.SetItems(BuildNativeControlItems(), index, false);
			}
		}

		private int GetFirstUnplayedTrack()
		{
			// Returns the index of the first track that is new or partially played, or -1 if there
			// is none.
			for (int i = 0; i != m_Items.Count; i++)
			{
				if (m_Items[i].IsNew || m_Items[i].IsPartialyPlayed)
				{
					return i;
				}
			}

			return -1;
		}

		protected delegate void TrackUpdatedDelegate(Track i_track);

		#endregion

		#region Overrides defined by Control
		
		private void OnNavigation(NavigationDirection i_direction)
		{
			if (Navigation!=null)
			{
				Navigation(this,i_direction);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
            switch (e.KeyCode)
            {
                case Keys.Return:
                    // Return is always marked handled, so the base never sees it, but it plays
                    // only when a track is selected.
                    if (SelectedIndex != -1)
                        PlaySelected();
                    e.Handled = true;
                    break;

                case Keys.Left:
                    OnNavigation(NavigationDirection.Back);
                    e.Handled = true;
                    break;

                case Keys.Right:
                    OnNavigation(NavigationDirection.Forward);
                    e.Handled = true;
                    break;

                case Keys.Up:
                    break;

                default:
                    break;
            }

            // Unhandled keys go to the base list first and then to ShortcutKeyManager, so global
            // shortcuts apply only to keys the list ignores.
            if (!e.Handled)
            {
                base.OnKeyDown(e);

                if (!e.Handled)
                {
                    e.Handled = ShortcutKeyManager.HandleKey(e.KeyCode);
                }
            }
		}

		#endregion
		
		#region Overrides defined by KineticListView

		protected override void OnItemBodyClicked(int index)
		{
			PlaySelected();
		}

		#endregion

		#region public implementation defined by ITracksView

		#region Events

		public event TrackSelectedEvent Select;
		public event NavigationEvent Navigation;

		#endregion

		#region Methods

		/// <summary>
		/// Builds a new list in display order, so later changes to Items do not alter the playlist
		/// already returned.
		/// </summary>
		public TrackList CurrentPlaylist
		{
			get
			{
				TrackList list=new TrackList();

				for (int i=0;i!=Items.Count;i++)
				{
					list.Add(Items[i]);
				}

				return list;
			}
		}

		public Track SelectedTrack
		{
			get
			{
				if (SelectedIndex >= 0 && SelectedIndex < Items.Count)
				{
					return Items[SelectedIndex];
				}

				return null;
			}
			set
			{
				// A track that is not listed gives -1, which clears the selection.
				SelectedIndex=Items.IndexOf(value);
				ScrollItemIntoView(SelectedIndex);
			}
		}

		public string Title
		{
			get
			{
				// The count is always shown, for example "Podcasts (0)".
				return String.Format("Podcasts ({0})",Items.Count);
			}
		}
		
		public MainMenu ViewMenu
		{
			get
			{
				return MenuManager.GetMenu(ViewNames.Tracks);
			}
		}

		/// <summary>
		/// Fills Items with the allowed tracks but does not sort them, choose a selection or build
		/// rows for the base list.
		/// </summary>
		public void Initialize()
		{
			Items.Clear();

			Items.AddRange(
				FeedRepository.GetAllTracks().FindAll(
					IsAllowed));
		}

		public void OnBeforeActivate()
		{

		}

		public void OnAfterDeactivate()
		{

		}
		
		public void OnAfterActivate()
		{
			Focus();
		}

		public void PlaySelected()
		{
			// With nothing selected the device beeps and Select is not raised.
			if (SelectedTrack==null)
			{
				Helpers.Beep();
				return;
			}
			
			if (Select!=null)
			{
				Select(SelectedTrack);
			}
		}

		public void Clear()
		{
			m_FeedFilter=null;
			Items.Clear();

			SelectedIndex = -1;

			RefreshList();
		}

		private delegate void ReloadDelegate();

		public void Reload()
		{
			// Reload is marshalled through MasterForm. It then keeps both the selected track and
			// the scroll position.
			if (MasterForm.InvokeRequired)
			{
				MasterForm.Invoke(new ReloadDelegate(Reload));
				return;
			}

			LoadTracks(SelectedTrack, true);		
            }

		public bool IsShowingFeed(Feed feed)
		{
				// Without a filter, every feed counts as shown.
				return HasFeedFilter() ? m_FeedFilter == feed : true;
		}

		public void ClearFeedFilter()
		{
			SetFeedFilter(null);
		}

		public Feed GetFeedFilter()
		{
			return m_FeedFilter;
		}

		public void SetFeedFilter(Feed feed)
		{
			// Reloads when the filter changes, or when it stays null while the list is empty. That
			// second case lets the first SetFeedFilter(null) fill the category view, which the
			// change test alone would skip.
			if ((m_FeedFilter != feed) || (m_FeedFilter == null && ItemCount == 0))
			{
				m_FeedFilter=feed;
				LoadTracks(null, false);
			}
		}

		public bool HasFeedFilter()
		{
			return m_FeedFilter != null;
		}

		public void SelectNextTrack()
		{
			// Does nothing at the last track. With no selection (-1) and at least one track, it
			// selects the first track.
			if (SelectedIndex < Items.Count - 1)
			{
				SelectedTrack=Items[SelectedIndex+1];
			}
		}

		public void NotifyTrackStatusChanged(Track track)
		{
			// Rebuilds only this track's row without scrolling. UpdateItem skips tracks that are
			// not listed.
			UpdateItem(track, false);
			
		}

		#endregion

		#endregion

		#region Impelementation Detail

		protected void UpdateItem(Track track, bool scrollIntoView)
		{
			int itemIndex = GetItemIndex(track);
			if (itemIndex != -1)
			{
				UpdateItem(BuiltNativeControlItem(track), itemIndex);
				if (scrollIntoView)
				{
					ScrollItemIntoView(itemIndex);
				}
			}

		}

		protected int GetItemIndex(Track track)
		{
			int	index = -1;

			if (Items.Count > 0 && track != null)
			{
				index = Items.IndexOf(track);
			}

			return index;
		}

		protected override void DrawItemBackgroundOn(Gdi g, ListViewItemData item, Rectangle rItem, int nItem, bool isSelected)
		{
			base.DrawItemBackgroundOn(g, item, rItem, nItem, isSelected);

			// For a 200 px row with PercentHighlighted 0.4, the left 80 px get a horizontal
			// gradient. It runs from the row colour (the highlight colour if selected, otherwise
			// the even or odd background) to that colour at 0.75 intensity.
			if (item.PercentHighlighted>0)
			{
				float logicalWidth=rItem.Width;
				
				logicalWidth*=item.PercentHighlighted;

				Rectangle progressRenctangle=new Rectangle(rItem.Left,rItem.Top,(int)System.Math.Floor(logicalWidth),rItem.Height);

				g.GradientFill(progressRenctangle,
					isSelected ? Settings.ItemHighLightColor1 : (nItem % 2 == 0 ? Settings.ListItemBackgroundColorEven : Settings.ListItemBackgroundColorOdd),
					isSelected ? Helpers.ChangeColorIntensity(Settings.ItemHighLightColor1, 0.75) : Helpers.ChangeColorIntensity(nItem % 2 == 0 ? Settings.ListItemBackgroundColorEven : Settings.ListItemBackgroundColorOdd, 0.75),
					Gdi.FillDirection.Horizontal
					);
			}

		}

		protected override List<ListViewItemData> BuildNativeControlItems()
		{
			List<ListViewItemData> itemsToAdd = new List<ListViewItemData>(m_Items.Count);

			foreach (Track track in m_Items)
			{
				itemsToAdd.Add(BuiltNativeControlItem(track));
			}

			return itemsToAdd;
		}

		protected virtual ListViewItemData BuiltNativeControlItem(Track track)
		{
			string group = null;

			// Rows are grouped under the parent feed's name when filtering by feed or when
			// grouping is configured.
			if (HasFeedFilter() || Configuration.GroupByFeedIfShowingCategoryTracks)
			{
				group = track.ParentFeed.Name;
			}

			ListViewItemData item = new ListViewItemData()
			{
				Group = group,
				PrimaryText = track.Name,
				PrimaryImage = null,
				OverlayImage = null,
				SecondaryImage = null,
				PercentHighlighted = track.PlayedAsFraction,
                LeftTrunkatePrimaryText = track.ParentFeed.LeftTruncateLongTrackNames
			};

			// Rows for incomplete downloads get the animated image. With a 16 px viewport on a 64
			// px strip, the offset steps through 16, 32 and 48, and at 64 it wraps to 0.
			if ((track.DownloadStatus == Track.DownloadStatuses.Downloading) || (!track.IsFullyDownloaded))
			{
				item.PrimaryImage = FeedImageList.DownloadingTrackImage;

				m_AnimationFrame.Offset(item.PrimaryImage.ViewportSize.Width, 0);
				if (m_AnimationFrame.X >= item.PrimaryImage.ImageSize.Width)
				{
					m_AnimationFrame.Offset(-item.PrimaryImage.ImageSize.Width, 0);
				}
				item.PrimaryImage.ImageOffset = m_AnimationFrame;
			}
			else if (track.CurrentPlayState == Track.PlayMode.Play)
			{
				item.PrimaryImage = FeedImageList.PlayingTrackImage;
			}
			else
			{
				item.PrimaryImage = track.WillUseInternalPlayer ?
					(track.IsPlayed ? FeedImageList.PlayedTrackImage : FeedImageList.TrackImage) :
					(track.IsPlayed ? FeedImageList.PlayedExternalTrackImage : FeedImageList.ExternalTrackImage);
			}

			// An incomplete track shows its status, percent and total size. When the size is
			// unknown, it shows the status and the downloaded amount.
			if (!track.IsFullyDownloaded)
			{
				if (track.DownloadSize > 0)
				{
					item.SecondaryText = String.Format("{0} {1}% of {2}", track.DownloadStatus, (int)track.DownloadPercent, CoreHelper.GetFileLengthAsString(track.DownloadSize));
				}
				else
				{
					item.SecondaryText = String.Format("{0} {1}", track.DownloadStatus, CoreHelper.GetFileLengthAsString(track.DownloadedPortion));
				}
			}
			else
			{
				// A fully downloaded track shows its date, with its duration added when it is
				// known.
				item.SecondaryText = CoreHelper.FormatDate(track.LastModifiedDate);
				
				if (track.TotalTime > 0)
				{
					item.SecondaryText += ", " + track.TotalTimeAsString;
				}

				// Show the locked overlay only if the track's parent feed is marked as can't be deleted
				if (!track.ParentFeed.CanDeleteTracks)
				{
					item.OverlayImage = FeedImageList.LockedOverlay;
				}
			}

			return item;
		}

		#endregion

	}
}
