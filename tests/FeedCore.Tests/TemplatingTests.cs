/*
 * Builds the feed content view's pages from the templates in the install folder, then checks what
 * is on them and the links the view acts on. Each test caches a hand-made RSS document for a feed
 * with CacheFeed, which writes it to the feed's temporary cache path, copies it to the primary one
 * and loads it back as an RssFeed. Build and Pages write through BuildRssView to FeedPage.htm in
 * the download root, with later pages numbered FeedPage1.htm and on. Links pulls every
 * double-quoted href out of the result. Read flags set on a loaded RssFeed are checked against the
 * cache and against the owning feed's unread flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using symenia.Mobile.EvviDor.FeedCore.RSS.Aggregators;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;
using Xunit;

namespace FeedCore.Tests
{
    /// <summary>
    /// The pages of the feed content view, built from the templates in the install folder for a
    /// feed cached by the test, and the links on them that the view acts on.
    /// </summary>
    public class TemplatingTests : FeedStoreTestBase
    {
        /// <summary>
        /// The first page; the engine writes any further pages beside it under the names PageName
        /// gives.
        /// </summary>
        static readonly string PagePath = Path.Combine(DownloadRoot, "FeedPage.htm");

        #region Jobs
        [Fact]
        public void PageListsItemsWithReadStateAndEnclosureLinksThatDecodeToTheEnclosure()
        {
            // ep1.mp3 already in the feed folder makes the first item's enclosure count as
            // downloaded.
            Feed feed = AddFeed("Casts", MakeFolder("Casts", "ep1.mp3"), "http://h.invalid/casts.xml");
            // The second enclosure URL has a space and is never downloaded; the third item has no
            // enclosure.
            RssFeed rss = CacheFeed(feed, Item("Downloaded one", "http://h.invalid/m/ep1.mp3", "<p>first text</p>"),
                Item("Fresh one", "http://h.invalid/m/ep 2.mp3", "second text"), Item("Plain one", null, "third text"));
            // Marking one item read is what brings a "Mark unread" link onto the page.
            rss.Items[1].Read = true;

            string html = Build(rss, feed, 60, false);
            foreach (RssFeedItem item in rss.Items)
            {
                Assert.Contains(item.Title, html);
                // The description is compared as loaded, so the first item's markup must appear on
                // the page unchanged.
                Assert.Contains(item.Description, html);
                // Dates are shown in CoreHelper's format.
                Assert.Contains(CoreHelper.FormatDateTime(item.PubDate), html);
            }
            Assert.Contains("Mark unread", html);

            List<string> links = Links(html);
            RssEnclosure fresh = rss.Items[1].Enclosure;
            string download = links.Find(RssTemplatingEngine.IsDownloadEncodedEnclosureUrl);
            string stream = links.Find(RssTemplatingEngine.IsStreamEncodedEnclosureUrl);
            // The download and stream links each decode back to a URL that finds the same
            // enclosure object in the feed.
            Assert.Same(fresh, rss.GetEnclosureByUrl(RssTemplatingEngine.DecodeDownloadEnclosureUrl(new Uri(download).OriginalString)));
            Assert.Same(fresh, rss.GetEnclosureByUrl(RssTemplatingEngine.DecodeStreamEnclosureUrl(new Uri(stream).OriginalString)));
            Assert.Equal(1, links.FindAll(RssTemplatingEngine.IsDownloadEncodedEnclosureUrl).Count);  // the downloaded one plays instead

            // The play link is the only file link without a query, and its local path is the
            // downloaded track's path.
            Uri play = new Uri(links.Find(l => l.StartsWith(Uri.UriSchemeFile) && !l.Contains("?")));
            Assert.Equal(rss.Items[0].Enclosure.LocalFileName, FeedRepository.GetTrackByPath(play.LocalPath).TrackPath);
            // The delete link is that play link followed by a query ending in DeleteTrack.
            Assert.Contains(play.OriginalString + "?", links.Find(l => l.EndsWith("DeleteTrack")));

            string toggle = links.Find(l => l.Contains("ToggleReadStatusFor"));
            // The number after "ToggleReadStatusFor" is the item ID, and it finds the first item.
            int id = int.Parse(toggle.Substring(toggle.IndexOf("ToggleReadStatusFor") + "ToggleReadStatusFor".Length));
            Assert.Same(rss.Items[0], rss.GetItemById(id));
        }

        [Fact]
        public void LongFeedIsSplitIntoLinkedPagesAndHideReadLeavesReadItemsOut()
        {
            Feed feed = AddFeed("Long", null, "http://h.invalid/long.xml");
            string[] items = new string[30];
            for (int i = 0; i < items.Length; i++)
                items[i] = Item("Entry " + i + ".", null, new string('x', 900));
            // Thirty items of 900 characters each, so a page size of 8 cannot hold them on one
            // page.
            RssFeed rss = CacheFeed(feed, items);

            List<string> pages = Pages(rss, feed, 8, false);
            Assert.True(pages.Count > 2);
            for (int i = 0; i < items.Length; i++)
                Assert.Single(pages.FindAll(p => p.Contains("Entry " + i + ".")));
            for (int p = 0; p < pages.Count; p++)
            {
                // the links are relative to the page and stay pages the view shows (prefix and end)
                Assert.Equal(p < pages.Count - 1, IsPageLink(pages[p], p + 1));
                // Page p links back to p - 1 only when it is not the first page; the line above
                // checks the forward link on every page but the last.
                Assert.Equal(p > 0, IsPageLink(pages[p], p - 1));
            }

            for (int i = 0; i < items.Length; i += 2)
                rss.Items[i].Read = true;
            string shown = string.Join("", Pages(rss, feed, 60, true).ToArray());
            for (int i = 0; i < items.Length; i++)
                Assert.Equal(i % 2 == 1, shown.Contains("Entry " + i + "."));
            // While read items are hidden, the ShowAllReadItems link sits in a "block" element;
            // when all items are shown, it sits in a "hidden" one.
            Assert.Matches("class=\"block\"><a href=\"\\w*ShowAllReadItems\"", shown);
            Assert.Matches("class=\"hidden\"><a href=\"\\w*ShowAllReadItems\"", Build(rss, feed, 60, false));
        }

        [Fact]
        public void NoCacheAndLoadErrorPagesCarryFeedNameAndMessage()
        {
            // With no cached feed, the page written names the feed.
            Assert.True(RssTemplatingEngine.TransformNoCachedFeedInfo("Morning News", PagePath));
            Assert.Contains("Morning News", File.ReadAllText(PagePath));

            Assert.True(RssTemplatingEngine.TransformFeedLoadError("Morning News", "Bad gateway", PagePath));
            string page = File.ReadAllText(PagePath);
            Assert.Contains("Morning News", page);
            Assert.Contains("Bad gateway", page);
            // The formatter returns the same text that the transform writes to the file.
            Assert.Equal(page, RssTemplatingEngine.FormatFeedLoadError("Morning News", "Bad gateway"));

            // Writing into a folder that does not exist gives false.
            Assert.False(RssTemplatingEngine.TransformFeedLoadError("Morning News", "Bad gateway", Path.Combine(DownloadRoot, "missing", "x.htm")));
        }

        [Fact]
        public void TtsViewWritesTheTextFormAndTheRssViewStaysHtml()
        {
            Feed feed = AddFeed("Talk", null, "http://h.invalid/talk.xml");
            RssFeed rss = CacheFeed(feed, Item("Spoken title", null, "<p>Spoken <b>text</b></p>"), Item("Long", null, new string('x', 2000)));

            // A page size of 1 splits this feed over more than one page, which the TTS view must
            // carry over as parts.
            Assert.True(Pages(rss, feed, 1, false).Count > 1);
            string tts = Path.Combine(DownloadRoot, "tts.txt");
            RssTemplatingEngine.BuildTTSView(tts, rss, feed, 1, false);
            // The second part goes into tts1.txt beside the given tts.txt.
            string text = File.ReadAllText(tts) + File.ReadAllText(Path.Combine(DownloadRoot, "tts1.txt"));
            Assert.Contains("Spoken title", text);
            Assert.Contains("Spoken text", text);
            Assert.Contains("Continued in the next part.", text);
            Assert.Contains("Continued from the previous part.", text);
            // With no "<" anywhere, the tags are stripped and the words of the bold run join the
            // spoken text.
            Assert.DoesNotContain("<", text);

            // The RSS view of the same feed keeps the description's HTML as it stands.
            Assert.Contains("<p>Spoken <b>text</b></p>", Build(rss, feed, 60, false));
        }

        [Fact]
        public void WhatIsNewListsTheUnreadItemsOfItsCategoryFeedsPointingBackToThem()
        {
            Feed a = AddFeed("A", null, "http://h.invalid/a.xml");
            Feed b = AddFeed("B", null, "http://h.invalid/b.xml");
            RssFeed rssA = CacheFeed(a, Item("A new", null, "a1"), Item("A seen", null, "a2"));
            CacheFeed(b, Item("B new", "http://h.invalid/m/b.mp3", "b1"));
            rssA.Items[1].Read = true;
            // The aggregate feed's URL is built from a CategoryAggregate over all feeds.
            Feed news = AddFeed("What is new", null, new CategoryAggregate(CategoryManager.AllFeeds).ToUrl().ToString());

            RssFeed whatIsNew = null;
            for (int run = 0; run < 2; run++)  // the second run must not take in the first one's content
            {
                // Generates into the temporary cache, then copies to primary and loads, as for a
                // plain feed. Both runs must give only the two unread items, without the read "A
                // seen".
                AggregateFeedmanager.GenerateContent(news);
                RssFeedCache.CopyTempToPrimaryForFeed(news);
                whatIsNew = RssFeedCache.LoadFromCache(news);
                Assert.Equal(2, whatIsNew.Items.Count);
            }
            // Each aggregated item keeps the ID of the feed it came from.
            Assert.Equal(a.ID, whatIsNew.Items.Find(i => i.Title == "A new").OriginatingFeedID);
            Assert.Equal(b.ID, whatIsNew.Items.Find(i => i.Title == "B new").OriginatingFeedID);

            string html = Build(whatIsNew, news, 60, false);
            Assert.Contains("A new", html);
            Assert.DoesNotContain("A seen", html);
            // The ShowPreviousFeed link is on the page but inside the "hidden" class.
            Assert.Matches("class=\"hidden\"><a href=\"\\w*ShowPreviousFeed\"", html);

            // Marking the aggregate read reaches back to each source: B's cached item becomes
            // read, and neither source feed has unread items left.
            whatIsNew.SetAllItemsAsRead();
            Assert.True(RssFeedCache.LoadFromCache(b).Items[0].Read);
            Assert.False(FeedRepository.GetFeedById(a.ID).HasUnreadItems);
            Assert.False(FeedRepository.GetFeedById(b.ID).HasUnreadItems);
        }
        #endregion

        #region Read state
        [Fact]
        public void ReadStateIsKeptPerFeedAndSyncsTheFeedsUnreadFlag()
        {
            Feed feed = AddFeed("State", null, "http://h.invalid/state.xml");
            RssFeed rss = CacheFeed(feed, Item("One", null, "1"), Item("Two", null, "2"));
            // Sets the owning feed's unread flag from the items; with two unread items it is true.
            rss.SyncOwnerFeedReadStatus();
            Assert.True(feed.HasUnreadItems);

            rss.Items[0].Read = true;
            // Setting Read writes through to the cache, as a fresh load shows, while the one
            // unread item left keeps the flag up.
            Assert.True(RssFeedCache.LoadFromCache(feed).Items[0].Read);
            Assert.True(feed.HasUnreadItems);
            rss.SetAllItemsAsRead();
            Assert.False(feed.HasUnreadItems);
            // Clearing one item's flag through GetItemById raises the feed's flag again.
            rss.GetItemById(rss.Items[1].ItemID.Value).Read = false;
            Assert.True(feed.HasUnreadItems);
            // No item has the ID 0, so the lookup gives null.
            Assert.Null(rss.GetItemById(0));
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Shared by all tests in the process, so every Item call gets a publish date one day
        /// before the previous one, counting back from a fixed start.
        /// </summary>
        static int m_Day;

        /// <summary>An RSS item element; each one a day older than the one before.</summary>
        static string Item(string title, string enclosureUrl, string description)
        {
            // The title is escaped into the link, the date uses the RFC 1123 "r" format, and the
            // description is XML-escaped so its markup travels as text in the feed.
            return "<item><title>" + title + "</title><link>http://h.invalid/" + Uri.EscapeDataString(title) + "</link>" +
                "<pubDate>" + new DateTime(2020, 1, 1).AddDays(-(m_Day++)).ToString("r") + "</pubDate>" +
                "<description>" + System.Security.SecurityElement.Escape(description) + "</description>" +
                (enclosureUrl == null ? "" : "<enclosure url=\"" + enclosureUrl + "\" length=\"2048\" type=\"audio/mpeg\"/>") + "</item>";
        }

        /// <summary>Caches an RSS document of the items for the feed, as an update does, and loads it.</summary>
        static RssFeed CacheFeed(Feed feed, params string[] items)
        {
            // Loading reads the primary cache, so the document must be copied there from the
            // temporary path before LoadFromCache.
            File.WriteAllText(RssFeedCache.GetFeedTempPath(feed.FeedUri),
                "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>" + feed.Name + " channel</title><link>http://h.invalid/</link>" +
                "<description>About " + feed.Name + "</description>" + string.Join("", items) + "</channel></rss>", Encoding.UTF8);
            RssFeedCache.CopyTempToPrimaryForFeed(feed);
            return RssFeedCache.LoadFromCache(feed);
        }

        static string Build(RssFeed rss, Feed feed, int pageSize, bool hideRead)
        {
            RssTemplatingEngine.BuildRssView(PagePath, rss, feed, pageSize, hideRead);
            return File.ReadAllText(PagePath);
        }

        static string PageName(int page)
        {
            // 0 gives FeedPage.htm, 2 gives FeedPage2.htm.
            return "FeedPage" + (page == 0 ? "" : page.ToString()) + ".htm";
        }

        /// <summary>The pages written, following each page's next link.</summary>
        static List<string> Pages(RssFeed rss, Feed feed, int pageSize, bool hideRead)
        {
            // Pages from earlier builds are deleted first, so following links cannot reach a stale
            // page.
            foreach (string old in Directory.GetFiles(DownloadRoot, "FeedPage*.htm"))
                File.Delete(old);
            RssTemplatingEngine.BuildRssView(PagePath, rss, feed, pageSize, hideRead);
            List<string> pages = new List<string>();
            // Keeps reading pages as long as the last one read links to the next number.
            for (string file = PagePath; file != null; )
            {
                pages.Add(File.ReadAllText(file));
                string next = Path.Combine(DownloadRoot, PageName(pages.Count));
                file = IsPageLink(pages[pages.Count - 1], pages.Count) ? next : null;
            }
            return pages;
        }

        /// <summary>Whether the page links to the given page, with the ending the view lets through.</summary>
        static bool IsPageLink(string html, int page)
        {
            // A page link starts with the page's file name and a query, and ends in "Page".
            return Links(html).Exists(l => l.StartsWith(PageName(page) + "?") && l.EndsWith("Page"));
        }

        static List<string> Links(string html)
        {
            List<string> links = new List<string>();
            // Takes each double-quoted href value in order; single-quoted or unquoted values are
            // not picked up.
            foreach (Match m in Regex.Matches(html, "href=\"([^\"]*)\""))
                links.Add(m.Groups[1].Value);
            return links;
        }
        #endregion
    }
}
