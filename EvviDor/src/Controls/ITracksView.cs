/*
 * Contract for a track list view: selecting and playing tracks, reloading, an optional feed
 * filter, and the NavigationEvent type that FeedsView also raises.
 */
using System;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using static symenia.Mobile.EvviDor.Objects.Helpers;

namespace symenia.Mobile.EvviDor.Controls
{
	internal interface ITracksView
	{
		TrackList CurrentPlaylist { get; }
		event EventHandler BackClick;
		event TrackSelectedEvent Select;
		event NavigationEvent Navigation;
		Track SelectedTrack {get;set;}
		void PlaySelected();
		void Clear();
		void Reload();
		bool IsShowingFeed(Feed feed);
		void ClearFeedFilter();
		Feed GetFeedFilter();
		void SetFeedFilter(Feed feed);
		bool HasFeedFilter();
    	void SelectNextTrack();
    	void NotifyTrackStatusChanged(Track track);
	}
}
