/*
 * Delegate types for feed update notifications, with or without an exception.
 */
using System;

namespace symenia.Mobile.EvviDor.FeedCore.RSS
{
    public delegate void FeedUpdateErrorEvent(Feed aFeed, Exception ex);

    public delegate void FeedUpdateEvent(Feed aFeed);
}
