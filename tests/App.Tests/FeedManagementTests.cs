using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DeviceStubs;
using FeedCore.Tests;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using symenia.Mobile.EvviDor.Objects;
using Xunit;
using ViewNames = symenia.Mobile.EvviDor.Objects.Helpers.ViewNames;

namespace App.Tests
{
    /// <summary>
    /// Feeds served on 127.0.0.1, for the feed, update and content tests.
    /// </summary>
    internal static class Served
    {
        /// <summary>
        /// One server instance is shared by every test; a file written into Root can be fetched at
        /// BaseUrl plus its name.
        /// </summary>
        public static readonly TestHttpServer Server = new TestHttpServer();

        /// <summary>
        /// Writes an RSS feed whose items (newest first) are named after the given episodes, each
        /// with a small WAV enclosure served beside it; returns its url.
        /// </summary>
        public static string Rss(string file, params string[] episodes)
        {
            // Collects one RSS item per episode; with no episodes the channel has no items.
            string items = "";
            for (int i = 0; i < episodes.Length; i++)
            {
                // The enclosure for episode i is 1000 + i zero bytes, so the second episode gets
                // 1001 bytes, which matches the length attribute written into its item.
                File.WriteAllBytes(Path.Combine(Server.Root, episodes[i] + ".wav"), new byte[1000 + i]);
                // pubDate goes back one day per index, so index 0 is the newest. "R" gives an RFC
                // 1123 date, the form RSS expects. The guid is file name plus episode, so two
                // feeds with different file names never share a guid.
                items += "<item><title>" + episodes[i] + "</title><link>" + Server.BaseUrl + episodes[i] + ".html</link><description>About " + episodes[i] +
                         "</description><pubDate>" + DateTime.Now.AddDays(-i).ToString("R") + "</pubDate><guid>" + file + episodes[i] + "</guid>" +
                         "<enclosure url=\"" + Server.BaseUrl + episodes[i] + ".wav\" length=\"" + (1000 + i) + "\" type=\"audio/wav\"/></item>";
            }
            // WriteAllText replaces any existing document, so calling Rss again with the same file
            // name replaces that feed's content.
            File.WriteAllText(Path.Combine(Server.Root, file),
                "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>" + file + " title</title><link>" + Server.BaseUrl + "</link><description>served</description>" + items + "</channel></rss>");
            return Server.BaseUrl + file;
        }

        /// <summary>
        /// A feed of the root (on the UI thread), in the category named when one is.
        /// </summary>
        public static Feed AddFeed(AppFixture app, string name, string url, string category)
        {
            // Runs on the UI thread because it changes FeedRepository and ViewManager; the feed
            // the delegate returns becomes Ui's result.
            return app.Ui(delegate
                          {
                              Feed f = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
                              f.Name = name;
                              f.FeedUrl = url;
                              if (category != null)
                              {
                                  // The category is added and then looked up by its value, and it
                                  // becomes the feed's primary category; with a null category the
                                  // feed has none set here.
                                  CategoryManager.AddCategory(category);
                                  f.Categories.Primary = CategoryManager.GetCategoryByValue(category);
                              }
                              FeedRepository.RootFeed.Feeds.Add(f);
                              // Reloading the feeds view makes the new feed appear in the list
                              // without any command running.
                              ViewManager.Feeds.Reload();
                              return f;
                          });
        }
    }

    /// <summary>
    /// Adding, editing and deleting feeds, OPML export and import and the SMS import, through the
    /// app's commands and dialogs.
    /// </summary>
    [Collection("App")]
    public class FeedManagementTests
    {
        private readonly AppFixture m_App;

        /// <summary>
        /// xUnit builds a new instance for each test, so this setup runs before every test in the
        /// class.
        /// </summary>
        public FeedManagementTests(AppFixture app)
        {
            m_App = app;
            m_App.Ui(delegate { Configuration.EnableScreenTransitions = false; CommandManager.InitializeFeeds(); });
        }

