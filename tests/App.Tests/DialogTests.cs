/*
 * Tests of the FeedProperties and Opml forms. Each test body runs entirely on the app's UI thread
 * inside m_App.Ui, and the forms are created and shown there directly. Controls and private
 * handlers are reached by name through Modal.Member and Modal.Click, and the expected message
 * texts are taken from the app's own resource strings through Texts, so they follow the resources
 * rather than fixed English. Dispose, also called from the constructor, points both the download
 * path and the repository root at the fixture's temp root and clears the feeds, because some tests
 * change that path or add feeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using symenia.Mobile.EvviDor;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Drives the feed properties and OPML import dialogs through their own handlers, on the UI
    /// thread of the running app (its commands open them there); the message boxes they show are
    /// read and answered by Modal, as a user would. Each test starts and leaves with an empty
    /// store under the app's download root.
    /// </summary>
    [Collection("App")]
    public class DialogTests : IDisposable
    {
        /// <summary>
        /// The app's resources are looked up by base name in the assembly that holds
        /// FeedProperties. GetString returns the text for the current UI culture.
        /// </summary>
        private static readonly ResourceManager Texts = new ResourceManager("symenia.Mobile.EvviDor.Properties.Resources", typeof(FeedProperties).Assembly);
        private readonly AppFixture m_App;
        private readonly string DownloadRoot;

        public DialogTests(AppFixture app)
        {
            m_App = app;
            DownloadRoot = app.Root;
            Dispose();
        }

        public void Dispose()
        {
            m_App.Ui(delegate
                     {
                         // The "noroot" case points EnclosureDownloadPath at a folder that does
                         // not exist; this puts it back for the next test.
                         Configuration.EnclosureDownloadPath = DownloadRoot;
                         FeedRepository.RootPath = DownloadRoot;
                         FeedRepository.RootFeed.Feeds.Clear();
                         FeedRepository.Refresh();
                     });
        }

        private static FeedProperties OpenProperties(Feed feed)
        {
            FeedProperties form = new FeedProperties();
            form.CurrentFeed = feed;
            // Show, not ShowDialog, so the call returns and the test can fill in the controls
            // before clicking Done.
            form.Show();
            return form;
        }

        private string MakeFolder(string name, params string[] files)
        {
            // The random six-character suffix gives each call its own folder under the shared
            // root.
            string dir = Path.Combine(DownloadRoot, name + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(dir);
            for (int i = 0; i < files.Length; i++)
            {
                File.WriteAllBytes(Path.Combine(dir, files[i]), new byte[64]);
                // File i is dated (i - n) days back. For "1.mp3", "2.mp3", "3.mp3" that is 3, 2
                // and 1 days old, so the first name listed is the oldest.
                File.SetLastWriteTime(Path.Combine(dir, files[i]), DateTime.Now.AddDays(i - files.Length));
            }
            return dir;
        }

        [Fact]
        public void AddFeedDialogWritesTheEnteredSettingsThatTheStoreKeeps()
        {
            m_App.Ui(delegate
            {
                Feed feed = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
                FeedProperties form = OpenProperties(feed);
                ((TextBox)Modal.Member(form, "txtName")).Text = " Science Hour ";
                ((TextBox)Modal.Member(form, "txtUrl")).Text = "http://example.com/science.xml";
                ((TextBox)Modal.Member(form, "txtFolder")).Text = "Science";  // a name: under the feeds root folder
                ((NumericUpDown)Modal.Member(form, "nudMaxCount")).Value = 7;
                ((NumericUpDown)Modal.Member(form, "nudMaxAge")).Value = 30;
                ((NumericUpDown)Modal.Member(form, "nudMaxDownload")).Value = 2;
                ((CheckBox)Modal.Member(form, "chkOneStep")).Checked = false;

                // Nothing came back from Modal.Answer, so the Done handler showed no message box
                // for these valid entries.
                Assert.Empty(Modal.Answer(() => Modal.Click(form, "menuDone_Click"), Modal.Press(DialogResult.OK)));
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.True(form.MustRefreshRepository);
                Assert.True(Directory.Exists(Path.Combine(DownloadRoot, "Science")));

                // As the add-feed command does: add under the root, save and reload.
                FeedRepository.RootFeed.Feeds.Add(feed);
                FeedRepository.Refresh();
                Feed saved = FeedRepository.GetFeedById(feed.ID);
                // The name was typed with surrounding spaces; the saved feed must have them
                // trimmed. The folder, given as a bare name, must resolve under the download root.
                Assert.Equal("Science Hour", saved.Name);
                Assert.Equal("http://example.com/science.xml", saved.FeedUrl);
                Assert.Equal(Path.Combine(DownloadRoot, "Science"), saved.FeedPath);
                Assert.Equal(7, saved.MaxEnclosures);
                // The age entered in days comes back as a TimeSpan: 30 days, so TotalDays is 30.
                Assert.Equal(30, (int)saved.KeepEnclosuresDuration.TotalDays);
                Assert.Equal(2, saved.MaxEnclosuresToOneStepDownload);
                Assert.False(saved.IncludeInOneStepDownload);
            });
        }

        /// <summary>
        /// Each entry that breaks a rule shows the rule's message; the dialog stays open and the
        /// feed keeps its settings.
        /// </summary>
        [Theory]
        [InlineData("FeedNameEmpty", "name", "")]
        [InlineData("InvalidFeedUrlMsg", "url", "example.com/feed")]
        [InlineData("CustomUpdateEmptyMsg", "url", "")]
        [InlineData("InvalidFeedDownloadFolderMsg", "local", "")]
        [InlineData("InvalidFeedDownloadFolderMsg", "folder", "/dev/null/feed")]
        [InlineData("CantUseFeedsRootFolderMessage", "folder", "ROOT")]
        [InlineData("IvalidFeedsRootFolderMsg", "noroot", "Relative")]
        [InlineData("MaxOldValidationMsg", "maxAge", "1")]
        [InlineData("MaxDownloadValidationMsg", "maxDownload", "10")]
        [InlineData("MaxWhatIsNewValidationMsg", "whatIsNew", "0")]
        public void FeedPropertiesChecksGiveTheirMessages(string message, string entry, string value)
        {
            m_App.Ui(delegate
            {
                Feed feed = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
                feed.Name = "Feed";
                feed.FeedUrl = "http://example.com/feed.xml";
                FeedProperties form = OpenProperties(feed);
                try
                {
                    switch (entry)
                    {
                        case "name": ((TextBox)Modal.Member(form, "txtName")).Text = value; break;
                        case "url": ((TextBox)Modal.Member(form, "txtUrl")).Text = value; break;
                        // An empty URL with one-step download off gives a feed with no source and
                        // no folder choice. The expected message here is the invalid download
                        // folder one.
                        case "local":
                            ((TextBox)Modal.Member(form, "txtUrl")).Text = "";
                            ((CheckBox)Modal.Member(form, "chkOneStep")).Checked = false;
                            break;
                        // "ROOT" stands for the download root itself, which a feed must not use as
                        // its own folder.
                        case "folder": ((TextBox)Modal.Member(form, "txtFolder")).Text = value == "ROOT" ? DownloadRoot : value; break;
                        case "noroot":
                            // With the download path set to a folder the tests never create, the
                            // relative name "Relative" has no root to go under.
                            Configuration.EnclosureDownloadPath = Path.Combine(DownloadRoot, "missing");
                            ((TextBox)Modal.Member(form, "txtFolder")).Text = value;
                            break;
                        case "maxAge": ((NumericUpDown)Modal.Member(form, "nudMaxAge")).Value = int.Parse(value); break;
                        case "maxDownload": ((NumericUpDown)Modal.Member(form, "nudMaxDownload")).Value = int.Parse(value); break;
                        case "whatIsNew": ((NumericUpDown)Modal.Member(form, "nudWhatIsNew")).Value = int.Parse(value); break;
                    }

                    // Done is clicked with every box answered OK; exactly one box must appear, and
                    // its text must contain the rule's resource string.
                    List<string> shown = Modal.Answer(() => Modal.Click(form, "menuDone_Click"), Modal.Press(DialogResult.OK));

                    Assert.Single(shown);
                    Assert.Contains(Texts.GetString(message), shown[0]);
                    Assert.True(form.Visible);
                    Assert.Equal("Feed", feed.Name);
                    Assert.Equal("http://example.com/feed.xml", feed.FeedUrl);
                }
                finally
                {
                    // In finally, so a failed assertion does not leave the form open on the shared
                    // UI thread for the tests after it.
                    form.Close();
                }
            });
        }

        [Fact]
        public void KeepingFewerPodcastsAsksAndYesRemovesTheOldest()
        {
            m_App.Ui(delegate
            {
                string dir = MakeFolder("Kept", "1.mp3", "2.mp3", "3.mp3");
                Feed feed = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
                feed.Name = "Kept";
                feed.FeedPath = dir;
                FeedRepository.RootFeed.Feeds.Add(feed);
                FeedRepository.Refresh();
                feed = FeedRepository.GetFeedById(feed.ID);
                // Refresh found the three files made by MakeFolder as the feed's tracks.
                Assert.Equal(3, feed.Tracks.Count);

                FeedProperties form = OpenProperties(feed);
                ((CheckBox)Modal.Member(form, "chkOneStep")).Checked = false;
                ((NumericUpDown)Modal.Member(form, "nudMaxCount")).Value = 1;
                List<string> shown = Modal.Answer(() => Modal.Click(form, "menuDone_Click"), Modal.Press(DialogResult.Yes));

                Assert.Single(shown);
                // The message is formatted with the new maximum (1) and the number of podcasts
                // present (3). After Yes only 3.mp3, the newest by MakeFolder's dates, is left.
                Assert.Contains(string.Format(Texts.GetString("MaxCountValidationMsg"), 1, 3), shown[0]);
                Assert.Equal(1, feed.MaxEnclosures);
                Assert.Equal(new[] { "3.mp3" }, Directory.GetFiles(dir).Select(Path.GetFileName).ToArray());
            });
        }

        /// <summary>
        /// An OPML feed whose downloaded document the feed cache holds, as an update leaves it.
        /// </summary>
        private static Feed OpmlFeed(string body)
        {
            Feed feed = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
            feed.Name = "Subscriptions";
            // A unique URL gives each call its own cache entry. The document is written to the
            // temp path and then copied to the primary cache.
            feed.FeedUrl = "http://example.com/" + Guid.NewGuid().ToString("N") + ".opml";
            File.WriteAllText(RssFeedCache.GetFeedTempPath(feed.FeedUri),
                "<?xml version=\"1.0\"?><opml version=\"1.1\"><head><title>Subscriptions</title></head><body>" + body + "</body></opml>");
            RssFeedCache.CopyTempToPrimaryForFeed(feed);
            return feed;
        }

        [Fact]
        public void OpmlImportAddsTheCheckedNewFeedsUnderTheRootInTheirCategories()
        {
            m_App.Ui(delegate
            {
                Feed known = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
                known.Name = "Known";
                known.FeedUrl = "http://example.com/known.xml";
                FeedRepository.RootFeed.Feeds.Add(known);
                Opml form = new Opml();
                form.OpmlFeed = OpmlFeed(
                    "<outline text=\"Technology\">" +
                    "<outline text=\"Tech Daily\" xmlUrl=\"http://example.com/tech.xml\"/>" +
                    "<outline title=\"Gadgets\" xmlUrl=\"http://example.com/gadgets.xml\"/></outline>" +
                    "<outline text=\"Known again\" xmlUrl=\"http://example.com/known.xml\"/>" +
                    "<outline text=\"History\" xmlUrl=\"http://example.com/history.xml\"/>");
                form.Show();

                ListView list = (ListView)Modal.Member(form, "FeedList");
                // The two feeds inside the "Technology" folder outline are listed with the
                // folder's name as a prefix. Gadgets takes its title attribute because it has no
                // text attribute.
                Assert.Equal(new[] { "Technology: Tech Daily", "Technology: Gadgets", "Known again", "History" },
                    list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
                Assert.False(list.Items[2].Checked);  // already in the repository
                list.Items[3].Checked = false;        // the user leaves one out
                Modal.Click(form, "menuImport_Click");

                Assert.Equal(DialogResult.OK, form.DialogResult);
                // Afterwards the root holds Known, added before the import, plus the two checked
                // new feeds. History, unchecked by the user, and the duplicate of Known are left
                // out.
                FeedRepository.Refresh();  // what was imported was saved
                Assert.Equal(new[] { "http://example.com/gadgets.xml", "http://example.com/known.xml", "http://example.com/tech.xml" },
                    FeedRepository.RootFeed.Feeds.Cast<Feed>().Select(f => f.FeedUrl).OrderBy(u => u).ToArray());
                Assert.Equal("Tech Daily", FeedRepository.GetFeedByUrl("http://example.com/tech.xml").Name);
                // in the app's category that its outline names
                Assert.Equal("Technology", FeedRepository.GetFeedByUrl("http://example.com/tech.xml").Categories.Primary.Value);
            });
        }

        [Fact]
        public void EmptyOpmlSaysSoAndImportsNothing()
        {
            m_App.Ui(delegate
            {
                Opml form = new Opml();
                // The only outline has no xmlUrl, so the document offers no feeds to import.
                form.OpmlFeed = OpmlFeed("<outline text=\"Only a folder\"/>");

                DialogResult result = DialogResult.None;
                // The dialog itself is left alone; the box it shows while loading is answered.
                List<string> shown = Modal.Answer(() => result = form.ShowDialog(), delegate { }, Modal.Press(DialogResult.OK));

                // Two entries, in the order they appeared: the dialog first, then the box it
                // shows, whose text must be the empty-OPML message. The dialog ends with Cancel
                // and nothing is added.
                Assert.Equal(2, shown.Count);
                Assert.Contains(Texts.GetString("OpmlFeedIsEmpty"), shown[1]);
                Assert.Equal(DialogResult.Cancel, result);
                Assert.Empty(FeedRepository.RootFeed.Feeds);
            });
        }
    }
}
