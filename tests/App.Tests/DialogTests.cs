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
    /// read and answered by a timer, as a user would. Each test starts and leaves with an empty
    /// store under the app's download root.
    /// </summary>
    [Collection("App")]
    public class DialogTests : IDisposable
    {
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
                         Configuration.EnclosureDownloadPath = DownloadRoot;
                         FeedRepository.RootPath = DownloadRoot;
                         FeedRepository.RootFeed.Feeds.Clear();
                         FeedRepository.Refresh();
                     });
        }

        private static T Member<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        private static void Click(object target, string handler)
        {
            target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { target, EventArgs.Empty });
        }

        /// <summary>
        /// Runs action; each message box it shows is answered with answer (the dialogs under test
        /// are left alone). Returns the boxes' texts.
        /// </summary>
        private static List<string> Answer(DialogResult answer, Action action)
        {
            List<string> shown = new List<string>();
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (before.Contains(form) || !form.Modal || form.GetType().Assembly != typeof(Form).Assembly)
                            continue;
                        // A message box paints its text: read it from the box's own fields.
                        string text = form.Text;
                        foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (field.FieldType == typeof(string))
                                text += " " + field.GetValue(form);
                        shown.Add(text);
                        form.DialogResult = answer;
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        private static FeedProperties OpenProperties(Feed feed)
        {
            FeedProperties form = new FeedProperties();
            form.CurrentFeed = feed;
            form.Show();
            return form;
        }

        private string MakeFolder(string name, params string[] files)
        {
            string dir = Path.Combine(DownloadRoot, name + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(dir);
            for (int i = 0; i < files.Length; i++)
            {
                File.WriteAllBytes(Path.Combine(dir, files[i]), new byte[64]);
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
                Member<TextBox>(form, "txtName").Text = " Science Hour ";
                Member<TextBox>(form, "txtUrl").Text = "http://example.com/science.xml";
                Member<TextBox>(form, "txtFolder").Text = "Science";  // a name: under the feeds root folder
                Member<NumericUpDown>(form, "nudMaxCount").Value = 7;
                Member<NumericUpDown>(form, "nudMaxAge").Value = 30;
                Member<NumericUpDown>(form, "nudMaxDownload").Value = 2;
                Member<CheckBox>(form, "chkOneStep").Checked = false;

                Assert.Empty(Answer(DialogResult.OK, () => Click(form, "menuDone_Click")));
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.True(form.MustRefreshRepository);
                Assert.True(Directory.Exists(Path.Combine(DownloadRoot, "Science")));

                // As the add-feed command does: add under the root, save and reload.
                FeedRepository.RootFeed.Feeds.Add(feed);
                FeedRepository.Refresh();
                Feed saved = FeedRepository.GetFeedById(feed.ID);
                Assert.Equal("Science Hour", saved.Name);
                Assert.Equal("http://example.com/science.xml", saved.FeedUrl);
                Assert.Equal(Path.Combine(DownloadRoot, "Science"), saved.FeedPath);
                Assert.Equal(7, saved.MaxEnclosures);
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
                        case "name": Member<TextBox>(form, "txtName").Text = value; break;
                        case "url": Member<TextBox>(form, "txtUrl").Text = value; break;
                        case "local":
                            Member<TextBox>(form, "txtUrl").Text = "";
                            Member<CheckBox>(form, "chkOneStep").Checked = false;
                            break;
                        case "folder": Member<TextBox>(form, "txtFolder").Text = value == "ROOT" ? DownloadRoot : value; break;
                        case "noroot":
                            Configuration.EnclosureDownloadPath = Path.Combine(DownloadRoot, "missing");
                            Member<TextBox>(form, "txtFolder").Text = value;
                            break;
                        case "maxAge": Member<NumericUpDown>(form, "nudMaxAge").Value = int.Parse(value); break;
                        case "maxDownload": Member<NumericUpDown>(form, "nudMaxDownload").Value = int.Parse(value); break;
                        case "whatIsNew": Member<NumericUpDown>(form, "nudWhatIsNew").Value = int.Parse(value); break;
                    }

                    List<string> shown = Answer(DialogResult.OK, () => Click(form, "menuDone_Click"));

                    Assert.Single(shown);
                    Assert.Contains(Texts.GetString(message), shown[0]);
                    Assert.True(form.Visible);
                    Assert.Equal("Feed", feed.Name);
                    Assert.Equal("http://example.com/feed.xml", feed.FeedUrl);
                }
                finally
                {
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
                Assert.Equal(3, feed.Tracks.Count);

                FeedProperties form = OpenProperties(feed);
                Member<CheckBox>(form, "chkOneStep").Checked = false;
                Member<NumericUpDown>(form, "nudMaxCount").Value = 1;
                List<string> shown = Answer(DialogResult.Yes, () => Click(form, "menuDone_Click"));

                Assert.Single(shown);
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

                ListView list = Member<ListView>(form, "FeedList");
                Assert.Equal(new[] { "Technology: Tech Daily", "Technology: Gadgets", "Known again", "History" },
                    list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
                Assert.False(list.Items[2].Checked);  // already in the repository
                list.Items[3].Checked = false;        // the user leaves one out
                Click(form, "menuImport_Click");

                Assert.Equal(DialogResult.OK, form.DialogResult);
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
                form.OpmlFeed = OpmlFeed("<outline text=\"Only a folder\"/>");

                DialogResult result = DialogResult.None;
                List<string> shown = Answer(DialogResult.OK, () => result = form.ShowDialog());

                Assert.Single(shown);
                Assert.Contains(Texts.GetString("OpmlFeedIsEmpty"), shown[0]);
                Assert.Equal(DialogResult.Cancel, result);
                Assert.Empty(FeedRepository.RootFeed.Feeds);
            });
        }
    }
}
