/*
 * Tests for back navigation and for filtering feeds by category on the shared app fixture. Some
 * tests call CommandManager directly on the UI thread. Others send real key presses to the main
 * window with xdotool and then poll the current view with WaitFor, because those keys arrive
 * through the window system and not through a direct call. Beeps reads a counter from
 * DeviceState's sound.txt, which lets a test check that a back press with nowhere to go only
 * beeps. Tests that change the player or the category filter restore them at the end, because
 * later tests share the same app.
 */
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceStubs;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.Forms;
using symenia.Mobile.EvviDor.Objects;
using symenia.Mobile.EvviDor.UiCore.KineticControls;
using Xunit;
using ViewNames = symenia.Mobile.EvviDor.Objects.Helpers.ViewNames;

namespace App.Tests
{
    /// <summary>
    /// Back navigation and the category filter, through the app's own keys and views.
    /// </summary>
    [Collection("App")]
    public class NavigationTests
    {
        private readonly AppFixture m_App;

        public NavigationTests(AppFixture app)
        {
            m_App = app;
            // Every test starts with transitions off, and the one test that turns them on relies
            // on this constructor to turn them off again for the next test.
            m_App.Ui(delegate { Configuration.EnableScreenTransitions = false; });
        }

        private static int Beeps
        {
            // A missing entry counts as zero beeps.
            get { return int.Parse(DeviceState.Get("sound.txt", "beeps", "0")); }
        }

        [Fact]
        public void BackGoesAsCmdGoBackSays()
        {
            m_App.Ui(delegate
                     {
                         CommandManager.InitializeFeeds();
                         // From Tracks, back returns to Feeds; from Player, back returns to
                         // Tracks.
                         CommandManager.CmdGoToView(ViewNames.Tracks);
                         CommandManager.CmdGoBack();
                         Assert.Equal(ViewNames.Feeds, ViewManager.CurrentViewName);

                         CommandManager.CmdGoToView(ViewNames.Player);
                         CommandManager.CmdGoBack();
                         Assert.Equal(ViewNames.Tracks, ViewManager.CurrentViewName);

                         // Closing from another view returns to the feeds and keeps the app open.
                         Master.MasterForm.Close();
                         Assert.Equal(ViewNames.Feeds, ViewManager.CurrentViewName);
                         Assert.True(Master.MasterForm.Visible);

                         // At the root of the feeds with nothing to play, back only beeps.
                         ViewManager.MediaPlayer.ClearPlaylist();
                         // Counted before and after the back command, so beeps from earlier tests
                         // do not matter.
                         int beeps = Beeps;
                         CommandManager.CmdGoBack();
                         Assert.Equal(ViewNames.Feeds, ViewManager.CurrentViewName);
                         Assert.Equal(beeps + 1, Beeps);
                     });
        }

        /// <summary>
        /// A real key press on the app's window, once the view is shown.
        /// </summary>
        private void PressKey(string key)
        {
            // Gives the view time to be shown before the key is sent.
            Thread.Sleep(300);
            // The window handle has to be read on the UI thread. windowfocus --sync waits for the
            // focus before sending the key, and WaitForExit makes sure the key has been sent
            // before the test starts polling.
            System.Diagnostics.Process.Start("xdotool", "windowfocus --sync " + m_App.Ui(() => Master.MasterForm.Handle.ToInt64()) + " key " + key).WaitForExit();
        }

        [Fact]
        public void AnEscapeKeyPressGoesBackOneStep()
        {
            var tracks = m_App.AddFeedWithTracks(30, 30);
            m_App.Ui(delegate
                     {
                         // As the app starts: each change of view is animated.
                         Configuration.EnableScreenTransitions = true;
                         // Starting playback first gives the player view a track; Escape from the
                         // player is expected to land on Tracks.
                         ViewManager.MediaPlayer.PlayTracks(tracks, tracks[0]);
                         CommandManager.CmdGoToView(ViewNames.Player);
                     });
            PressKey("Escape");
            // Waits until the view leaves the player, then sleeps so the animated transition can
            // finish before the final view name is read.
            Assert.True(m_App.WaitFor(() => ViewManager.CurrentViewName != ViewNames.Player, 3000));
            Thread.Sleep(300);
            Assert.Equal(ViewNames.Tracks, m_App.Ui(() => ViewManager.CurrentViewName));

            // From the categories, with something played: back to the feeds, not on to the player.
            m_App.Ui(delegate { CommandManager.CmdGoToView(ViewNames.Categories); ((Control)ViewManager.CurrentView).Focus(); });
            PressKey("Escape");
            Assert.True(m_App.WaitFor(() => ViewManager.CurrentViewName != ViewNames.Categories, 3000));
            Thread.Sleep(300);
            Assert.Equal(ViewNames.Feeds, m_App.Ui(() => ViewManager.CurrentViewName));
            // Stops playback and rebuilds the feeds so later tests start without a current track.
            m_App.Ui(delegate { ViewManager.MediaPlayer.Stop(); CommandManager.InitializeFeeds(); });
        }

        [Fact]
        public void ThePlayersKeysPauseAndLeaveIt()
        {
            var tracks = m_App.AddFeedWithTracks(30, 30);
            m_App.Ui(delegate
                     {
                         ViewManager.MediaPlayer.PlayTracks(tracks, tracks[0]);
                         CommandManager.CmdGoToView(ViewNames.Player);
                     });
            Assert.True(m_App.WaitFor(() => ViewManager.MediaPlayer.IsPlaying, 3000));
            // Return on the player pauses playback and Left leaves it for Feeds, each checked by
            // polling for up to three seconds.
            PressKey("Return");
            Assert.True(m_App.WaitFor(() => !ViewManager.MediaPlayer.IsPlaying, 3000));
            PressKey("Left");
            Assert.True(m_App.WaitFor(() => ViewManager.CurrentViewName == ViewNames.Feeds, 3000));
            m_App.Ui(delegate { ViewManager.MediaPlayer.Stop(); CommandManager.InitializeFeeds(); });
        }

        [Fact]
        public void ChoosingACategoryFiltersTheFeedsAndIsRemembered()
        {
            m_App.AddFeedWithTracks(1);
            m_App.Ui(delegate
                     {
                         CategoryManager.AddCategory("Filtered");
                         FeedCategory category = CategoryManager.GetCategoryByValue("Filtered");
                         // The first feed under the root is taken as the one the fixture just
                         // added.
                         Feed inCategory = FeedRepository.RootFeed.Feeds[0];
                         inCategory.Categories.Primary = category;

                         CommandManager.CmdGoToView(ViewNames.Categories);
                         KineticListView categories = (KineticListView)ViewManager.CurrentView;
                         // Selects the category's row by its index in the categories view's items.
                         categories.SelectedIndex = ViewManager.Categories.Items.IndexOf(category);
                         // Calls the private OnItemBodyClicked handler with the selected index, as
                         // a tap on the row would.
                         typeof(KineticListView).GetMethod("OnItemBodyClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                                                .Invoke(categories, new object[] { categories.SelectedIndex });

                         Assert.Equal(ViewNames.Feeds, ViewManager.CurrentViewName);
                         Assert.Same(category, Configuration.ActiveFeedCategory);
                         // With the filter active, only the feed in the category is listed.
                         Assert.Equal(1, ((KineticListView)ViewManager.CurrentView).ItemCount);
                         Assert.Same(inCategory, ViewManager.Feeds.SelectedFeed);

                         // Restores the all-feeds filter so the other tests see every feed.
                         Configuration.ActiveFeedCategory = CategoryManager.AllFeeds;
                         CommandManager.InitializeFeeds();
                     });
        }
    }
}
