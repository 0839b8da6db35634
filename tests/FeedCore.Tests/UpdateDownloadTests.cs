/*
 * Drives the update-and-download manager against the shared loopback server. It checks the events
 * raised, the feed cache, the stored tracks, the update report file and the requests the server
 * saw. A second group writes documents straight into the cache to check RSS and Atom parsing. Each
 * test instance subscribes to the manager's static events in its constructor and unsubscribes in
 * Dispose, and RunBatch blocks until the batch-completed event arrives. The server is static, so
 * its Requests and events carry over between tests; the files served by different tests have
 * distinct names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using symenia.Mobile.EvviDor.FeedCore.RSS.Entities;
using Xunit;

namespace FeedCore.Tests
{
    /// <summary>
    /// Feed update and episode download over HTTP from a server on 127.0.0.1, then the parsing
    /// rules they rest on.
    /// </summary>
    public class UpdateDownloadTests : FeedStoreTestBase, IDisposable
    {
        /// <summary>
        /// Static, so one server on one port is shared by every test in the class.
        /// </summary>
        private static readonly TestHttpServer Server = new TestHttpServer();
        private readonly List<string> m_Events = new List<string>();
        private readonly ManualResetEvent m_BatchDone = new ManualResetEvent(false);

        public UpdateDownloadTests()
        {
            // Clearing the cache keeps documents stored by earlier tests from making a feed look
            // unchanged.
            RssFeedCache.DeleteCacheForAllFeeds();
            // The manager's events are static; without the matching removals in Dispose, handlers
            // of finished test instances would keep receiving them.
            UpdateAndDownloadManager.ProcessingStarted += OnStarted;
            UpdateAndDownloadManager.ProcessingCompleted += OnCompleted;
            UpdateAndDownloadManager.ProcessingCanceled += OnCanceled;
            UpdateAndDownloadManager.UpdateAndDownloadBatchCompleted += OnBatchCompleted;
        }

        public void Dispose()
        {
            UpdateAndDownloadManager.ProcessingStarted -= OnStarted;
            UpdateAndDownloadManager.ProcessingCompleted -= OnCompleted;
            UpdateAndDownloadManager.ProcessingCanceled -= OnCanceled;
            UpdateAndDownloadManager.UpdateAndDownloadBatchCompleted -= OnBatchCompleted;
        }

        #region Update and download jobs
        [Fact]
        public void UpdateFillsCacheAndItemsThenNewEpisodesBecomeTracksOnlyOnce()
        {
            Serve("show.xml", RssDoc("one", "two"));
            Serve("news.atom", "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>News</title><entry><title>N</title>" +
                "<link rel=\"enclosure\" href=\"" + Server.BaseUrl + "three.mp3\"/></entry></feed>");
            WriteAudio(Path.Combine(Server.Root, "three.mp3"), "Episode three", DateTime.Now);
            // The Atom feed asks for ?gzip: the server compresses it only if the client's
            // Accept-Encoding contains gzip.
            FeedList feeds = AddFeeds("Show", Server.BaseUrl + "show.xml", "News", Server.BaseUrl + "news.atom?gzip");
            File.WriteAllText(Path.Combine(feeds[0].FeedPath, "two.mp3"), "stopped");  // resumed; the server sends it whole
            int progress = 0;
            // Counts FeedUpdateProgress events; the handler is removed in finally so it does not
            // outlive the test.
            RssFeedUpdateManager.FeedChangedEvent onProgress = delegate { progress++; };
            RssFeedUpdateManager.FeedUpdateProgress += onProgress;
            try { RunBatch(feeds); }
            finally { RssFeedUpdateManager.FeedUpdateProgress -= onProgress; }

            // The first run expects no completed event between started and batch completed; the
            // second run below expects one.
            Assert.Equal(new[] { "started 2", "batch completed" }, m_Events);
            Assert.True(progress > 0);
            // RssDoc writes "two" dated yesterday before "one" dated two days ago, and the cache
            // is expected to keep that order.
            Assert.Equal(new[] { "two", "one" }, RssFeedCache.LoadFromCache(feeds[0]).Items.ConvertAll(i => i.Title));
            foreach (string episode in new[] { "one", "two", "three" })
            {
                // Episode three belongs to the Atom feed, the others to the RSS feed, so its file
                // is looked up in the second feed's folder.
                Track t = FeedRepository.GetTrackByPath(Path.Combine((episode == "three" ? feeds[1] : feeds[0]).FeedPath, episode + ".mp3"));
                Assert.True(t.IsFullyDownloaded);
                Assert.Equal("Episode " + episode, t.Name);
            }
            // The report is an HTML table; the Atom episode's row ends its first cell with the
            // file name and reports OK.
            Assert.Contains("three.mp3</small></td><td>OK", File.ReadAllText(Configuration.FeedUpdateLogFilePath));

            // again, after the listener deleted episode one: the unchanged feed is not downloaded
            // again, nor are the episodes in the download history
            FeedRepository.DeleteTrack(FeedRepository.GetTrackByPath(Path.Combine(feeds[0].FeedPath, "one.mp3")), true);
            m_Events.Clear();
            RunBatch(feeds);
            Assert.Equal(new[] { "started 2", "completed 2", "batch completed" }, m_Events);
            // Statistics index 0 is the first feed, whose document did not change between runs.
            Assert.True(RssFeedUpdateManager.Statistics[0].DownloadSkipped);
            // Only the first run's request for one.mp3 exists, so the deleted episode was not
            // fetched again.
            Assert.Single(Server.RequestsFor("one.mp3"));
        }

        [Fact]
        public void FeedAnswering404OrUnreachableIsMarkedFailedTheBatchGoesOnAndTheReportSaysSo()
        {
            Serve("good.xml", RssDoc("good"));
            // Failures in order: a text that is not a url, a file the server lacks (404), a port
            // with no listener; the working feed comes last to show the batch goes on.
            FeedList feeds = AddFeeds("Bad", "no url", "Missing", Server.BaseUrl + "missing.xml", "Gone", TestHttpServer.ClosedPortUrl("gone.xml"),
                "Good", Server.BaseUrl + "good.xml");
            RunBatch(feeds);

            // Only the last feed succeeds, and its episode is downloaded into its folder.
            Assert.Equal(new[] { true, true, true, false }, feeds.ConvertAll(f => f.UpdateFailed).ToArray());
            Assert.True(File.Exists(Path.Combine(feeds[3].FeedPath, "good.mp3")));
            string report = File.ReadAllText(Configuration.FeedUpdateLogFilePath);
            Assert.Equal(5, Regex.Matches(report, "<tr><td>").Count);     // four feeds, one episode
            Assert.Matches("Bad<br/><small>no url</small></td><td>Failed: ", report);
            // The failure text for the missing feed must mention the 404 status.
            Assert.Matches("Missing<br/><small>[^<]*</small></td><td>Failed: [^<]*404", report);
            Assert.Matches("Gone<br/><small>[^<]*</small></td><td>Failed: ", report);
            Assert.Matches("Good<br/><small>[^<]*</small></td><td>OK", report);
        }

        [Fact]
        public void UnchangedAndMissingFeedsLeaveNoConnectionTaken()
        {
            Serve("a.xml", RssDoc("a1"));
            Serve("b.xml", RssDoc("b1"));
            Serve("c.xml", RssDoc("c1"));
            FeedList feeds = AddFeeds("A", Server.BaseUrl + "a.xml", "B", Server.BaseUrl + "b.xml", "C", Server.BaseUrl + "c.xml",
                "Missing", Server.BaseUrl + "none.xml");
            RunBatch(feeds);

            // Again: three feeds not modified and one 404; each request reaches the server at once.
            DateTime start = DateTime.Now;
            RunBatch(feeds);
            Assert.True((DateTime.Now - start).TotalSeconds < 10, "requests waited for a free connection");
            // Index 2 is feed C, whose document did not change between runs.
            Assert.True(RssFeedUpdateManager.Statistics[2].DownloadSkipped);
        }

        [Fact]
        public void FeedWhoseDocumentIsOpmlRaisesEncounteredOpmlFeedExceptionForItsCaller()
        {
            // The outline points at an .invalid host, a name reserved never to resolve, so nothing
            // in it can be fetched.
            Serve("list.opml", "<?xml version=\"1.0\"?><opml version=\"1.1\"><body><outline text=\"S\" xmlUrl=\"http://h.invalid/s.xml\"/></body></opml>");
            FeedList feeds = AddFeeds("List", Server.BaseUrl + "list.opml");
            RunBatch(feeds);

            // The OPML document is stored without the update failing; the exception comes only
            // when the cache is loaded.
            Assert.False(feeds[0].UpdateFailed);
            Assert.Throws<CoreHelper.EncounteredOpmlFeedException>(() => RssFeedCache.LoadFromCache(feeds[0]));
        }

        [Fact]
        public void TerminateAllStopsTheRunningBatchAndRaisesCanceled()
        {
            Serve("slow.xml", RssDoc("late"));
            Serve("after.xml", RssDoc("later"));
            FeedList feeds = AddFeeds("Slow", Server.BaseUrl + "slow.xml", "After", Server.BaseUrl + "after.xml");
            // The server's events are shared across tests; resetting them makes slow.xml wait
            // again and makes the wait below see only this test's request.
            Server.SlowRelease.Reset();
            Server.SlowRequested.Reset();
            UpdateAndDownloadManager.StartUpdateDownload(feeds);
            // TerminateAll must run while the first feed's request is held at the server.
            Assert.True(Server.SlowRequested.WaitOne(10000));

            UpdateAndDownloadManager.TerminateAll();
            // Releases the held server thread, which would otherwise wait its full 10 seconds.
            Server.SlowRelease.Set();
            // IsWorking must already be false, and the canceled event already raised, when
            // TerminateAll returns.
            Assert.False(UpdateAndDownloadManager.IsWorking);
            Assert.Equal(new[] { "started 2", "canceled 2" }, m_Events);
            // Waits up to 5 seconds (100 × 50 ms) for the updater to stop, then 200 ms more, so
            // any late request would be recorded before the checks.
            for (int i = 0; i < 100 && RssFeedUpdateManager.IsUpdating; i++)
                Thread.Sleep(50);
            Thread.Sleep(200);
            // Neither the second feed nor the held feed's episode may be requested after
            // cancellation.
            Assert.Empty(Server.RequestsFor("after.xml"));
            Assert.Empty(Server.RequestsFor("late.mp3"));
            Assert.Matches("Slow<br/><small>[^<]*</small></td><td>Canceled", File.ReadAllText(Configuration.FeedUpdateLogFilePath));
        }

        [Fact]
        public void FeedWithUserNameAndPasswordSendsThem()
        {
            // The document and its episode (member.mp3) both live under private/, so both need
            // credentials.
            Serve("private/club.xml", RssDoc("private/member"));
            // The same feed twice: once with credentials and ?deflate, once without credentials,
            // which the server answers with 401.
            FeedList feeds = AddFeeds("Club", Server.BaseUrl + "private/club.xml?deflate", "Stranger", Server.BaseUrl + "private/club.xml");
            feeds[0].UserName = "user";
            feeds[0].Password = "secret";
            RunBatch(feeds);

            Assert.False(feeds[0].UpdateFailed);
            Assert.True(feeds[1].UpdateFailed);
            Assert.Equal("member", RssFeedCache.LoadFromCache(feeds[0]).Items[0].Title);
            Assert.True(File.Exists(Path.Combine(feeds[0].FeedPath, "member.mp3")));
            // The episode request carried a Basic header too, so credentials go with downloads as
            // well as with the feed.
            Assert.Contains("/private/member.mp3 Basic dXNlcjpzZWNyZXQ=", Server.Requests);
        }
        #endregion

        #region Parsing rules
        [Fact]
        public void RssItemsGetUtcDatesEnclosuresInTheFeedFolderAndStableIds()
        {
            // The .invalid url is never fetched; Parse puts the document in the cache directly.
            Feed feed = AddFeeds("Rules", "http://h.invalid/rules.xml")[0];
            RssFeed rss = Parse(feed, "<rss version=\"2.0\"><channel><title>Rules</title><image><url>http://h.invalid/logo.png</url><title>x</title></image>" +
                "<lastBuildDate>Sun, 03 May 2020 00:00:00 GMT</lastBuildDate><pubDate>Sat, 02 May 2020 00:00:00 GMT</pubDate>" +
                "<item><title>A</title><link>http://h.invalid/a</link><pubDate>Fri, 01 May 2020 10:00:00 +0200</pubDate>" +
                "<enclosure url=\"http://h.invalid/m/a%201.mp3\" length=\"1234\" type=\"audio/mpeg\"/></item>" +
                "<item><title>B</title><pubDate>1 May 2020 10:00 EST</pubDate></item></channel></rss>");

            Assert.Equal("http://h.invalid/logo.png", rss.FeedImageLink);
            // The channel's pubDate (2 May) is used, not lastBuildDate (3 May).
            Assert.Equal(new DateTime(2020, 5, 2), rss.PubDate);
            RssFeedItem a = rss.Items[0], b = rss.Items[1];
            // 10:00 at +0200 is 08:00 UTC.
            Assert.Equal(new DateTime(2020, 5, 1, 8, 0, 0), a.PubDate);
            // A date with no weekday and no seconds still parses; 10:00 EST (UTC-5) is 15:00 UTC.
            Assert.Equal(new DateTime(2020, 5, 1, 15, 0, 0), b.PubDate);
            Assert.Equal(1234, a.Enclosure.Length);
            // The enclosure is saved in the feed's folder under the url's file name, with %20
            // turned into a space.
            Assert.Equal(Path.Combine(feed.FeedPath, "a 1.mp3"), a.Enclosure.LocalFileName);
            Assert.Null(b.Enclosure);
            Assert.NotEqual(a.ItemID, b.ItemID);
            // Reloading gives the same ItemID, so ids do not change from one load to the next.
            Assert.Equal(a.ItemID, RssFeedCache.LoadFromCache(feed).Items[0].ItemID);
        }

        [Fact]
        public void AtomEntriesGetPublishedDatesAlternateLinksAndEnclosureLinks()
        {
            Feed feed = AddFeeds("Atom", "http://h.invalid/atom.xml")[0];
            RssFeed atom = Parse(feed, "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Atom</title><subtitle>Sub</subtitle>" +
                "<link rel=\"self\" href=\"http://h.invalid/self\"/><link href=\"http://h.invalid/\"/><updated>2020-05-03T00:00:00Z</updated>" +
                "<entry><title>E</title><link rel=\"alternate\" href=\"http://h.invalid/e\"/><published>2020-05-01T10:00:00+02:00</published>" +
                "<link rel=\"enclosure\" href=\"http://h.invalid/e.mp3\" length=\"99\" type=\"audio/mpeg\"/></entry></feed>");

            // The link with no rel is taken, not the rel="self" one.
            Assert.Equal("http://h.invalid/", atom.Link);
            Assert.Equal("Sub", atom.Description);
            // The feed date comes from the updated element.
            Assert.Equal(new DateTime(2020, 5, 3), atom.PubDate);
            RssFeedItem e = atom.Items[0];
            // 10:00 at +02:00 is 08:00 UTC.
            Assert.Equal(new DateTime(2020, 5, 1, 8, 0, 0), e.PubDate);
            Assert.Equal("http://h.invalid/e", e.Link);
            Assert.Equal("http://h.invalid/e.mp3", e.Enclosure.Url);
            Assert.Equal(99, e.Enclosure.Length);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Events come from worker threads, so the list is locked.
        /// </summary>
        private void OnStarted(int n) { lock (m_Events) m_Events.Add("started " + n); }
        private void OnCompleted(int n) { lock (m_Events) m_Events.Add("completed " + n); }
        private void OnCanceled(int n) { lock (m_Events) m_Events.Add("canceled " + n); }
        /// <summary>
        /// Setting m_BatchDone ends the wait in RunBatch.
        /// </summary>
        private void OnBatchCompleted() { lock (m_Events) m_Events.Add("batch completed"); m_BatchDone.Set(); }

        private void RunBatch(FeedList feeds)
        {
            // Reset first, so a signal left from an earlier batch does not end the wait at once;
            // the wait gives up after 30 seconds.
            m_BatchDone.Reset();
            UpdateAndDownloadManager.StartUpdateDownload(feeds);
            Assert.True(m_BatchDone.WaitOne(30000), "the batch did not complete");
        }

        /// <summary>Adds feeds (name, url pairs), each with its own folder, as the store holds them.</summary>
        private static FeedList AddFeeds(params string[] nameAndUrl)
        {
            List<Guid> ids = new List<Guid>();
            // The count must be even: nameAndUrl[i + 1] is read for each name.
            for (int i = 0; i < nameAndUrl.Length; i += 2)
                ids.Add(AddFeed(nameAndUrl[i], MakeFolder(nameAndUrl[i]), nameAndUrl[i + 1]).ID);
            FeedList feeds = new FeedList();
            // The ids are collected first and the feeds read back only after every feed is added.
            foreach (Guid id in ids)
                feeds.Add(FeedRepository.GetFeedById(id));
            return feeds;
        }

        private static void Serve(string path, string text)
        {
            // Paths are relative to the server root; private/... works because the server created
            // that folder.
            File.WriteAllText(Path.Combine(Server.Root, path), text);
        }

        /// <summary>An RSS feed with one item a day per episode (recent, newest first), and the episodes' audio files.</summary>
        private static string RssDoc(params string[] episodes)
        {
            StringBuilder doc = new StringBuilder("<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Feed</title>");
            // Items are written from the last episode back, each dated i - Length days before
            // today in UTC: for ("one", "two"), "two" gets yesterday and comes first, "one" gets
            // two days ago.
            for (int i = episodes.Length - 1; i >= 0; i--)
            {
                // GetFileName drops a folder part, so "private/member" is titled "member" while
                // its url keeps private/.
                string name = Path.GetFileName(episodes[i]);
                doc.AppendFormat("<item><title>{0}</title><pubDate>{1:R}</pubDate><enclosure url=\"{2}{3}.mp3\" length=\"1\" type=\"audio/mpeg\"/></item>",
                    name, DateTime.UtcNow.Date.AddDays(i - episodes.Length), Server.BaseUrl, episodes[i]);
                // The episode's audio goes into the server root under the url's path, named
                // "Episode " plus the title, which the track-name checks compare against.
                WriteAudio(Path.Combine(Server.Root, episodes[i] + ".mp3"), "Episode " + name, DateTime.Now);
            }
            return doc.Append("</channel></rss>").ToString();
        }

        private static RssFeed Parse(Feed feed, string document)
        {
            // Writes the document where a download would leave it, then promotes it, so parsing
            // runs without HTTP.
            File.WriteAllText(RssFeedCache.GetFeedTempPath(feed.FeedUri), document);
            RssFeedCache.CopyTempToPrimaryForFeed(feed);
            return RssFeedCache.LoadFromCache(feed);
        }
        #endregion
    }
}
