/*
 * Defines what a feed-list view must offer: a root feed with one selected feed set together
 * through SetRootFeed, stepping to the next, next unread or previous feed, reloading or clearing,
 * status updates for a single feed, and events for selection, navigation, back and long press.
 */
using System;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.Objects;
using static symenia.Mobile.EvviDor.Objects.Helpers;
using symenia.Mobile.EvviDor.Properties;
using symenia.Mobile.EvviDor.Transitions;
using symenia.Mobile.EvviDor.UiCore;
using Microsoft.WindowsCE.Forms;

namespace symenia.Mobile.EvviDor.Controls
{
	internal interface IFeedsView : IView
	{
		Feed SelectedFeed { get;set; }
		Feed Feed {get;}
		void SetRootFeed(Feed root, Feed selected);
		event FeedSelectedEvent Select;
		event NavigationEvent Navigation;
		event EventHandler BackClick;
		event EventHandler SelectedIndexChanged;
		event EventHandler ReturnLongPress;
		void Clear();
		void Reload();
    Feed GetNextUnreadFeed();
    Feed GetNextFeed();
    Feed GetPreviousFeed();
    void NotifyFeedStatusChanged(Feed feed);
	}
}
