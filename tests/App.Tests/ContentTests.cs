/*
 * Tests of the feed content view, run against the single app that AppFixture starts and shares
 * through the "App" collection. Each test adds feeds whose documents Served provides and opens one
 * with CommandManager on the UI thread. It then polls with WaitFor until the view has written its
 * page file and parsed a feed, and asserts on that file as read from disk. Links are picked out of
 * the page text by a regular expression and handed to the view's protected OnNavigating through
 * reflection, so the view's own handler decides whether to act on a link or leave it to the
 * browser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.Controls;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using symenia.Mobile.EvviDor.Objects;
using Xunit;
using ViewNames = symenia.Mobile.EvviDor.Objects.Helpers.ViewNames;

namespace App.Tests
{
    /// <summary>
    /// A feed's content page and its links. The browser has no engine here: the tests read the
    /// page file the view writes and follow its links through the view's own navigation handling,
    /// as the browser would. Each test starts and leaves with an empty store.
    /// </summary>
    [Collection("App")]
    public class ContentTests : IDisposable
    {
        private readonly AppFixture m_App;

        /// <summary>
        /// xUnit builds a new instance of this class for each test while the app keeps running, so
        /// the reset in Dispose is also run here, before the test starts.
        /// </summary>
        public ContentTests(AppFixture app)
        {
            m_App = app;
            Dispose();
        }

        public void Dispose()
        {
            // Puts back the settings that tests change (HideReadItems in the links test,
            // TTSHandler in the read-aloud test), returns to the Feeds view, empties the root
            // feed's list and refreshes the repository, as AppFixture does after it adds a feed.
            m_App.Ui(delegate
                     {
                         Configuration.EnableScreenTransitions = false;
                         Configuration.HideReadItems = false;
                         Configuration.TTSHandler = string.Empty;
                         CommandManager.CmdGoToView(ViewNames.Feeds);
                         FeedRepository.RootFeed.Feeds.Clear();
                         FeedRepository.Refresh();
                     });
        }

        /// <summary>
        /// Follow calls WebBrowser.OnNavigating on this object through reflection, which needs the
        /// view to be a WebBrowser. Because the method is virtual, the view's own override is the
        /// one that runs.
        /// </summary>
        private static RSSFeedContentView View
        {
            get { return ViewManager.FeedContent; }
        }

        private static string PagePath
        {
            // The page is written into the RSS cache folder under a fixed name with the configured
            // document extension. Open and the what's-new test delete it first, so its
            // reappearance marks a fresh page.
            get { return Path.Combine(Configuration.RssCachePath, "BeyondPodFeed." + Configuration.DocumentFileExtension); }
        }

        private static string Page
        {
            // Read from disk on every use, so each assertion sees whatever the view last wrote.
            get { return File.ReadAllText(PagePath); }
        }

        /// <summary>
        /// Opens the feed's content as the feed list's Content item does, and waits for its page.
        /// </summary>
        private Feed Open(Feed feed)
        {
            // Without this delete, the wait below could succeed at once on the page left by the
            // previously opened feed.
            File.Delete(PagePath);
            m_App.Ui(delegate
                     {
                         CommandManager.CmdGoToView(ViewNames.Feeds);
                         ViewManager.Feeds.SelectedFeed = feed;
                         CommandManager.CmdOpenFeedUrl();
                     });
            // Both conditions are needed: the file alone does not show that the view holds the
            // parsed feed that later steps read through View.CurrentRssFeed.
            Assert.True(m_App.WaitFor(() => File.Exists(PagePath) && View.CurrentRssFeed != null, 10000), "no content page");
            return feed;
        }

        /// <summary>
        /// The page's link whose address holds text, resolved against the page as the browser does.
        /// </summary>
        private static Uri Link(string text)
        {
            // Takes every double-quoted href, turns &amp; back into & as the HTML encodes it, and
            // keeps the first one that contains text. First throws when nothing matches, which
            // fails the test.
            string href = Regex.Matches(Page, "href=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value.Replace("&amp;", "&"))
                               .First(h => h.Contains(text));
            // Relative hrefs resolve to files beside the page in the cache folder. Absolute ones,
            // such as an item's http link, come through unchanged.
            return new Uri(new Uri(PagePath), href);
        }

        /// <summary>
        /// Follows a link as the browser would: through the view's navigation handling; true when
        /// the view took it over (canceled the browser's own navigation).
        /// </summary>
        private bool Follow(Uri link)
        {
            return m_App.Ui(delegate
                            {
                                // OnNavigating is protected, so it is found with NonPublic |
                                // Instance. The empty string is the target frame name. The
                                // returned Cancel is the only sign of whether the view handled the
                                // link.
                                WebBrowserNavigatingEventArgs e = new WebBrowserNavigatingEventArgs(link, string.Empty);
                                typeof(WebBrowser).GetMethod("OnNavigating", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(View, new object[] { e });
                                return e.Cancel;
                            });
        }

        private void WaitForDownloads()
        {
            // A download only counts as finished once nothing is downloading and the queue is
            // empty; checking the queue alone would pass while the last item is still
            // transferring.
            Assert.True(m_App.WaitFor(() => !EnclosureDownloadManager.IsDownloading && EnclosureDownloadManager.QueueCount == 0, 15000), "the downloads did not end");
        }

        [Fact]
        public void OpeningAFeedFetchesItOnceThenReadsItFromTheCacheUntilUpdated()
        {
            Feed a = Served.AddFeed(m_App, "Content A", Served.Rss("content-a.xml", "a-first", "a-second"), null);
            Feed b = Served.AddFeed(m_App, "Content B", Served.Rss("content-b.xml", "b-first"), null);
            Open(a);
            Assert.Equal(ViewNames.FeedContent, m_App.Ui(() => ViewManager.CurrentViewName));
            Assert.Contains("a-first", Page);
            Assert.Contains("About a-second", Page);
            Open(b);
            Open(a);
            Assert.Contains("a-second", Page);
            // The feeds were opened three times (a, b, then a again), yet content-a.xml was
            // requested only once, so the second opening of a was served from the cache.
            Assert.Single(Served.Server.RequestsFor("content-a.xml"));

            // Update fetches again; the page's "update" link does the same.
            m_App.Ui(delegate { CommandManager.CmdUpdateFeed(); });
            // The request count is what tells an update apart from a cached read: 2 after the
            // command, 3 after the link. The wait on IsUpdating keeps the next step from starting
            // while an update is still running.
            Assert.True(m_App.WaitFor(() => Served.Server.RequestsFor("content-a.xml").Length == 2 && !View.IsUpdating, 10000));
            Assert.True(Follow(Link("BeyondPodUpdateFeed")));
            Assert.True(m_App.WaitFor(() => Served.Server.RequestsFor("content-a.xml").Length == 3 && !View.IsUpdating, 10000));
        }

        [Fact]
        public void AnUpdateThatFailsAfterTheUserMovedOnMarksItsOwnFeed()
        {
            Feed other = Open(Served.AddFeed(m_App, "Moved To", Served.Rss("moved-to.xml", "mt-first"), null));
            // slow.xml is not written with Served.Rss. The server holds this request until
            // SlowRelease is set, and the test expects the update to fail once it is released.
            Feed failing = Served.AddFeed(m_App, "Failing", Served.Server.BaseUrl + "slow.xml", null);
            m_App.Ui(delegate { CommandManager.CmdGoToView(ViewNames.Feeds); ViewManager.Feeds.SelectedFeed = failing; CommandManager.CmdOpenFeedUrl(); });
            // Waits until the request reaches the server, so that failing's update is in flight
            // when the user moves on to other.
            Assert.True(Served.Server.SlowRequested.WaitOne(10000));
            Open(other);
            Served.Server.SlowRelease.Set();
            Assert.True(m_App.WaitFor(() => failing.UpdateFailed, 10000));
            Assert.False(other.UpdateFailed);
        }

        [Fact]
        public void ThePagesLinksMarkReadShowReadItemsGoToOtherFeedsAndOpenTheirPages()
        {
            Feed a = Served.AddFeed(m_App, "Links A", Served.Rss("links-a.xml", "la-first", "la-second"), null);
            Feed b = Served.AddFeed(m_App, "Links B", Served.Rss("links-b.xml", "lb-first"), null);
            m_App.Ui(delegate { Configuration.HideReadItems = true; });
            Open(a);

            // Mark read: the read history keeps it, and a page that hides read items leaves it out.
            int id = m_App.Ui(() => View.CurrentRssFeed.Items.First(i => i.Title == "la-first").ItemID.Value);
            Assert.True(Follow(Link("BeyondPodToggleReadStatusFor" + id)));
            Assert.True(ItemReadHistory.HasEntryFor(a.ID, id));
            // Redraws the page. With HideReadItems on, the item just marked read must drop out of
            // it.
            m_App.Ui(delegate { CommandManager.CmdRefreshFeedContent(); });
            Assert.DoesNotContain("la-first", Page);
            Assert.True(Follow(Link("BeyondPodShowAllReadItems")));
            Assert.Contains("la-first", Page);

            m_App.Ui(delegate { CommandManager.CmdMarkAllFeedItemsAsRead(View.CurrentRssFeed); });
            Assert.True(m_App.Ui(() => View.CurrentRssFeed.Items.All(i => ItemReadHistory.HasEntryFor(a.ID, i.ItemID.Value))));

            // The item's own link opens in the web browser view.
            Assert.True(Follow(Link("la-second.html")));
            Assert.Equal(ViewNames.WebBrowser, m_App.Ui(() => ViewManager.CurrentViewName));

            // Next and previous feed.
            m_App.Ui(delegate { CommandManager.CmdGoToView(ViewNames.FeedContent); });
            Assert.True(Follow(Link("BeyondPodShowNextFeed")));
            // b was added after a, and the next-feed link is expected to land on it; previous then
            // leads back to a.
            Assert.True(m_App.WaitFor(() => View.CurrentFeed == b && View.CurrentRssFeed != null, 10000));
            Assert.True(Follow(Link("BeyondPodShowPreviousFeed")));
            Assert.True(m_App.WaitFor(() => View.CurrentFeed == a && View.CurrentRssFeed != null, 10000));

            // A page link is left to the browser: the next page's file is there.
            string big = Served.Rss("links-big.xml", Enumerable.Range(0, 40).Select(i => "big" + i).ToArray());
            // Every </description> in the served file gains 2000 characters. For 40 items that is
            // at least 80,000 more characters, enough that the page is expected to carry a link to
            // a further page.
            string bigFile = Path.Combine(Served.Server.Root, "links-big.xml");
            File.WriteAllText(bigFile, File.ReadAllText(bigFile).Replace("</description>", new string('x', 2000) + "</description>"));
            Open(Served.AddFeed(m_App, "Links Big", big, null));
            Uri next = Link("?BeyondPodPage");
            // false means the view left this link to the browser. The file the link names, with
            // its query cut off, must already exist and hold the last item, big39.
            Assert.False(Follow(next));
            Assert.Contains("big39", File.ReadAllText(next.LocalPath.Split('?')[0]));
        }

        [Fact]
        public void DownloadLinksQueueTheEpisodesIntoTheFeedsFolderWhereThePagePlaysAndDeletesThem()
        {
            Feed feed = Open(Served.AddFeed(m_App, "Episodes", Served.Rss("episodes.xml", "ep-one", "ep-two", "ep-three"), null));

            // Streaming hands a playlist of the enclosure to the player.
            string playlist = Path.Combine(AppFixture.InstallPath, "Playlist.asx");
            // Deleted first, so the assertion below reads a playlist written by this stream action
            // and not one left over.
            File.Delete(playlist);
            Assert.True(Follow(Link("ep-one.wav&enclosure_action=stream")));
            Assert.Contains(Served.Server.BaseUrl + "ep-one.wav", File.ReadAllText(playlist));
            Assert.EndsWith("Playlist.asx", Modal.Opened().Last());
            Assert.True(Follow(Link("ep-one.wav&enclosure_action=download")));
            WaitForDownloads();
            // Reads the feed back by ID so its folder and tracks are taken as the repository now
            // holds them after the download.
            feed = m_App.Ui(() => FeedRepository.GetFeedById(feed.ID));
            Assert.True(File.Exists(Path.Combine(feed.FeedPath, "ep-one.wav")));
            Assert.Single(feed.Tracks);

            Assert.True(Follow(Link("BeyondPodDownloadAllPodcasts")));
            WaitForDownloads();
            Assert.Equal(3, Directory.GetFiles(feed.FeedPath, "*.wav").Length);
            Assert.True(m_App.WaitFor(() => Page.Contains("file://" + Path.Combine(feed.FeedPath, "ep-two.wav")), 5000), "the page does not offer to play the episode");

            // Show the feed's podcasts, then play and delete one from the page.
            Assert.True(Follow(Link("BeyondPodShowAllPodcasts")));
            Assert.Equal(ViewNames.Tracks, m_App.Ui(() => ViewManager.CurrentViewName));
            m_App.Ui(delegate { CommandManager.CmdGoToView(ViewNames.FeedContent); });
            Assert.True(Follow(Link("ep-two.wav")));
            Assert.Equal(ViewNames.Player, m_App.Ui(() => ViewManager.CurrentViewName));
            m_App.Ui(delegate { ViewManager.MediaPlayer.Stop(); CommandManager.CmdGoToView(ViewNames.FeedContent); });
            // This lambda already runs on the UI thread, so the Invoke inside Follow runs inline.
            // The delete asks one question, answered Yes, and the file must then be gone.
            List<string> asked = m_App.Ui(() => Modal.Answer(() => Follow(Link("ep-three.wav?BeyondPodDeleteTrack")), Modal.Press(DialogResult.Yes)));
            Assert.Single(asked);
            Assert.False(File.Exists(Path.Combine(feed.FeedPath, "ep-three.wav")));

            // The download history: cleared, then marked again.
            Uri enclosure = new Uri(Served.Server.BaseUrl + "ep-one.wav");
            m_App.Ui(delegate
                     {
                         ViewManager.Feeds.SelectedFeed = feed;
                         Modal.Answer(() => CommandManager.CmdMarkClearDownloaded(feed, CommandManager.DownloadHistoryOperation.MarkAllPodcastsAsNotDownloaded), Modal.Press(DialogResult.OK));
                     });
            Assert.DoesNotContain("Download again", Page);
            m_App.Ui(delegate { Modal.Answer(() => CommandManager.CmdMarkClearDownloaded(feed, CommandManager.DownloadHistoryOperation.MarkAllPodcastsAsDownloaded), Modal.Press(DialogResult.OK)); });
            // Passes if the download history holds the file name the app derives from the
            // enclosure URL and the feed name, or if the page offers "Download again".
            Assert.True(EnclosureDownloadHistory.HasEntryFor(CoreHelper.CreateFileNameFromUrl(enclosure.ToString(), false, feed.Name)) ||
                        Page.Contains("Download again"));
        }

        [Fact]
        public void WhatIsNewGathersTheCategorysNewItemsAndClearingTheCacheEmptiesIt()
        {
            Feed a = Open(Served.AddFeed(m_App, "New A", Served.Rss("new-a.xml", "new-a1"), null));
            Feed b = Open(Served.AddFeed(m_App, "New B", Served.Rss("new-b.xml", "new-b1"), null));
            m_App.Ui(delegate { CommandManager.CmdGoToView(ViewNames.Feeds); });
            // Deleted so the wait below sees the what's-new page rather than the page from opening
            // b.
            File.Delete(PagePath);
            m_App.Ui(delegate { CommandManager.CmdShowWhatIsNewInCurrentCategory(); });
            Assert.True(m_App.WaitFor(() => File.Exists(PagePath) && View.CurrentRssFeed != null, 10000));
            Assert.Contains("new-a1", Page);
            Assert.Contains("new-b1", Page);

            m_App.Ui(delegate { Modal.Answer(CommandManager.CmdClearFeedCache, Modal.Press(DialogResult.OK)); });
            // -1 from GetCachedFileSize is taken as "no cached copy", for each of the two feeds
            // opened above.
            Assert.Equal(-1, RssFeedCache.GetCachedFileSize(a.FeedUri));
            Assert.Equal(-1, RssFeedCache.GetCachedFileSize(b.FeedUri));
        }

        [Fact]
        public void ReadAloudWritesTheTextOfThePageAndHandsItToTheHandler()
        {
            string dir = Path.Combine(m_App.Root, "tts");
            Directory.CreateDirectory(dir);
            string handler = Path.Combine(dir, "speak.exe"), heard = Path.Combine(dir, "heard.txt");
            // The handler is a shell script that writes its first argument, with no newline, to
            // heard.txt. chmod then makes it executable.
            File.WriteAllText(handler, "#!/bin/sh\nprintf '%s' \"$1\" > " + heard + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + handler).WaitForExit();
            Open(Served.AddFeed(m_App, "Spoken", Served.Rss("spoken.xml", "spoken-one"), null));
            Assert.True(m_App.Ui(delegate
                                 {
                                     // %1 marks where the handler's argument goes. The test
                                     // expects that argument to be the path of a text file.
                                     Configuration.TTSHandler = handler + " %1";
                                     return View.SpeakCurrentDocument();
                                 }));
            Assert.True(m_App.WaitFor(() => File.Exists(heard), 5000), "the handler was not started");
            // Backslashes become forward slashes, so a path built Windows-style still opens on
            // this file system. The file must hold the item's text with no markup left in it.
            string text = File.ReadAllText(heard).Replace('\\', '/');
            Assert.Contains("spoken-one", File.ReadAllText(text));
            Assert.DoesNotContain("<", File.ReadAllText(text));
        }
    }
}
