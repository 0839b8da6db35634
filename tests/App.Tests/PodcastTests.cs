/*
 * Modal answers the dialogs and message boxes that the app's commands show, and PodcastTests
 * drives the podcast commands through it. Answer starts a 100 ms timer on the UI thread and then
 * runs the command. Each tick looks for one modal form it has not seen, records its text, and
 * hands it to the answer with the same index from within that form's message loop. A depth counter
 * makes only the innermost Answer respond while nested calls run. The tests read the tracks view's
 * rows through its private BuildNativeControlItems. Phone, power and opener events go through
 * DeviceState files, which the tests write or read and then poll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceStubs;
using symenia.Mobile.EvviDor.Controls;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.Forms;
using symenia.Mobile.EvviDor.Objects;
using Xunit;
using ItemData = symenia.Mobile.EvviDor.UiCore.KineticControls.KineticListView.ListViewItemData;
using ViewNames = symenia.Mobile.EvviDor.Objects.Helpers.ViewNames;
using Timer = System.Windows.Forms.Timer;

namespace App.Tests
{
    /// <summary>
    /// Modal dialogs and message boxes shown on the app's UI thread, answered from a timer there.
    /// </summary>
    internal static class Modal
    {
        /// <summary>
        /// Number of Answer calls in progress. It is static and used only from the UI thread, so
        /// nested calls see each other's depth.
        /// </summary>
        private static int s_Depth;

        /// <summary>
        /// Runs open (on the UI thread) and gives each modal form it shows, nested or one after
        /// another, to the next answer (forms beyond the answers are closed); returns the texts of
        /// the forms in the order they were shown. An answer may itself call Answer: the innermost
        /// call answers the forms shown meanwhile.
        /// </summary>
        public static List<string> Answer(Action open, params Action<Form>[] answers)
        {
            List<string> shown = new List<string>();
            // Forms already open before the command runs are marked as seen, so they are never
            // answered.
            List<Form> seen = Application.OpenForms.Cast<Form>().ToList();
            // Each call keeps its own depth; while a nested call is active, the outer call's timer
            // ticks return without doing anything.
            int depth = ++s_Depth;
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
                          {
                              if (depth != s_Depth)
                                  return;
                              // Works on a copy of OpenForms, because forms can open or close
                              // while the loop runs.
                              foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                              {
                                  // Non-modal forms are ignored, and each modal form is answered
                                  // only once.
                                  if (!form.Modal || seen.Contains(form))
                                      continue;
                                  seen.Add(form);
                                  // A message box paints its text: read it from the box's own fields.
                                  string text = form.Text;
                                  // Appends each private string field declared on the form's own
                                  // type. For example, a box titled "Delete" whose message field
                                  // holds "remove the selected file?" is recorded as "Delete
                                  // remove the selected file?".
                                  foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                                      if (field.FieldType == typeof(string))
                                          text += " " + field.GetValue(form);
                                  shown.Add(text);
                                  // The form's position in shown picks its answer, so the third
                                  // form shown gets answers[2].
                                  int next = shown.Count - 1;
                                  // answered from the form's own message loop, where the boxes it opens are answered in turn
                                  form.BeginInvoke((MethodInvoker)delegate
                                                                  {
                                                                      if (next < answers.Length)
                                                                          answers[next](form);
                                                                      else
                                                                          form.Close();
                                                                  });
                                  // Only one new form is taken per tick; any other form is found
                                  // 100 ms later.
                                  return;
                              }
                          };
            timer.Start();
            // The timer is disposed and the depth restored even when the command throws; forms
            // shown after open returns are not recorded.
            try
            {
                open();
            }
            finally
            {
                timer.Dispose();
                s_Depth--;
            }
            return shown;
        }

        public static Action<Form> Press(DialogResult result)
        {
            // Setting DialogResult on a modal form closes it with that result.
            return delegate(Form form) { form.DialogResult = result; };
        }

        public static object Member(object target, string name)
        {
            // Reads a private instance field declared on the target's runtime type, such as a
            // dialog's control.
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static void Click(object target, string handler)
        {
            // Calls a private event handler with a null sender and EventArgs.Empty, as a click
            // would.
            target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// What the stand-in opener and programs were asked to open, oldest first.
        /// </summary>
        public static List<string> Opened()
        {
            List<string> opened = new List<string>();
            // Each entry becomes "key=value", so an opened file reads as "opened=" followed by its
            // path.
            foreach (KeyValuePair<string, string> entry in DeviceState.Read("opened.txt"))
                opened.Add(entry.Key + "=" + entry.Value);
            return opened;
        }
    }

    /// <summary>
    /// The podcast jobs: listing, played state, deleting, playing in the app's player and outside
    /// it, and the phone and screen around playing; then the delete-and-play-next rule.
    /// </summary>
    [Collection("App")]
    public class PodcastTests
    {
        private readonly AppFixture m_App;

        public PodcastTests(AppFixture app)
        {
            m_App = app;
            // PlayNext and the one-feed view are the state the tests below expect; xUnit runs this
            // before each test.
            m_App.Ui(delegate
                     {
                         Configuration.EnableScreenTransitions = false;
                         Configuration.MediaEndAction = CoreHelper.MediaEndAction.PlayNext;
                         Configuration.ShowAllPodcastsInCategory = false;
                     });
        }

        /// <summary>
        /// The tracks view cast to its concrete type, so its rows and selection can be read.
        /// </summary>
        private static KineticTracksView Tracks
        {
            get { return (KineticTracksView)ViewManager.Tracks; }
        }

        /// <summary>
        /// Looks the track up again by its path, so that after FeedRepository.Refresh the
        /// assertions use the instance the store now holds.
        /// </summary>
        private static Track Live(Track track)
        {
            return FeedRepository.GetTrackByPath(track.TrackPath);
        }

        private static List<ItemData> Shown()
        {
            // Calls the private row builder, which gives the data the view would draw: group,
            // image, texts and highlight.
            return (List<ItemData>)typeof(KineticTracksView).GetMethod("BuildNativeControlItems", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Tracks, null);
        }

        private static ItemData ShownFor(Track track)
        {
            // Rows are built in the order of Items, so the track's index in Items picks its row.
            return Shown()[Tracks.Items.IndexOf(track)];
        }

        /// <summary>
        /// Opens the feed's podcasts and selects the podcast, as the Podcasts key and the list do.
        /// </summary>
        private static void Select(Track track)
        {
            // Opens the feed's podcasts first and then selects the track, so the command after
            // this acts on that row.
            CommandManager.OpenDefaultFeedView(track.ParentFeed);
            ViewManager.Tracks.SelectedTrack = track;
        }

        #region Jobs
        [Fact]
        public void PodcastsAreListedForAFeedOrAllFeedsSortedGroupedAndWithTheirState()
        {
            // The first feed gets two tracks and the second gets one.
            TrackList first = m_App.AddFeedWithTracks(60, 60);
            TrackList second = m_App.AddFeedWithTracks(60);
            m_App.Ui(delegate
                     {
                         CoreHelper.SortOrder order = Configuration.TracksSortOrder;
                         Configuration.TracksSortOrder = CoreHelper.SortOrder.ByNameDesc;
                         Configuration.GroupByFeedIfShowingCategoryTracks = false;
                         // The settings reload the store, which sorts each feed's podcasts.
                         FeedRepository.Refresh();
                         Track played = Live(first[0]), other = Live(first[1]), downloading = Live(second[0]);
                         played.MarkPlayed();
                         // A URL and a partial size make the track show as downloading: 1000 of
                         // 4000 bytes is 25%, which the "25% of" check reads.
                         downloading.Url = "http://127.0.0.1:9/t0.wav";
                         downloading.DownloadSize = 4000;
                         downloading.DownloadedPortion = 1000;
                         try
                         {
                             // One feed's podcasts in the configured order too.
                             CommandManager.OpenDefaultFeedView(played.ParentFeed);
                             Assert.Equal(ViewNames.Tracks, ViewManager.CurrentViewName);
                             // By name descending, other comes before played.
                             Assert.Equal(new Track[] { other, played }, Tracks.Items.ToArray());
                             ItemData item = ShownFor(played);
                             Assert.Equal(played.ParentFeed.Name, item.Group);
                             Assert.Same(FeedImageList.PlayedTrackImage, item.PrimaryImage);
                             Assert.Equal(1, item.PercentHighlighted);
                             Assert.Equal(CoreHelper.FormatDate(played.LastModifiedDate), item.SecondaryText);
                             Assert.Same(FeedImageList.TrackImage, ShownFor(other).PrimaryImage);

                             // All feeds, in the configured order (by name, descending).
                             CommandManager.CmdToggleTrackViewAll();
                             Assert.True(Configuration.ShowAllPodcastsInCategory);
                             Assert.Contains(downloading, Tracks.Items);
                             Assert.True(Tracks.Items.IndexOf(other) < Tracks.Items.IndexOf(played));
                             Assert.Null(ShownFor(other).Group);
                             Assert.Contains("25% of", ShownFor(downloading).SecondaryText);
                             Assert.Same(FeedImageList.DownloadingTrackImage, ShownFor(downloading).PrimaryImage);

                             // Grouped by feed: each feed's podcasts together, under its name.
                             CommandManager.CmdToggleGroupTracksByFeed();
                             Assert.True(Configuration.GroupByFeedIfShowingCategoryTracks);
                             // With grouping on, the two tracks of the first feed are next to each
                             // other, so their indexes differ by exactly 1.
                             Assert.Equal(1, Math.Abs(Tracks.Items.IndexOf(other) - Tracks.Items.IndexOf(played)));
                             Assert.Equal(downloading.ParentFeed.Name, ShownFor(downloading).Group);

                             // Back to the selected feed.
                             CommandManager.CmdToggleGroupTracksByFeed();
                             ViewManager.Feeds.SelectedFeed = played.ParentFeed;
                             CommandManager.CmdToggleTrackViewAll();
                             Assert.False(Configuration.ShowAllPodcastsInCategory);
                             Assert.Same(played.ParentFeed, ViewManager.Tracks.GetFeedFilter());
                         }
                         finally
                         {
                             // Restored in finally so that a failed assertion does not leave the
                             // shared settings changed for later tests.
                             Configuration.TracksSortOrder = order;
                             Configuration.GroupByFeedIfShowingCategoryTracks = false;
                             Configuration.ShowAllPodcastsInCategory = false;
                             downloading.Url = null;
                             CommandManager.InitializeFeeds();
                         }
                     });
        }

        [Fact]
        public void PlayedStateIsSetResetAndToggledOnTheSelectedPodcast()
        {
            TrackList tracks = m_App.AddFeedWithTracks(60);
            m_App.Ui(delegate
                     {
                         Track track = tracks[0];
                         Select(track);
                         // Set, reset and two toggles on the selected podcast, with the row image
                         // following the played state.
                         CommandManager.CmdSetTrackPlayedStatus();
                         Assert.True(track.IsPlayed);
                         Assert.Same(FeedImageList.PlayedTrackImage, ShownFor(track).PrimaryImage);
                         CommandManager.CmdResetTrackPlayedStatus();
                         Assert.False(track.IsPlayed);
                         CommandManager.CmdToggleTrackPlayedStatus();
                         Assert.True(track.IsPlayed);
                         CommandManager.CmdToggleTrackPlayedStatus();
                         Assert.False(track.IsPlayed);
                         Assert.Same(FeedImageList.TrackImage, ShownFor(track).PrimaryImage);
                         CommandManager.InitializeFeeds();
                     });
        }

        [Fact]
        public void DeletingAPodcastAsksFirstThenRemovesItsFileAndItsRow()
        {
            TrackList tracks = m_App.AddFeedWithTracks(60, 60, 60);
            m_App.Ui(delegate
                     {
                         Select(tracks[0]);
                         // Keeps a copy of the three rows, because deleting changes Items.
                         Track[] shown = Tracks.Items.ToArray();
                         Select(shown[2]);
                         // No keeps the file; [0] is the text of the confirmation box.
                         string asked = Modal.Answer(CommandManager.DeleteSelectedTrack, Modal.Press(DialogResult.No))[0];
                         Assert.Contains("remove the selected file", asked);
                         Assert.True(File.Exists(shown[2].TrackPath));

                         // The last row: the one above it is selected then.
                         Modal.Answer(CommandManager.DeleteSelectedTrack, Modal.Press(DialogResult.Yes));
                         Assert.False(File.Exists(shown[2].TrackPath));
                         Assert.DoesNotContain(shown[2], Tracks.Items);
                         Assert.Null(FeedRepository.GetTrackByPath(shown[2].TrackPath));
                         Assert.Equal(2, Tracks.Items.Count);
                         // After the third row is removed, the row above it (index 1) is selected.
                         Assert.Same(shown[1], Tracks.SelectedTrack);

                         // A row above the selected one: the selection stays on its podcast.
                         FeedRepository.DeleteTrack(shown[0], true);
                         Assert.Same(shown[1], Tracks.SelectedTrack);
                         CommandManager.InitializeFeeds();
                     });
        }

        [Fact]
        public void PlayedPodcastsOfTheFeedOrEverywhereAndOldOnesAreDeleted()
        {
            TrackList a = m_App.AddFeedWithTracks(60, 60, 60);
            TrackList b = m_App.AddFeedWithTracks(60, 60);
            // Makes a2 an hour older than the other files; the Refresh below picks up the new
            // time.
            File.SetLastWriteTime(a[2].TrackPath, DateTime.Now.AddHours(-1));
            m_App.Ui(delegate
                     {
                         FeedRepository.Refresh();
                         Track a0 = Live(a[0]), a1 = Live(a[1]), a2 = Live(a[2]), b0 = Live(b[0]), b1 = Live(b[1]);
                         a0.MarkPlayed();
                         b0.MarkPlayed();
                         CommandManager.OpenDefaultFeedView(a0.ParentFeed);
                         // Yes confirms the delete and OK closes the message that follows; only
                         // the played track of the open feed is removed.
                         Modal.Answer(CommandManager.CmdDeletePlayedInFeed, Modal.Press(DialogResult.Yes), Modal.Press(DialogResult.OK));
                         Assert.False(File.Exists(a0.TrackPath));
                         Assert.True(File.Exists(b0.TrackPath));
                         Assert.True(File.Exists(a1.TrackPath));

                         Modal.Answer(CommandManager.CmdDeleteAllPlayedTracks, Modal.Press(DialogResult.Yes), Modal.Press(DialogResult.OK));
                         Assert.False(File.Exists(b0.TrackPath));
                         Assert.True(File.Exists(b1.TrackPath));

                         // Old: beyond the feed's most kept, the oldest go first.
                         a2.ParentFeed.MaxEnclosures = 1;
                         Modal.Answer(CommandManager.CmdDeleteOldFeeds, Modal.Press(DialogResult.Yes), Modal.Press(DialogResult.OK));
                         Assert.False(File.Exists(a2.TrackPath));
                         Assert.True(File.Exists(a1.TrackPath));
                         Assert.Equal(new Track[] { a1 }, a1.ParentFeed.Tracks.ToArray());
                         CommandManager.InitializeFeeds();
                     });
        }

        [Fact]
        public void ASelectedPodcastPlaysInTheAppsPlayerWhichKeepsPositionAndVolumeAtExit()
        {
            TrackList tracks = m_App.AddFeedWithTracks(60, 60);
            m_App.Ui(delegate
                     {
                         Select(tracks[0]);
                         // Selecting the podcast starts it in the app's player and switches to the
                         // player view.
                         CommandManager.OnTrackSelected(tracks[0]);
                         Assert.Equal(ViewNames.Player, ViewManager.CurrentViewName);
                     });
            Assert.True(m_App.WaitFor(() => ViewManager.MediaPlayer.IsPlaying && tracks[0].CurrentPlayState == Track.PlayMode.Play, 3000));
            m_App.Ui(delegate
                     {
                         CommandManager.CmdSwitchPlayerView(CoreHelper.PlayerView.Small);
                         Assert.Equal(CoreHelper.PlayerView.Small, Configuration.PlayerView);
                         CommandManager.CmdTogglePlaylist();
                         Assert.Equal(ViewNames.Tracks, ViewManager.CurrentViewName);
                         CommandManager.CmdTogglePlaylist();
                         Assert.Equal(ViewNames.Player, ViewManager.CurrentViewName);
                         // Next and previous move through the feed's list, from tracks[0] to
                         // tracks[1] and back.
                         CommandManager.CmdPlayNextTrack();
                         Assert.Same(tracks[1], ViewManager.MediaPlayer.CurrentTrack);
                         CommandManager.CmdPlayPreviousTrack();
                         Assert.Same(tracks[0], ViewManager.MediaPlayer.CurrentTrack);
                         CommandManager.CmdVolumeDown();
                     });
            // Waits for playback after the volume change, then sleeps before reading the volume.
            Assert.True(m_App.WaitFor(() => ViewManager.MediaPlayer.IsPlaying, 3000));
            Thread.Sleep(300);
            m_App.Ui(delegate
                     {
                         int volume = ViewManager.MediaPlayer.VolumeLevel;
                         // The exit step saves the last path, the volume and the played position,
                         // and writes them to Settings.xml under the install path.
                         CommandManager.OnBeforeApplicationExit();
                         Assert.Equal(tracks[0].TrackPath, Configuration.LastPlayedTrackPath);
                         Assert.Equal(volume, Configuration.VolumeLevel);
                         Assert.True(tracks[0].PlayedTime > 0);
                         Assert.Contains("LastPlayedTrackPath", File.ReadAllText(Path.Combine(AppFixture.InstallPath, "Settings.xml")));
                         // Cleared so that later tests do not start from this track and view.
                         Configuration.LastPlayedTrackPath = "";
                         Configuration.PlayerView = CoreHelper.PlayerView.Large;
                         CommandManager.InitializeFeeds();
                     });
        }

        [Fact]
        public void AFeedWithAnExternalPlayerHandsTracksPlaylistsAndStreamsToTheOpener()
        {
            TrackList tracks = m_App.AddFeedWithTracks(60, 60);
            // A .doc file in the feed's folder; after Refresh it is listed as one of the feed's
            // tracks.
            string document = Path.Combine(Path.GetDirectoryName(tracks[0].TrackPath), "notes.doc");
            File.WriteAllText(document, "not a podcast");
            m_App.Ui(delegate
                     {
                         FeedRepository.Refresh();
                         Track first = Live(tracks[0]), second = Live(tracks[1]), notes = FeedRepository.GetTrackByPath(document);
                         Feed feed = first.ParentFeed;
                         // With an external player, selecting a track hands its path to the
                         // opener. The path is recorded with forward slashes, the track is marked
                         // played, and the selection moves to the next row.
                         feed.FeedPlayer = PlayerIntegration.UseExternalPlayerTrack;
                         Select(first);
                         CommandManager.OnTrackSelected(first);
                         Assert.Equal("opened=" + first.TrackPath.Replace('\\', '/'), Modal.Opened()[Modal.Opened().Count - 1]);
                         Assert.True(first.IsPlayed);
                         Assert.Same(Tracks.Items[Tracks.Items.IndexOf(first) + 1], ViewManager.Tracks.SelectedTrack);

                         // A type no program takes: its message, and the podcast stays unplayed.
                         Select(notes);
                         // A file type that no program opens shows a message box, and the track is
                         // not marked played.
                         string shown = Modal.Answer(delegate { CommandManager.OnTrackSelected(notes); }, Modal.Press(DialogResult.OK))[0];
                         Assert.Contains("Unsupported file format", shown);
                         Assert.False(notes.IsPlayed);

                         // A PLS playlist from the selected podcast on.
                         feed.FeedPlayer = PlayerIntegration.UseExternalPlayerPlaylistPLS;
                         Select(second);
                         CommandManager.OnTrackSelected(second);
                         string playlist = Modal.Opened()[Modal.Opened().Count - 1].Substring("opened=".Length);
                         Assert.Equal(Path.Combine(AppFixture.InstallPath, "Playlist.pls"), playlist);
                         Assert.Contains("File1=" + second.TrackPath, File.ReadAllText(playlist));

                         // A stream: an ASX playlist of the enclosure's address.
                         Track stream = new Track(string.Empty, feed);
                         stream.Url = "http://127.0.0.1:9/episode.mp3";
                         CommandManager.CmdStreamTrack(stream);
                         playlist = Modal.Opened()[Modal.Opened().Count - 1].Substring("opened=".Length);
                         Assert.EndsWith("Playlist.asx", playlist);
                         Assert.Contains("href=\"http://127.0.0.1:9/episode.mp3\"", File.ReadAllText(playlist));

                         feed.FeedPlayer = PlayerIntegration.UseDefault;
                         CommandManager.InitializeFeeds();
                     });
        }

        [Fact]
        public void AnIncomingCallPausesPlayingAndItsEndPlaysOn()
        {
            TrackList tracks = m_App.AddFeedWithTracks(60);
            // The main form's private notification manager; the test starts and stops its call
            // monitoring directly.
            NotificationManager calls = (NotificationManager)Modal.Member(Master.MasterForm, "m_NotificationMgr");
            // Monitoring started again watches each call once.
            m_App.Ui(delegate { calls.StartMonitoring(); Select(tracks[0]); CommandManager.OnTrackSelected(tracks[0]); });
            Assert.True(m_App.WaitFor(() => ViewManager.MediaPlayer.IsPlaying, 3000));
            try
            {
                // Writing 1 to PhoneIncomingCall pauses the track, and writing 0 lets it play on.
                DeviceState.Set("phone.txt", "PhoneIncomingCall", "1");
                Assert.True(m_App.WaitFor(() => tracks[0].CurrentPlayState == Track.PlayMode.Pause, 3000));
                DeviceState.Set("phone.txt", "PhoneIncomingCall", "0");
                Assert.True(m_App.WaitFor(() => ViewManager.MediaPlayer.IsPlaying, 3000));

                // A call while paused leaves the player paused after it.
                m_App.Ui(delegate { CommandManager.CmdPause(); });
                Assert.True(m_App.WaitFor(() => tracks[0].CurrentPlayState == Track.PlayMode.Pause, 3000));
                // Sets a caller id and rings while paused; after the call ends the player is still
                // not playing, checked after fixed 600 ms waits.
                DeviceState.Set("phone.txt", "PhoneCallerId", "5551234");
                DeviceState.Set("phone.txt", "PhoneIncomingCall", "1");
                Thread.Sleep(600);
                DeviceState.Set("phone.txt", "PhoneIncomingCall", "0");
                Thread.Sleep(600);
                Assert.False(m_App.Ui(() => ViewManager.MediaPlayer.IsPlaying));

                // Once monitoring stopped, a call leaves playing alone.
                m_App.Ui(delegate { calls.StopMonitoring(); CommandManager.CmdPlay(); });
                Assert.True(m_App.WaitFor(() => ViewManager.MediaPlayer.IsPlaying, 3000));
                DeviceState.Set("phone.txt", "PhoneIncomingCall", "1");
                Thread.Sleep(600);
                Assert.True(m_App.Ui(() => ViewManager.MediaPlayer.IsPlaying));
            }
            finally
            {
                // Clears both phone entries and restarts monitoring, so later tests start as the
                // app does.
                DeviceState.Set("phone.txt", "PhoneIncomingCall", null);
                DeviceState.Set("phone.txt", "PhoneCallerId", null);
                m_App.Ui(delegate { calls.StartMonitoring(); CommandManager.InitializeFeeds(); });
            }
        }

        [Fact]
        public void WhilePlayingInThePlayerTheScreenGoesOffAfterTenSeconds()
        {
            TrackList tracks = m_App.AddFeedWithTracks(60);
            // Clears the power entry so that only a write made during this test is seen.
            DeviceState.Set("power.txt", "system", null);
            m_App.Ui(delegate
                     {
                         Configuration.AutoScreenOffOnPlayback = true;
                         Select(tracks[0]);
                         CommandManager.OnTrackSelected(tracks[0]);
                     });
            try
            {
                // After eight seconds nothing has been written yet, and the value is expected
                // within the next four, about ten seconds after playback began.
                Thread.Sleep(8000);
                Assert.Equal("", DeviceState.Get("power.txt", "system", ""));
                Assert.True(m_App.WaitFor(() => DeviceState.Get("power.txt", "system", "") == "0x00100000", 4000));
            }
            finally
            {
                m_App.Ui(delegate
                         {
                             // Turns the option off and pauses, so the screen rule does not carry
                             // on into later tests.
                             Configuration.AutoScreenOffOnPlayback = false;
                             CommandManager.CmdPause();
                             CommandManager.InitializeFeeds();
                         });
            }
        }
        #endregion

        #region Delete and play next
        [Fact]
        public void DeleteAndPlayNextDeletesTheCurrentFileAndAtTheLastReturnsToTheFeeds()
        {
            TrackList tracks = m_App.AddFeedWithTracks(60, 60);
            m_App.Ui(delegate
                     {
                         // With an empty playlist the command has nothing to delete and only beeps
                         // once.
                         ViewManager.MediaPlayer.ClearPlaylist();
                         int beeps = int.Parse(DeviceState.Get("sound.txt", "beeps", "0"));
                         CommandManager.CmdDeleteCurrentAndPlayNext();
                         Assert.Equal(beeps + 1, int.Parse(DeviceState.Get("sound.txt", "beeps", "0")));

                         Select(tracks[0]);
                         CommandManager.OnTrackSelected(tracks[0]);
                         // Deletes the playing tracks[0] and moves the player on to tracks[1].
                         CommandManager.CmdDeleteCurrentAndPlayNext();
                         Assert.False(File.Exists(tracks[0].TrackPath));
                         Assert.Same(tracks[1], ViewManager.MediaPlayer.CurrentTrack);
                     });
            Assert.True(m_App.WaitFor(() => ViewManager.MediaPlayer.IsPlaying, 3000));

            // The last one is deleted once the player lets go of it, and the feeds come back.
            m_App.Ui(delegate
                     {
                         // At the last track the feeds view comes back. Its file is removed only
                         // after the stop, so the check polls for up to three seconds.
                         CommandManager.CmdDeleteCurrentAndPlayNext();
                         Assert.Equal(ViewNames.Feeds, ViewManager.CurrentViewName);
                         CommandManager.CmdStop();
                     });
            Assert.True(m_App.WaitFor(() => !File.Exists(tracks[1].TrackPath), 3000));
        }
        #endregion
    }
}