        /// <summary>
        /// Sets the dialog's private controls by field name through Modal.Member. chkOneStep is
        /// checked only for a non-empty url, so the edit test, which passes "", leaves it
        /// unchecked.
        /// </summary>
        private static void Fill(Form dialog, string name, string url, string folder)
        {
            ((TextBox)Modal.Member(dialog, "txtName")).Text = name;
            ((TextBox)Modal.Member(dialog, "txtUrl")).Text = url;
            if (folder != null)
                ((TextBox)Modal.Member(dialog, "txtFolder")).Text = folder;
            ((CheckBox)Modal.Member(dialog, "chkOneStep")).Checked = url.Length > 0;
        }

        [Fact]
        public void AddFeedPutsTheFeedInTheListAndTheStore()
        {
            string url = Served.Rss("added.xml", "a1");
            m_App.Ui(delegate
                     {
                         // The single answer fills the add dialog and calls its private
                         // menuDone_Click handler, the same handler the Done menu would call.
                         Modal.Answer(CommandManager.CmdAddFeed, dialog => { Fill(dialog, "Added Feed", url, null); Modal.Click(dialog, "menuDone_Click"); });
                         Feed added = FeedRepository.GetFeedByUrl(url);
                         Assert.Equal("Added Feed", added.Name);
                         Assert.Same(added, ViewManager.Feeds.SelectedFeed);
                     });
            // Runs after Ui returns and reads the track state file on disk, which shows the new
            // feed was saved and not only kept in memory.
            Assert.Contains(url, File.ReadAllText(Configuration.TrackStatePath));
        }

        [Fact]
        public void EditFeedKeepsTheChangesAndReloadsTheTracksOfANewFolder()
        {
            // The fixture returns the created tracks; the feed is the parent of the first one.
            Feed feed = m_App.AddFeedWithTracks(1)[0].ParentFeed;
            // A random four-character suffix gives each run a folder that does not exist yet.
            string folder = Path.Combine(m_App.Root, "Edited" + Guid.NewGuid().ToString("N").Substring(0, 4));
            Directory.CreateDirectory(folder);
            // Copies the feed's only track into the new folder, so after the folder changes the
            // reloaded feed should list exactly moved.wav.
            File.Copy(feed.Tracks[0].TrackPath, Path.Combine(folder, "moved.wav"));
            m_App.Ui(delegate
                     {
                         ViewManager.Feeds.SelectedFeed = feed;
                         // An empty url keeps the feed's url and leaves the one-step box
                         // unchecked, while the folder field points at the new folder.
                         Modal.Answer(CommandManager.CmdShowFeedPropertiesDialog, dialog => { Fill(dialog, "Edited Feed", "", folder); Modal.Click(dialog, "menuDone_Click"); });
                         Feed edited = FeedRepository.GetFeedById(feed.ID);
                         Assert.Equal("Edited Feed", edited.Name);
                         Assert.Equal(folder, edited.FeedPath);
                         // Assert.Single also fails when the feed has zero tracks or more than
                         // one.
                         Assert.Equal("moved.wav", Path.GetFileName(Assert.Single(edited.Tracks).TrackPath));
                     });
        }

