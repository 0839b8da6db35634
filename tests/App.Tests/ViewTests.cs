/*
 * Plays tracks through ViewManager.MediaPlayer and checks positions, play states, skips, volume,
 * end-of-track handling and delayed deletion, then switches views and checks visibility, title and
 * menu. Every call that touches the player or the views goes through m_App.Ui, and states that
 * change later are polled with WaitFor. The constructor resets the end action to PlayNext and
 * switches transitions off, because single tests change both in the app the collection shares.
 * Start is the common entry: it adds a feed with tracks of the given lengths in seconds and starts
 * the first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using symenia.Mobile.EvviDor;
using symenia.Mobile.EvviDor.Controls;
using symenia.Mobile.EvviDor.Controls.Players.WindowsMediaPlayer;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.Forms;
using symenia.Mobile.EvviDor.Objects;
using Xunit;
using MoveDirection = symenia.Mobile.EvviDor.Objects.Helpers.MoveDirection;
using ViewNames = symenia.Mobile.EvviDor.Objects.Helpers.ViewNames;

namespace App.Tests
{
    /// <summary>
    /// The player's transport and end-of-track rules through MediaPlayerView against the media
    /// player stand-in, and the view switch through ViewManager.
    /// </summary>
    [Collection("App")]
    public class ViewTests
    {
        private readonly AppFixture m_App;

        public ViewTests(AppFixture app)
        {
            m_App = app;
            m_App.Ui(delegate
                     {
                         Configuration.MediaEndAction = CoreHelper.MediaEndAction.PlayNext;
                         Configuration.EnableScreenTransitions = false;
                     });
        }

        private MediaPlayerView Player
        {
            // Read from ViewManager on every use, so it is always the player the app holds now.
            get { return ViewManager.MediaPlayer; }
        }

        /// <summary>
        /// Plays tracks from the first and waits until the player reports playing; then pauses it
        /// when asked, so that positions hold still.
        /// </summary>
        private TrackList Start(bool pause, params int[] seconds)
        {
            TrackList tracks = m_App.AddFeedWithTracks(seconds);
            m_App.Ui(delegate { Player.PlayTracks(tracks, tracks[0]); });
            // Both the player and the track's own state must report play within three seconds.
            Assert.True(m_App.WaitFor(() => Player.IsPlaying && tracks[0].CurrentPlayState == Track.PlayMode.Play, 3000));
            if (pause)
            {
                m_App.Ui(delegate { Player.Pause(); });
                Assert.True(m_App.WaitFor(() => tracks[0].CurrentPlayState == Track.PlayMode.Pause, 3000));
            }
            return tracks;
        }

        #region Transport
        [Fact]
        public void APlayingTrackAdvancesAndIsReportedPlaying()
        {
            List<Track> reported = new List<Track>();
            // Subscribed before Start so the first state change of the new track is recorded.
            m_App.Ui(delegate { Player.MediaPlayerPlayStateChanged += reported.Add; });
            TrackList tracks = Start(false, 60, 60);

            double first = m_App.Ui(() => Player.CurrentStreamPosition);
            Thread.Sleep(400);
            // 400 ms of play should move the position by at least 0.3 s, which leaves room for
            // timer jitter.
            Assert.True(m_App.Ui(() => Player.CurrentStreamPosition) >= first + 0.3);
            Assert.Same(tracks[0], m_App.Ui(() => Player.CurrentTrack));
            Assert.Equal(60, m_App.Ui(() => Player.CurrentStreamDuration), 1);
            Assert.Contains(tracks[0], reported);
        }

        [Fact]
        public void PauseAndStopKeepThePlayedTimeAndPlayResumesFromIt()
        {
            TrackList tracks = Start(true, 60);
            double paused = m_App.Ui(() => Player.CurrentStreamPosition);
            // Pausing writes the player's position into the track's PlayedTime.
            Assert.Equal(paused, tracks[0].PlayedTime);
            Assert.Equal(60, tracks[0].TotalTime, 1);
            Thread.Sleep(300);
            // After 300 ms paused, the position has not moved.
            Assert.Equal(paused, m_App.Ui(() => Player.CurrentStreamPosition));

            // The position is set to 20 just before Stop; PlayedTime 20 afterwards shows Stop
            // keeps the position rather than resetting it.
            m_App.Ui(delegate { Player.CurrentStreamPosition = 20; Player.Stop(); });
            Assert.True(m_App.WaitFor(() => tracks[0].CurrentPlayState == Track.PlayMode.Stop, 3000));
            Assert.Equal(20, tracks[0].PlayedTime);

            m_App.Ui(delegate { Player.PlayPause(); });
            Assert.True(m_App.WaitFor(() => Player.IsPlaying && tracks[0].CurrentPlayState == Track.PlayMode.Play, 3000));
            // PlayPause from the stopped state resumes at 20 or later, not at 0.
            Assert.True(m_App.Ui(() => Player.CurrentStreamPosition) >= 20);
        }

        [Fact]
        public void ATrackWithSavedProgressPlaysOnFromIt()
        {
            TrackList tracks = m_App.AddFeedWithTracks(60);
            // PlayedTime is set before PlayTracks, so playback starts from it.
            m_App.Ui(delegate { tracks[0].PlayedTime = 20; Player.PlayTracks(tracks, tracks[0]); });
            Assert.True(m_App.WaitFor(() => Player.IsPlaying && Player.CurrentStreamPosition >= 20, 3000));
        }

        [Fact]
        public void EachPlayerSkinHasTheSizeItsFileGives()
        {
            string a = Path.Combine(m_App.Root, "a.skn"), b = Path.Combine(m_App.Root, "b.skn");
            File.WriteAllText(a, "Dimensions 200, 50");
            File.WriteAllText(b, "Dimensions 320, 60");
            // Each size comes from the Dimensions line of its own file, so the two skins differ.
            Assert.Equal(new Size(200, 50), new WMPSkin(null, a, false).SkinSize);
            Assert.Equal(new Size(320, 60), new WMPSkin(null, b, false).SkinSize);
        }

        [Fact]
        public void SkipsMoveByTheConfiguredIntervalsAndStayInsideTheTrack()
        {
            Start(true, 60);
            Func<double> position = () => m_App.Ui(() => Player.CurrentStreamPosition);
            m_App.Ui(delegate
                     {
                         Configuration.ShortSkipInterval = 7;
                         Configuration.LongSkipInterval = 20;
                         Player.CurrentStreamPosition = 10;
                         // Worked trace with short 7 and long 20: 10 + 7 = 17, then 17 + 20 = 37,
                         // then 37 − 7 − 20 = 10.
                         Player.SkipShort(MoveDirection.Forward);
                     });
            Assert.Equal(17, position());
            m_App.Ui(delegate { Player.SkipLong(MoveDirection.Forward); });
            Assert.Equal(37, position());
            m_App.Ui(delegate { Player.SkipShort(MoveDirection.Back); Player.SkipLong(MoveDirection.Back); });
            Assert.Equal(10, position());
            m_App.Ui(delegate { Player.SkipLong(MoveDirection.Back); });
            // 10 − 20 would be negative, so the position stops at 0.
            Assert.Equal(0, position());
            m_App.Ui(delegate { Player.CurrentStreamPosition = 50; Player.SkipLong(MoveDirection.Forward); });
            // 50 + 20 = 70 is past the 60-second end, so the position stops at 59, one second
            // short of the end.
            Assert.Equal(59, position());
        }

        [Fact]
        public void VolumeStepsByTenBetweenZeroAndHundred()
        {
            Start(true, 60);
            // Raised to 100 first; one more step up leaves it at 100.
            m_App.Ui(delegate { while (Player.VolumeLevel != 100) Player.ChangeVolume(MoveDirection.Forward); });
            m_App.Ui(delegate { Player.ChangeVolume(MoveDirection.Forward); });
            Assert.Equal(100, m_App.Ui(() => Player.VolumeLevel));
            m_App.Ui(delegate { Player.ChangeVolume(MoveDirection.Back); });
            Assert.Equal(90, m_App.Ui(() => Player.VolumeLevel));
            m_App.Ui(delegate { for (int i = 0; i < 10; i++) Player.ChangeVolume(MoveDirection.Back); });
            // From 90, nine steps down reach 0 and the tenth leaves it at 0.
            Assert.Equal(0, m_App.Ui(() => Player.VolumeLevel));
        }

        [Fact]
        public void NextAndPreviousSkipMissingFilesAndEndAtTheListsEnds()
        {
            TrackList tracks = Start(true, 60, 60, 60);
            // With the middle file gone, Next from the first track skips to the third; Back from
            // the first has nothing.
            File.Delete(tracks[1].TrackPath);
            Assert.Same(tracks[2], m_App.Ui(() => Player.GetNextPrevTrack(MoveDirection.Forward)));
            Assert.Null(m_App.Ui(() => Player.GetNextPrevTrack(MoveDirection.Back)));

            m_App.Ui(delegate { Player.SkipTrack(MoveDirection.Forward); });
            Assert.True(m_App.WaitFor(() => Player.CurrentTrack == tracks[2] && Player.IsPlaying, 3000));
            Assert.Null(m_App.Ui(() => Player.GetNextPrevTrack(MoveDirection.Forward)));
            Assert.Same(tracks[0], m_App.Ui(() => Player.GetNextPrevTrack(MoveDirection.Back)));
            // The skip left the first track stopped; Back still passes over the missing middle
            // track.
            Assert.Equal(Track.PlayMode.Stop, tracks[0].CurrentPlayState);
        }
        #endregion

        #region End of track
        [Fact]
        public void AtTheEndTheTrackIsPlayedAndTheNextOneFollows()
        {
            // The first track lasts one second, so it ends well within the five-second wait.
            TrackList tracks = Start(false, 1, 60);
            Assert.True(m_App.WaitFor(() => Player.CurrentTrack == tracks[1] && Player.IsPlaying, 5000));
            Assert.True(tracks[0].IsPlayed);
            Assert.Equal(Track.PlayMode.Stop, tracks[0].CurrentPlayState);
            Assert.Equal(Track.PlayMode.Play, tracks[1].CurrentPlayState);
        }

        [Fact]
        public void WithStopAtEndThePlayerStaysOnTheEndedTrack()
        {
            // Set before Start; the constructor restores PlayNext for the next test.
            m_App.Ui(delegate { Configuration.MediaEndAction = CoreHelper.MediaEndAction.Stop; });
            TrackList tracks = Start(false, 1, 60);
            Assert.True(m_App.WaitFor(() => tracks[0].IsPlayed && tracks[0].CurrentPlayState == Track.PlayMode.Stop, 5000));
            // Gives any follow-up playback time to begin before checking that the player stays
            // idle on the ended track.
            Thread.Sleep(300);
            Assert.False(m_App.Ui(() => Player.IsPlaying));
            Assert.Same(tracks[0], m_App.Ui(() => Player.CurrentTrack));
        }

        [Fact]
        public void GoingToTheEndOfALocalTrackPlaysOnToTheNext()
        {
            TrackList tracks = Start(true, 60, 60);
            // Jumps to the end while paused, then plays; reaching the end marks the track played
            // and moves on.
            m_App.Ui(delegate { CommandManager.CmdGoToTheEndOfTrack(); Player.Play(); });
            Assert.True(m_App.WaitFor(() => Player.CurrentTrack == tracks[1] && Player.IsPlaying, 4000));
            Assert.True(tracks[0].IsPlayed);
        }

        [Fact]
        public void DelayedDeleterDeletesTheTrackOnceThePlayerStopsPlayingIt()
        {
            TrackList tracks = Start(false, 60, 60);
            // The track is still playing, so 1.5 s later its file must still exist.
            m_App.Ui(delegate { new DelayedDeleter().DeleteTrack(tracks[0]); });
            Thread.Sleep(1500);
            Assert.True(File.Exists(tracks[0].TrackPath));

            m_App.Ui(delegate { Player.Stop(); });
            Assert.True(m_App.WaitFor(() => !File.Exists(tracks[0].TrackPath), 3000));
            Assert.Null(m_App.Ui(() => Player.CurrentTrack));
            // Once the file is deleted the player has no current track, and Next then gives the
            // second track.
            Assert.Same(tracks[1], m_App.Ui(() => Player.GetNextPrevTrack(MoveDirection.Forward)));
        }
        #endregion

        #region View switch
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SwitchingViewsShowsOnlyTheNewViewWithItsTitleAndMenu(bool transitions)
        {
            // Started paused so the player has a current track, whose name is compared with the
            // player's title at the end.
            Start(true, 60);
            m_App.Ui(delegate { Configuration.EnableScreenTransitions = transitions; });
            // The sequence returns to Tracks and to Feeds after other views, so switches back to a
            // view already shown are covered too.
            foreach (ViewNames view in new ViewNames[] { ViewNames.Tracks, ViewNames.Player, ViewNames.Tracks, ViewNames.Categories, ViewNames.Feeds, ViewNames.WebBrowser, ViewNames.Feeds })
            {
                m_App.Ui(delegate { CommandManager.CmdGoToView(view); });
                // The checks run in a second Ui call, after the switch call has returned.
                m_App.Ui(delegate
                         {
                             Assert.Equal(view, ViewManager.CurrentViewName);
                             foreach (Control c in Master.MasterForm.Controls)
                                 Assert.Equal(c == ViewManager.CurrentView, c.Visible);
                             Assert.Same(MenuManager.GetMenu(view), Master.MasterForm.Menu);
                             Assert.Equal(ViewManager.CurrentView.Title, Master.MasterForm.Text);
                         });
            }
            Assert.Equal(m_App.Ui(() => Player.CurrentTrack.Name), m_App.Ui(() => Player.Title));
        }

        [Fact]
        public void BackFromTheBrowsersFirstPageReturnsToTheFeedContent()
        {
            m_App.Ui(delegate
                     {
                         // The .invalid domain is reserved and never resolves; the test needs only
                         // the view switch, not the page.
                         CommandManager.NavigateToPublicExternalUrl(new Uri("http://example.invalid/page"), "Example");
                         Assert.Equal(ViewNames.WebBrowser, ViewManager.CurrentViewName);
                         Assert.Equal("Example", Master.MasterForm.Text);
                         CommandManager.CmdGoBack();
                         Assert.Equal(ViewNames.FeedContent, ViewManager.CurrentViewName);
                     });
        }

        [Fact]
        public void SwitchingToTheCurrentViewShowsItAgain()
        {
            m_App.Ui(delegate
                     {
                         CommandManager.CmdGoToView(ViewNames.Feeds);
                         // The current view is hidden by hand; switching to the same view must
                         // show it again.
                         ViewManager.CurrentView.Visible = false;
                         CommandManager.CmdGoToView(ViewNames.Feeds);
                         Assert.True(ViewManager.CurrentView.Visible);
                     });
        }
        #endregion
    }
}
