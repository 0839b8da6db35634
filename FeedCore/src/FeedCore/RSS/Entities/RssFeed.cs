/*
 * Holds one RSS channel's metadata and its list of items, and answers questions about the media
 * attached to those items. IsOld compares the time since LastRetrievalDate with the channel's Ttl.
 * The GetDownloadableEnclosures overloads and GetEnclosureByUrl scan Items in list order and skip
 * any item without an enclosure.
 */
using System;
using System.Text;
using System.Collections.Generic;

using symenia.Mobile.EvviDor.FeedCore.Helpers;

namespace symenia.Mobile.EvviDor.FeedCore.RSS.Entities
{
  /// <summary>
  /// Summary description for RssFeed
  /// </summary>
  public class RssFeed
  {
    private string m_description;
    private List<RssFeedItem> m_items;
    private DateTime m_lastRetrievalDate;
    private string m_link;
    private string m_title;
    private int? m_ttl;
    private DateTime? m_pubDate = null;
    private Encoding m_FeedEncoding = Encoding.UTF8;
    private Guid m_FeedID = Guid.Empty;
    private string m_FeedImageLink;
    /// <summary>
    /// A new feed has empty text fields, no publication date or Ttl, and an empty item list, so
    /// callers can add items without a null check. LastRetrievalDate is left at DateTime's minimum
    /// value.
    /// </summary>
    public RssFeed()
    {
      m_title = String.Empty;
      m_link = String.Empty;
      m_description = String.Empty;
      m_pubDate = null;
      m_items = new List<RssFeedItem>();
      m_ttl = null;
    }

    public List<RssFeedItem> Items
    {
      get { return m_items; }
    }

    public String Title
    {
      get { return m_title; }
      set { m_title = value; }
    }

    public String Link
    {
      get { return m_link; }
      set { m_link = value; }
    }

    public String Description
    {
      get { return m_description; }
      set { m_description = value; }
    }

    public DateTime? PubDate
    {
      get { return m_pubDate; }
      set { m_pubDate = value; }
    }
    /// <summary>
    /// ID of the Feed this channel belongs to.
    /// </summary>
    public Guid FeedID
    {
      get { return m_FeedID; }
      set { m_FeedID = value; }
    }

    public String FeedImageLink
    {
      get { return m_FeedImageLink; }
      set { m_FeedImageLink = value; }
    }

    public int? Ttl
    {
      get { return m_ttl; }
      set { m_ttl = value; }
    }

    public DateTime LastRetrievalDate
    {
      get { return m_lastRetrievalDate; }
      set { m_lastRetrievalDate = value; }
    }

    public bool IsOld
    {
      get
      {
        // Ttl is counted in minutes, and without one a feed is old after 1440 minutes. For
        // example, a Ttl of 60 with the last retrieval 90 minutes ago gives true. A feed whose
        // LastRetrievalDate was never set keeps DateTime's minimum value and so always reads as
        // old.
        int minitues = Ttl.HasValue ? (int)Ttl : (24 * 60); //default cahce is 24 hours
        TimeSpan diff = DateTime.Now - LastRetrievalDate;

        return diff.TotalMinutes > minitues;
      }

    }
    public List<RssEnclosure> GetDownloadableEnclosures()
    {
      List<RssEnclosure> dowloadList = new List<RssEnclosure>();
      foreach (RssFeedItem rssItem in this.Items)
      {
        // An enclosure qualifies only if it has not been downloaded and is not already in the
        // download history.
        if (rssItem.Enclosure != null && !rssItem.Enclosure.Downloaded && !rssItem.Enclosure.EnclosureInHistory)
          dowloadList.Add(rssItem.Enclosure);
        
      }

      return dowloadList;
    }

    public List<RssEnclosure> GetDownloadableEnclosures(int recentX)
    {
      List<RssEnclosure> dowloadList = new List<RssEnclosure>();

      // recentX limits the scan to the first recentX items that have an enclosure, whether or not
      // each one qualifies. For example, recentX 3 with the second enclosure already downloaded
      // returns at most two enclosures. Zero or a negative value returns an empty list.
      if (recentX <= 0)
        return dowloadList;

      foreach (RssFeedItem rssItem in this.Items)
      {
        if (rssItem.Enclosure != null)
        {
          if (!rssItem.Enclosure.Downloaded && !rssItem.Enclosure.EnclosureInHistory)
            dowloadList.Add(rssItem.Enclosure);

          // Only items that have an enclosure use up the count. Items without one are passed over
          // without decrementing.
          if (--recentX == 0)
            break;  
        }
      }

      return dowloadList;
    }

    /// <summary>
    /// The item with the given ItemID; null if none.
    /// </summary>
    public RssFeedItem GetItemById(int id)
    {
      return m_items.Find(delegate(RssFeedItem item) { return item.ItemID == id; });
    }

    /// <summary>
    /// Sets the owner Feed's HasUnreadItems from the read state of the items.
    /// </summary>
    public void SyncOwnerFeedReadStatus()
    {
      Feed owner = FeedRepository.GetFeedById(FeedID);
      if (owner != null)
        owner.HasUnreadItems = m_items.Exists(delegate(RssFeedItem item) { return !item.Read; });
    }

    /// <summary>
    /// Marks every item as read.
    /// </summary>
    public void SetAllItemsAsRead()
    {
      ItemReadHistory.AddAllItems(this);
      SyncOwnerFeedReadStatus();

      // The items of a "what is new" feed are read in the feeds they come from.
      List<Guid> synced = new List<Guid>();
      foreach (RssFeedItem item in m_items)
      {
        Feed origin = FeedRepository.GetFeedById(item.OriginatingFeedID);
        if (origin != null && item.OriginatingFeedID != FeedID && !synced.Contains(origin.ID))
        {
          synced.Add(origin.ID);
          RssFeedCache.SyncFeedReadStatus(origin);
        }
      }
    }

    public RssEnclosure GetEnclosureByUrl(string enclUrl)
    {
      //I hate all this checking for null!

      string decodedUrl;
      string decodedFind;
      foreach (RssFeedItem rssItem in this.Items)
      {
        if (rssItem.Enclosure != null)
        {
          // Both URLs are URL-decoded and then compared case-insensitively with the invariant
          // culture, so "a%20b" matches "A B". The method returns the first matching enclosure, or
          // null if none matches.
          decodedUrl = HttpUtility.UrlDecode(rssItem.Enclosure.Url);
          decodedFind = HttpUtility.UrlDecode(enclUrl);
          if (rssItem.Enclosure != null && String.Compare(decodedUrl, decodedFind, StringComparison.InvariantCultureIgnoreCase) == 0)
            return rssItem.Enclosure;
        }
      }
      return null;
    }

  }
}
