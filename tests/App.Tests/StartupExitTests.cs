/*
 * Checks start-up and exit of the app on a store and settings written before it runs, and the
 * image loader's search in another resolution folder. StoredAppFixture hands AppFixture a setup
 * delegate that saves one feed and marks it as last selected. StartupExitTests get that fixture
 * through the StoredApp collection, so xUnit creates it once and the exit test closes that one
 * app.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.Forms;
using symenia.Mobile.EvviDor.Objects;
using Xunit;
using ViewNames = symenia.Mobile.EvviDor.Objects.Helpers.ViewNames;

namespace App.Tests
{
    /// <summary>
    /// The app started on a store and settings that the program's own code wrote beforehand.
    /// </summary>
    public class StoredAppFixture : AppFixture
    {
        /// <summary>
        /// Static because the setup delegate is an argument to the base constructor, where C#
        /// allows no reference to the instance; tests read the saved feed's ID from here.
        /// </summary>
        public static Guid StoredFeed;

        public StoredAppFixture()
            : base(delegate(string root)
                   {
                       // RootPath is set first so that SaveRepository writes the store under the
                       // root the fixture supplies.
                       FeedRepository.RootPath = root;
                       Feed feed = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
                       feed.Name = "Stored Feed";
                       feed.FeedUrl = "http://127.0.0.1:9/stored.xml";
                       FeedRepository.RootFeed.Feeds.Add(feed);
                       FeedRepository.SaveRepository();
                       // The chained assignment keeps the same ID in the settings and in
                       // StoredFeed.
                       Configuration.LastSelectedFeed = StoredFeed = feed.ID;
                       Configuration.SaveSettings();
                   })
        {
        }
    }

    [CollectionDefinition("StoredApp")]
    public class StoredAppCollection : ICollectionFixture<StoredAppFixture>
    {
    }

    [Collection("StoredApp")]
    public class StartupExitTests
    {
        private readonly StoredAppFixture m_App;

        public StartupExitTests(StoredAppFixture app)
        {
            m_App = app;
        }

        [Fact]
        public void AnImageOnlyInTheNearbyDpisFolderIsTaken()
        {
            string dir = Path.Combine(Configuration.RssTemplatesPath, "img", "131");
            Directory.CreateDirectory(dir);
            // The image exists only as 131_only131.png inside folder "131", so the lookup for 128
            // has to reach that folder to find it; overwrite is true so a leftover copy does not
            // make the copy throw.
            File.Copy(Path.Combine(Configuration.RssTemplatesPath, "img", "play.png"), Path.Combine(dir, "131_only131.png"), true);
            object image = null;
            // LoadImageForDPI is static and non-public, so it is called by reflection; a
            // background thread does not keep the process alive if the search never ends.
            Thread load = new Thread(delegate() { image = typeof(FeedImageList).GetMethod("LoadImageForDPI", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "only131.png", 128, Color.White }); });
            load.IsBackground = true;
            load.Start();
            // Join returns false if the thread is still running after five seconds.
            bool ended = load.Join(5000);
            // The folder is removed before the asserts, so a failing assert still leaves no extra
            // image behind.
            Directory.Delete(dir, true);
            Assert.True(ended, "the image search does not end");
            Assert.NotEqual(Size.Empty, ((symenia.Mobile.EvviDor.UiCore.ImageData)image).ImageSize);
        }

        [Fact]
        public void StartsOnTheStoredFeedAndExitFromTheMenuSavesTheStore()
        {
            Guid added = Guid.Empty;
            m_App.Ui(delegate
                     {
                         Assert.Equal(ViewNames.Feeds, ViewManager.CurrentViewName);
                         Assert.NotNull(FeedRepository.GetFeedById(StoredAppFixture.StoredFeed));
                         Assert.Equal(StoredAppFixture.StoredFeed, Configuration.LastSelectedFeed);
                         // One item means the list shows just the stored feed.
                         Assert.Equal(1, ((symenia.Mobile.EvviDor.UiCore.KineticControls.KineticListView)ViewManager.CurrentView).ItemCount);
                         Assert.Equal(StoredAppFixture.StoredFeed, ViewManager.Feeds.SelectedFeed.ID);

                         Feed feed = new Feed(Guid.NewGuid(), FeedRepository.RootFeed);
                         feed.Name = "Added Before Exit";
                         feed.FeedUrl = "http://127.0.0.1:9/added.xml";
                         FeedRepository.RootFeed.Feeds.Add(feed);
                         // Reload lets the view list the new feed before it is selected.
                         ViewManager.Feeds.Reload();
                         ViewManager.Feeds.SelectedFeed = feed;
                         added = feed.ID;

                         // The exit command is the last item under the second menu entry; clicking
                         // it ends the app this collection shares.
                         MenuItem menu = MenuManager.GetMenu(ViewNames.Feeds).MenuItems[1];
                         menu.MenuItems[menu.MenuItems.Count - 1].PerformClick();
                     });
            // Waited for outside Ui, since the UI thread ends with the app.
            Assert.True(m_App.WaitForExit(10000), "the app did not close");

            Assert.Contains("Added Before Exit", File.ReadAllText(Configuration.TrackStatePath));
            // The added feed was only selected and never saved by the test, so finding its ID here
            // shows the exit wrote the settings.
            Assert.Contains(added.ToString(), File.ReadAllText(Path.Combine(AppFixture.InstallPath, "Settings.xml")));
        }
    }
}
