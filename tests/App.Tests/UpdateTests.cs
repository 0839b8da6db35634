/*
 * Drives the feed update through the app's own commands and checks which files the local server
 * was asked for and which titles the main form showed. Each test adds feeds with Served, starts an
 * update on the UI thread through m_App.Ui, then WaitUntilIdle polls three managers until none
 * reports work. Titles are gathered by a TextChanged handler hooked in the constructor, and
 * LastTitle picks the newest one ending in "!". Dispose runs before each test from the constructor
 * and again after it through xUnit, so the handler is never attached twice and every test starts
 * on an empty store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using symenia.Mobile.BeyondScheduler.Core.Objects;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;
using symenia.Mobile.EvviDor;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.RSS;
using symenia.Mobile.EvviDor.Forms;
using symenia.Mobile.EvviDor.Objects;
using Xunit;
using ViewNames = symenia.Mobile.EvviDor.Objects.Helpers.ViewNames;

namespace App.Tests
{
    /// <summary>
    /// The feed update driven by the app: on demand, at start-up, from the command line and from
    /// the scheduler's message, against feeds served on 127.0.0.1. Each test starts and leaves with
    /// an empty store.
    /// </summary>
    [Collection("App")]
    public class UpdateTests : IDisposable
    {
        private readonly AppFixture m_App;
        /// <summary>
        /// Filled by OnTitle; tests clear it before a second batch so LastTitle cannot pick up the
        /// earlier batch's title.
        /// </summary>
        private readonly List<string> m_Titles = new List<string>();

        public UpdateTests(AppFixture app)
        {
            m_App = app;
            // Runs the cleanup first, so feeds left by another test in the collection are gone
            // before this one adds its own.
            Dispose();
            m_App.Ui(delegate { Master.MasterForm.TextChanged += OnTitle; });
        }

        public void Dispose()
        {
            m_App.Ui(delegate
                     {
                         Master.MasterForm.TextChanged -= OnTitle;
                         // Screen transitions are switched off again because a test in the same
                         // shared app may have turned them on.
                         Configuration.EnableScreenTransitions = false;
                         FeedRepository.RootFeed.Feeds.Clear();
                         FeedRepository.Refresh();
                     });
        }

        private void OnTitle(object sender, EventArgs e)
        {
            m_Titles.Add(Master.MasterForm.Text);
        }

        private void WaitUntilIdle()
        {
            // All three managers must report idle together, within 20 seconds.
            Assert.True(m_App.WaitFor(() => !UpdateAndDownloadManager.IsWorking && !RssFeedUpdateManager.IsUpdating && !EnclosureDownloadManager.IsDownloading, 20000), "the update did not end");
        }

        /// <summary>
        /// The last title the update set (the views may show their own title after it); the batch
        /// may end on its thread just before it sets the title.
        /// </summary>
        private string LastTitle()
        {
            string title = null;
            // The lambda stores each match in title as a side effect, so the match found on the
            // last poll is returned; if none turns up within five seconds the result is null.
            m_App.WaitFor(() => (title = m_Titles.LastOrDefault(t => t.EndsWith("!"))) != null, 5000);
            return title;
        }

        private static int Requests(string file)
        {
            // Counts how many requests for that file name reached the local server.
            return Served.Server.RequestsFor(file).Length;
        }

        private void StartAutoUpdate(CmdArgs args)
        {
            m_App.Ui(delegate
                     {
                         // Writes the private field _StartArgumetns and then calls
                         // StartAutoUpdate, so the start-up path runs again with the given
                         // arguments without restarting the app.
                         typeof(Master).GetField("_StartArgumetns", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Master.MasterForm, args);
                         typeof(Master).GetMethod("StartAutoUpdate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Master.MasterForm, null);
                     });
        }

        [Fact]
        public void UpdatingACategoryFromTheMenuDownloadsItsNewEpisodesAndReportsIt()
        {
            // Only this feed is in MenuCat; the second feed is outside it, so a request for its
            // file would mean the update went beyond the category.
            Feed feed = Served.AddFeed(m_App, "Menu Update", Served.Rss("menu.xml", "menu-ep1", "menu-ep2"), "MenuCat");
            Served.AddFeed(m_App, "Not In Category", Served.Rss("menu-other.xml", "menu-other1"), null);
            m_App.Ui(delegate
                     {
                         // a feed with a download folder takes its episodes in the one-step update
                         feed.FeedPath = Directory.CreateDirectory(Path.Combine(m_App.Root, "MenuUpdate")).FullName;
                         // The active category is set before the click so that the menu update
                         // works on MenuCat.
                         Configuration.ActiveFeedCategory = CategoryManager.GetCategoryByValue("MenuCat");
                         MenuManager.GetMenu(ViewNames.Feeds).MenuItems[1].MenuItems[0].MenuItems[0].PerformClick();
                     });
            WaitUntilIdle();
            // Back to all feeds, so the next test does not start filtered to MenuCat.
            m_App.Ui(delegate { Configuration.ActiveFeedCategory = CategoryManager.AllFeeds; });
            feed = FeedRepository.GetFeedById(feed.ID);

            Assert.Equal(0, Requests("menu-other.xml"));
            // Sorted by name, so the check does not depend on the order the downloads finished.
            Assert.Equal(new[] { "menu-ep1.wav", "menu-ep2.wav" }, feed.Tracks.Select(t => Path.GetFileName(t.TrackPath)).OrderBy(n => n));
            Assert.True(File.Exists(Path.Combine(feed.FeedPath, "menu-ep1.wav")));
            // "Processing..." is shown during the run; the final title counts both downloads.
            Assert.Contains("Processing...", m_App.Ui(() => m_Titles.ToArray()));
            Assert.Equal("Downloaded 2 of 2!", LastTitle());

            // The report opens the FeedContent view and the log names the feed; the test then
            // returns to Feeds so the next test starts there.
            m_App.Ui(delegate { CommandManager.CmdShowUpdateReport(); });
            Assert.Equal(ViewNames.FeedContent, m_App.Ui(() => ViewManager.CurrentViewName));
            Assert.Contains("Menu Update", File.ReadAllText(Configuration.FeedUpdateLogFilePath));
            m_App.Ui(delegate { CommandManager.CmdGoToView(ViewNames.Feeds); });
        }

        [Fact]
        public void UpdatingOneFeedAndThenTheFailedFeedsFetchesOnlyThose()
        {
            // Served.Rss has not been called for later.xml yet, so this feed's first fetch fails;
            // it is called before the second batch.
            Feed failing = Served.AddFeed(m_App, "Failing", Served.Server.BaseUrl + "later.xml", null);
            Served.AddFeed(m_App, "Fine", Served.Rss("fine.xml"), null);

            // A batch for this one feed only, which is why fine.xml is never requested.
            m_App.Ui(delegate { CommandManager.CmdStartBatchUpdate(failing); });
            WaitUntilIdle();
            Assert.True(failing.UpdateFailed);
            Assert.Equal("Update Completed!", LastTitle());

            Served.Rss("later.xml");
            m_App.Ui(delegate { m_Titles.Clear(); CommandManager.CmdStartBatchUpdateForFailedFeeds(); });
            WaitUntilIdle();
            Assert.Equal("Update Completed!", LastTitle());
            Assert.False(failing.UpdateFailed);
            // Two requests: the failed one and the retry; the feed that never failed is not
            // fetched.
            Assert.Equal(2, Requests("later.xml"));
            Assert.Equal(0, Requests("fine.xml"));

            // Nothing failed any more: an empty batch has nothing to download.
            m_App.Ui(delegate { m_Titles.Clear(); CommandManager.CmdStartBatchUpdateForFailedFeeds(); });
            WaitUntilIdle();
            Assert.Equal("Nothing to Download!", LastTitle());
        }

        [Fact]
        public void StopEndsARunningUpdateAsCanceled()
        {
            Served.AddFeed(m_App, "Slow", Served.Server.BaseUrl + "slow.xml", null);
            // The server holds requests for slow.xml until SlowRelease is set, keeping the batch
            // running.
            File.WriteAllText(Path.Combine(Served.Server.Root, "slow.xml"), "<rss version=\"2.0\"><channel><title>slow</title></channel></rss>");
            m_App.Ui(delegate { CommandManager.CmdStartBatchUpdate(CategoryManager.AllFeeds); });
            // Waits until the request has arrived, so the stop lands on a running update.
            Assert.True(Served.Server.SlowRequested.WaitOne(10000));
            m_App.Ui(delegate { CommandManager.CmdTerminateBatchUpdate(); });
            // Released only after the stop, so the fetch returns and the batch ends as canceled.
            Served.Server.SlowRelease.Set();
            WaitUntilIdle();
            Assert.Equal("Canceled!", LastTitle());
        }

        [Fact]
        public void StartUpUpdatesAllFeedsOnlyWhenTheOptionIsSet()
        {
            Served.AddFeed(m_App, "Startup", Served.Rss("startup.xml"), null);
            // Empty arguments with UpdateOnStartup off: the start-up path fetches nothing.
            StartAutoUpdate(new CmdArgs());
            WaitUntilIdle();
            Assert.Equal(0, Requests("startup.xml"));

            m_App.Ui(delegate { Configuration.UpdateOnStartup = true; });
            StartAutoUpdate(new CmdArgs());
            // The option is turned off right after the start; the one request below shows the run
            // had already read it.
            m_App.Ui(delegate { Configuration.UpdateOnStartup = false; });
            WaitUntilIdle();
            Assert.Equal(1, Requests("startup.xml"));
        }

        [Fact]
        public void ACommandLineCategoryIsUpdatedAtStartUpAndAutoexitClosesTheAppAfterIt()
        {
            Served.AddFeed(m_App, "Cmd News", Served.Rss("cmd-news.xml"), "CmdNews");
            Served.AddFeed(m_App, "Cmd Other", Served.Rss("cmd-other.xml"), null);
            Delegate[] onCompleted = null;
            m_App.Ui(delegate
                     {
                         StartAutoUpdate(new CmdArgs(new[] { "CmdNews", "autoexit" }));
                         // keep the shared app open: note the exit the batch would run, then take it off
                         FieldInfo completed = typeof(UpdateAndDownloadManager).GetField("UpdateAndDownloadBatchCompleted", BindingFlags.Static | BindingFlags.NonPublic);
                         // The invocation list is copied before the exit handler is removed, to
                         // prove the autoexit argument had attached it.
                         onCompleted = ((Delegate)completed.GetValue(null)).GetInvocationList();
                         // Taking the handler off keeps the shared app open when the batch ends.
                         UpdateAndDownloadManager.UpdateAndDownloadBatchCompleted -= CommandManager.CmdExitApplication;
                     });
            WaitUntilIdle();
            // Replaces the stored start arguments with empty ones, so autoexit is no longer held
            // by the form.
            StartAutoUpdate(new CmdArgs());
            Assert.Contains(onCompleted, d => d.Method.Name == "CmdExitApplication");
            Assert.Equal(1, Requests("cmd-news.xml"));
            Assert.Equal(0, Requests("cmd-other.xml"));

            // Parsing alone: bpallfeeds selects all feeds without exit, and no arguments give
            // CategoryNull.
            CmdArgs all = new CmdArgs(new[] { "bpallfeeds" });
            Assert.Same(CategoryManager.AllFeeds, all.CategoryToUpdate);
            Assert.False(all.ExitAfterUpdate);
            Assert.Same(CategoryManager.CategoryNull, new CmdArgs(new string[0]).CategoryToUpdate);
        }

        [Fact]
        public void TheSchedulersMessageUpdatesTheCategoryOfItsTask()
        {
            Served.AddFeed(m_App, "Scheduled", Served.Rss("scheduled.xml"), "SchedCat");
            Served.AddFeed(m_App, "Not Scheduled", Served.Rss("unscheduled.xml"), null);
            // An event one hour ahead that repeats daily; the category name SchedCat is in the
            // operation's parameter string.
            ScheduledTask task = new ScheduledTask(new Event(DateTime.Now.AddHours(1), 1, new TimeSpan(1, 0, 0, 0)),
                                                   new OperationStartBeyondPodUpdate().CreateInstance("SchedCat|1|"));
            TaskRepository.RegisterTask(task);
            // Registered and saved so that ExecuteTaskFor can find the task; the finally block
            // removes it even when an assert fails.
            TaskRepository.SaveRepository();
            try
            {
                // as the runner does when the task's time comes: the operation posts to the app's window
                Assert.True(TaskRepository.ExecuteTaskFor(task.TaskID));
                // Waits on the request count rather than on idle, because the update begins only
                // after the app handles the posted message.
                Assert.True(m_App.WaitFor(() => Requests("scheduled.xml") == 1, 10000), "the app did not update the task's category");
                WaitUntilIdle();
                Assert.Equal(0, Requests("unscheduled.xml"));
            }
            finally
            {
                TaskRepository.UnregisterTask(task);
                TaskRepository.SaveRepository();
            }
        }
    }
}