        [Fact]
        public void DeleteFeedAfterConfirmationRemovesItsCacheHistoryAndAskedItsFolder()
        {
            Feed feed = m_App.AddFeedWithTracks(1)[0].ParentFeed;
            string url = Served.Rss("deleted.xml", "d1");
            m_App.Ui(delegate
                     {
                         // Pointing the feed at a served document gives it a FeedUri, which the
                         // cache paths below are derived from.
                         feed.FeedUrl = url;
                         // Writes the served XML to the cache path, which is the temp path without
                         // ".tmp". This means a cached file exists before the delete, and the
                         // later -1 shows that the delete removed it.
                         File.WriteAllText(RssFeedCache.GetFeedTempPath(feed.FeedUri).Replace(".tmp", ""), File.ReadAllText(Path.Combine(Served.Server.Root, "deleted.xml")));
                         // Item 7 is recorded as read for this feed so the test can check that
                         // deleting the feed clears its read history.
                         ItemReadHistory.AddItem(feed.ID, 7);
                         ViewManager.Feeds.SelectedFeed = feed;

                         // Cancel keeps it.
                         Modal.Answer(CommandManager.CmdDeleteFeed, Modal.Press(DialogResult.Cancel));
                         Assert.NotNull(FeedRepository.GetFeedById(feed.ID));

                         // The first answer (OK) confirms the delete and the second (Yes) answers
                         // the question about the feed's folder; asked holds the text of both
                         // boxes in order.
                         List<string> asked = Modal.Answer(CommandManager.CmdDeleteFeed, Modal.Press(DialogResult.OK), Modal.Press(DialogResult.Yes));
                         Assert.Equal(2, asked.Count);
                         Assert.Null(FeedRepository.GetFeedById(feed.ID));
                         // Once the cache file is gone, GetCachedFileSize is expected to report
                         // -1.
                         Assert.Equal(-1, RssFeedCache.GetCachedFileSize(feed.FeedUri));
                         Assert.False(ItemReadHistory.HasEntryFor(feed.ID, 7));
                         Assert.False(Directory.Exists(feed.FeedPath));
                     });
        }

        [Fact]
        public void ExportWritesTheFeedsToTheEnteredFileAndRefusesAMissingFolder()
        {
            // The URL need not be served, because the export only writes the feed's address.
            Served.AddFeed(m_App, "Exported Feed", Served.Server.BaseUrl + "exported.xml", null);
            string file = Path.Combine(m_App.Root, "feeds.opml");
            m_App.Ui(delegate
                     {
                         // The first answer gets the export box and clicks its first menu item
                         // twice. The first click, with a folder that does not exist, opens a
                         // message box while the answer is still running; the same timer sees that
                         // box as the second form and answers it with OK. The second click then
                         // writes the file.
                         List<string> shown = Modal.Answer(CommandManager.CmdExportFeeds,
                                                            box =>
                                                            {
                                                                TextBox path = box.Controls.OfType<TextBox>().Single();
                                                                path.Text = "/no/such/folder/x.opml";
                                                                box.Menu.MenuItems[0].PerformClick();
                                                                path.Text = file;
                                                                box.Menu.MenuItems[0].PerformClick();
                                                            },
                                                            Modal.Press(DialogResult.OK));
                         // shown[0] is the export box and shown[1] is the error message box.
                         Assert.Contains("destination folder does not exist", shown[1]);
                         Assert.Equal(file, Configuration.ExportedOPMLPath);
                     });
            // Checked after Ui returns: the written OPML contains the feed's URL.
            Assert.Contains(Served.Server.BaseUrl + "exported.xml", File.ReadAllText(Path.Combine(m_App.Root, "feeds.opml")));
        }

        [Fact]
        public void AFeedWhoseDocumentIsOpmlOpensTheImportThatAddsTheChosenFeeds()
        {
            // Neither URL is served; they are only listed in the OPML document.
            string a = Served.Server.BaseUrl + "opml-a.xml", b = Served.Server.BaseUrl + "opml-b.xml";
            File.WriteAllText(Path.Combine(Served.Server.Root, "list.opml"),
                "<?xml version=\"1.0\"?><opml version=\"1.1\"><body><outline text=\"Group\">" +
                "<outline text=\"Opml A\" type=\"rss\" xmlUrl=\"" + a + "\"/><outline text=\"Opml B\" type=\"rss\" xmlUrl=\"" + b + "\"/></outline></body></opml>");
            // The feed's document is the OPML list, so fetching it turns the feed into an OPML
            // feed instead of an RSS one.
            Feed opml = Served.AddFeed(m_App, "Opml List", Served.Server.BaseUrl + "list.opml", null);
            List<string> shown = null;
            string[] listed = null;
            m_App.Ui(delegate
                     {
                         // The open action starts the feed browser and pumps messages for up to
                         // ten seconds until the feed's Type becomes OPMLFeed. The import dialog
                         // it then shows is handed to the single answer.
                         shown = Modal.Answer(delegate
                                               {
                                                   CommandManager.CmdOpenFeedBrowser(opml);
                                                   Application.DoEvents();
                                                   // the feed is fetched on a worker thread: the import opens when it is in
                                                   DateTime end = DateTime.Now.AddSeconds(10);
                                                   while (opml.Type != FeedType.OPMLFeed && DateTime.Now < end)
                                                       Application.DoEvents();
                                               },
                                               dialog =>
                                               {
                                                   ListView list = (ListView)Modal.Member(dialog, "FeedList");
                                                   // Each row's text is "outline group: feed title", so
                                                   // the two children of "Group" read "Group: Opml A"
                                                   // and "Group: Opml B".
                                                   listed = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                                                   // Unchecking the second row leaves only Opml A to
                                                   // import.
                                                   list.Items[1].Checked = false;
                                                   Modal.Click(dialog, "menuImport_Click");
                                               });
                     });
            // Single means the import dialog was the only modal form shown; its text begins with
            // the feed's name.
            Assert.StartsWith("Opml List", shown.Single());
            Assert.Equal(new[] { "Group: Opml A", "Group: Opml B" }, listed);
            m_App.Ui(delegate
                     {
                         Assert.Equal("Opml A", FeedRepository.GetFeedByUrl(a).Name);
                         // Opml B was unchecked, so it is never added.
                         Assert.Null(FeedRepository.GetFeedByUrl(b));
                         Assert.Equal(ViewNames.Feeds, ViewManager.CurrentViewName);
                     });
        }

        [Fact]
        public void AnSmsWithTheKeyAddsItsFeedsAndSaysWhichExisted()
        {
            // The existing feed is added first, and the fresh one appears only in the message.
            string existing = Served.Server.BaseUrl + "sms-existing.xml", fresh = Served.Server.BaseUrl + "sms-new.xml";
            Served.AddFeed(m_App, "Sms Existing", existing, null);
            // A file written into this folder is read as an incoming message and removed
            // afterwards, as the last assertion checks.
            string inbox = Path.Combine(DeviceState.Folder, "sms");
            Directory.CreateDirectory(inbox);
            List<string> shown = null;
            m_App.Ui(delegate
                     {
                         shown = Modal.Answer(delegate
                                               {
                                                   // The message holds the key prefix followed by
                                                   // comma-separated feed URLs: one already known and
                                                   // one new.
                                                   File.WriteAllText(Path.Combine(inbox, "msg1.txt"), "Try these BeyondPodRSS:" + existing + ", " + fresh);
                                                   DateTime end = DateTime.Now.AddSeconds(10);
                                                   // Pumps messages until the new feed is in the store
                                                   // or ten seconds pass.
                                                   while (FeedRepository.GetFeedByUrl(fresh) == null && DateTime.Now < end)
                                                       Application.DoEvents();
                                               },
                                               Modal.Press(DialogResult.OK), Modal.Press(DialogResult.OK));
                         // A feed imported this way is named after its URL.
                         Assert.Equal(fresh, FeedRepository.GetFeedByUrl(fresh).Name);
                         Assert.Contains(ViewManager.Feeds.Feed.Feeds, f => f.FeedUrl == fresh);
                     });
            // Two message boxes are shown; the first reports the feed that already existed.
            Assert.Equal(2, shown.Count);
            Assert.Contains("already exists", shown[0]);
            Assert.Contains(fresh, File.ReadAllText(Configuration.TrackStatePath));
            // The message file is deleted once it has been handled.
            Assert.False(File.Exists(Path.Combine(inbox, "msg1.txt")));
        }
    }
}
