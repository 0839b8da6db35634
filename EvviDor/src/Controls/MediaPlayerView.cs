/*
 * The player screen. It hosts the media player control, created on first use (IsPlayerLoaded), and
 * plays a playlist of tracks from a given track: transport, skips by the configured intervals,
 * volume, next and previous track. The player's events keep the track's CurrentPlayState and its
 * played and total time, and are passed on as MediaPlayerPlayStateChanged. At a track's end the
 * track is marked played and, if Configuration.MediaEndAction is PlayNext, the next track of the
 * playlist whose file exists is played. The small view shows the track above a player of its skin's
 * height; the large view gives the whole screen to the player.
 */
namespace symenia.Mobile.EvviDor.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using symenia.Mobile.EvviDor.Controls.Players.WindowsMediaPlayer;
    using symenia.Mobile.EvviDor.FeedCore;
    using symenia.Mobile.EvviDor.FeedCore.Helpers;
    using symenia.Mobile.EvviDor.Objects;
    using static symenia.Mobile.EvviDor.Objects.Helpers;
    using symenia.Mobile.EvviDor.Properties;
    using symenia.Mobile.EvviDor.UiCore;
    using symenia.Mobile.EvviDor.UiCore.GDI;

    internal class MediaPlayerView : Control, IView
    {
        #region Declarations

        /// <summary>
        /// Lets the repository deletion handlers call themselves again through Invoke when they are
        /// raised off the UI thread.
        /// </summary>
        private delegate void TrackDelegate(Track track);

        /// <summary>
        /// Stays null until LoadPlayer succeeds and becomes null again after OnClosing;
        /// IsPlayerLoaded is exactly this null test.
        /// </summary>
        private IPlayerControl m_Player;
        private readonly WMPSkinManager m_SkinManager = new WMPSkinManager();
        /// <summary>
        /// Its order drives next and previous track and the "Podcast n of m" line; OnTrackDeleted
        /// removes tracks from it when the repository deletes them.
        /// </summary>
        private readonly TrackList m_Playlist = new TrackList();
        /// <summary>
        /// Starts from the saved configuration when the view is constructed; the ViewMode setter
        /// keeps this field and Configuration.PlayerView equal.
        /// </summary>
        private CoreHelper.PlayerView m_ViewMode = Configuration.PlayerView;

        #endregion

        #region Events

        public event EventHandler BackClick;
        public event NavigationEvent Navigation;
        /// <summary>
        /// Raised from SetPlayState with the track, after its CurrentPlayState has been updated.
        /// </summary>
        public event CoreHelper.TrackChangedEvent MediaPlayerPlayStateChanged;

        #endregion

        public MediaPlayerView()
        {
            BackColor = Color.White;
            // Both repository handlers check InvokeRequired, so they can also be raised from a
            // worker thread.
            m_SkinManager.SkinChanged += new SkinChangedEvent(OnSkinChanged);
            FeedRepository.BeforeTrackDelete += new CoreHelper.TrackBeforeDeletingEvent(OnBeforeTrackDelete);
            FeedRepository.TrackDeleted += new CoreHelper.TrackDeletedEvent(OnTrackDeleted);
        }

        #region Public Properties

        public bool IsPlayerLoaded
        {
            get { return m_Player != null; }
        }

        public bool IsPlaying
        {
            get { return IsPlayerLoaded && m_Player.IsPlaying; }
        }

        public bool HasPlaylist
        {
            get { return m_Playlist.Count > 0; }
        }

        public Track CurrentTrack
        {
            get { return IsPlayerLoaded ? m_Player.CurrentTrack : null; }
        }

        public int VolumeLevel
        {
            // Before a player exists this returns the configured level, which is also the level
            // LoadPlayer gives a new player.
            get { return IsPlayerLoaded ? m_Player.VolumeLevel : Configuration.VolumeLevel; }
        }

        /// <summary>
        /// Position in seconds; -1 while no player is loaded.
        /// </summary>
        public double CurrentStreamPosition
        {
            get { return IsPlayerLoaded ? m_Player.CurrentStreamPosition : -1; }
            set
            {
                if (IsPlayerLoaded)
                {
                    m_Player.CurrentStreamPosition = value;
                }
            }
        }

        public double CurrentStreamDuration
        {
            // A result of -1 with no player loaded makes OnPaint fall back to the track's stored
            // TotalTime.
            get { return IsPlayerLoaded ? m_Player.CurrentStreamDuration : -1; }
        }

        public string PlayerVersion
        {
            get { return IsPlayerLoaded ? m_Player.PlayerVersion : string.Empty; }
        }

        /// <summary>
        /// Small or large player; kept in Configuration.PlayerView.
        /// </summary>
        public CoreHelper.PlayerView ViewMode
        {
            get { return m_ViewMode; }
            set
            {
                m_ViewMode = value;
                Configuration.PlayerView = value;
                // LayoutPlayer does nothing while no player is loaded; the mode is still stored
                // and takes effect when LoadPlayer lays out the new player.
                LayoutPlayer();
            }
        }

        #endregion

        #region Playlist and transport

        /// <summary>
        /// Makes tracks the playlist and plays track.
        /// </summary>
        public void PlayTracks(TrackList tracks, Track track)
        {
            // Replaces the playlist entirely; if track is not among tracks, PlayTrack appends it.
            m_Playlist.Clear();
            m_Playlist.AddRange(tracks);
            PlayTrack(track);
        }

        /// <summary>
        /// Plays track from its saved position (the player resumes it); a track not in the playlist
        /// joins it. The track already playing goes on playing.
        /// </summary>
        public void PlayTrack(Track track)
        {
            // This check runs before LoadPlayer, so a missing file shows the message without
            // creating the player.
            if (!track.Exists)
            {
                MessageBoxEx.Show(Resources.SelectedTrackDoesNotExistMessage, Resources.SelectedTrackDoesNotExistTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }
            if (!LoadPlayer())
            {
                return;
            }
            if (!m_Playlist.Contains(track))
            {
                m_Playlist.Add(track);
            }
            // The same track that is already playing returns here without saving or restarting; a
            // paused current track falls through and is played again.
            if (track == m_Player.CurrentTrack && m_Player.IsPlaying)
            {
                return;
            }

            // The outgoing track's position is stored as stopped before switching, so it resumes
            // from there later.
            if (m_Player.CurrentTrack != null)
            {
                m_Player.SaveCurrentPosition(Track.PlayMode.Stop);
            }
            // Only ApplicationException is caught here; any other exception propagates to the
            // caller and RefreshView is skipped.
            try
            {
                m_Player.PlayTrack(track);
            }
            catch (ApplicationException ex)
            {
                CoreHelper.WriteLogEntry("Unable to play " + track.TrackPath + ": " + ex.Message);
                MessageBoxEx.Show(Resources.ProblemPlayingTrackMessage, Resources.ProblemPlayingTrackTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            // This runs after a caught failure as well, so the title and the painted text reflect
            // whatever track the player holds.
            RefreshView();
        }

        /// <summary>
        /// Closes the current track and forgets the playlist (the repository was reloaded).
        /// </summary>
        public void ClearPlaylist()
        {
            if (IsPlayerLoaded && m_Player.CurrentTrack != null)
            {
                // The stream is closed before CurrentTrack is cleared, so CurrentTrack reads null
                // afterwards and Play starts again from the playlist.
                m_Player.CloseStream();
                m_Player.CurrentTrack = null;
            }
            m_Playlist.Clear();
            RefreshView();
        }

        /// <summary>
        /// The next (or previous) track of the playlist whose file exists, or null.
        /// </summary>
        public Track GetNextPrevTrack(MoveDirection direction)
        {
            // Example: with 4 tracks and the current one at index 1, Forward tests 2 then 3 and
            // Back tests only 0. If IndexOf yields -1 because the current track is null or
            // missing, Forward starts at index 0, while Back starts at -2 and returns null.
            int step = direction == MoveDirection.Forward ? 1 : -1;
            for (int i = m_Playlist.IndexOf(CurrentTrack) + step; i >= 0 && i < m_Playlist.Count; i += step)
            {
                if (m_Playlist[i].Exists)
                {
                    return m_Playlist[i];
                }
            }
            return null;
        }

        public void SkipTrack(MoveDirection direction)
        {
            Track track = GetNextPrevTrack(direction);
            if (track == null)
            {
                // The beep signals that no existing track lies in that direction; the current
                // track is left as it is.
                Helpers.Beep();
                return;
            }
            PlayTrack(track);
        }

        /// <summary>
        /// With nothing loaded, plays the playlist's first track not yet played.
        /// </summary>
        public void Play()
        {
            if (CurrentTrack == null)
            {
                // CurrentTrack is null when no player is loaded or after ClearPlaylist or a
                // deletion has released the track, so playback restarts from the playlist.
                Track track = m_Playlist.GetFirstUnplayedOrPartiallyPlayedTrack();
                if (track == null)
                {
                    Helpers.Beep();
                    return;
                }
                PlayTrack(track);
                return;
            }
            // A non-null CurrentTrack implies a loaded player, so m_Player is set here.
            m_Player.Play();
        }

        public void Pause()
        {
            if (IsPlayerLoaded)
            {
                m_Player.Pause();
            }
        }

        public void PlayPause()
        {
            // IsPlaying is false when no player is loaded, so Return on an empty view goes through
            // Play.
            if (IsPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        /// <summary>
        /// The position is saved first: the stopped player starts again from there.
        /// </summary>
        public void Stop()
        {
            if (IsPlayerLoaded)
            {
                m_Player.SaveCurrentPosition(Track.PlayMode.Stop);
                m_Player.Stop();
            }
        }

        public void SkipShort(MoveDirection direction)
        {
            // The interval is read from Configuration on each call, so a changed setting applies
            // at the next skip.
            Skip(direction, Configuration.ShortSkipInterval);
        }

        public void SkipLong(MoveDirection direction)
        {
            Skip(direction, Configuration.LongSkipInterval);
        }

        public void ChangeVolume(MoveDirection direction)
        {
            // Changing the volume never loads a player; without one the call only beeps.
            if (!IsPlayerLoaded)
            {
                Helpers.Beep();
                return;
            }
            m_Player.ChangeVolume(direction);
        }

        /// <summary>
        /// Saves the position and closes the player; the last call at application exit.
        /// </summary>
        public void OnClosing()
        {
            if (IsPlayerLoaded)
            {
                // The position is saved before the player's own closing. Setting m_Player to null
                // afterwards makes every later call behave as if no player had been loaded.
                m_Player.SaveCurrentPosition(Track.PlayMode.Stop);
                m_Player.OnClosing();
                m_Player = null;
            }
        }

        #endregion

        #region IView

        public string Title
        {
            // RefreshView pushes this title to the view manager only while the view is visible.
            get { return CurrentTrack != null ? CurrentTrack.Name : "Player"; }
        }

        public MainMenu ViewMenu
        {
            get { return MenuManager.GetMenu(ViewNames.Player); }
        }

        public void OnBeforeActivate()
        {
            LayoutPlayer();
        }

        public void OnAfterDeactivate()
        {
            // The player goes on playing while other views are shown.
        }

        public void OnAfterActivate()
        {
            Focus();
        }

        /// <summary>
        /// The view with the player drawn in its place.
        /// </summary>
        public Bitmap CreateScreenShot()
        {
            Bitmap shot = Gdi.CreateControlSnapshot(this);
            if (IsPlayerLoaded && m_Player.Visible)
            {
                // The player is captured on its own and drawn at its Left and Top within the
                // view's snapshot.
                using (Bitmap player = Gdi.CreateControlSnapshot((Control)m_Player))
                using (Graphics g = Graphics.FromImage(shot))
                {
                    g.DrawImage(player, m_Player.Left, m_Player.Top);
                }
            }
            return shot;
        }

        #endregion

        #region Player events

        private void OnStartPlaying(object sender, EventArgs e)
        {
            SetPlayState(Track.PlayMode.Play);
        }

        private void OnPaused(object sender, EventArgs e)
        {
            // A pause stores the position with the Pause mode before the track's state is updated
            // and the event is raised.
            m_Player.SaveCurrentPosition(Track.PlayMode.Pause);
            SetPlayState(Track.PlayMode.Pause);
        }

        private void OnStopped(object sender, EventArgs e)
        {
            SetPlayState(Track.PlayMode.Stop);
        }

        private void OnStreamPositionChange(object sender, EventArgs e)
        {
            // Saving on every position change keeps the track's played time current; Invalidate
            // repaints the time line.
            m_Player.SaveCurrentPosition(Track.PlayMode.Play);
            Invalidate();
        }

        private void OnMediaEnd(object sender, EventArgs e)
        {
            // This is null when the track was released first, through ClearPlaylist or
            // OnBeforeTrackDelete, and then nothing is marked.
            Track ended = m_Player.CurrentTrack;
            if (ended == null)
            {
                return;
            }
            // The order matters: the position is saved as stopped and the track is marked played
            // before listeners hear Stop. GetNextPrevTrack still sees the ended track as current,
            // so it finds the track that follows it.
            m_Player.SaveCurrentPosition(Track.PlayMode.Stop);
            ended.MarkPlayed();
            SetPlayState(Track.PlayMode.Stop);

            if (Configuration.MediaEndAction == CoreHelper.MediaEndAction.PlayNext)
            {
                Track next = GetNextPrevTrack(MoveDirection.Forward);
                if (next != null)
                {
                    PlayTrack(next);
                }
            }
        }

        private void OnPlayError(object sender, EventArgs e)
        {
            // The state is set to Stop before the modal message, so listeners are updated while
            // the message is shown.
            SetPlayState(Track.PlayMode.Stop);
            MessageBoxEx.Show(Resources.ProblemPlayingTrackMessage, Resources.ProblemPlayingTrackTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }

        private void OnPlayerBackClick(object sender, EventArgs e)
        {
            if (BackClick != null)
            {
                BackClick(this, e);
            }
        }

        private void OnSkinChanged(ISkin skin)
        {
            if (IsPlayerLoaded)
            {
                m_Player.OnSkinChanged(skin);
            }
        }

        /// <summary>
        /// The player lets go of a track that is being deleted.
        /// </summary>
        private void OnBeforeTrackDelete(Track track)
        {
            // Invoke is synchronous, so the deleting thread resumes only after the stream for that
            // track has been closed.
            if (InvokeRequired)
            {
                Invoke(new TrackDelegate(OnBeforeTrackDelete), new object[] { track });
                return;
            }
            if (IsPlayerLoaded && m_Player.CurrentTrack == track)
            {
                m_Player.CloseStream();
                m_Player.CurrentTrack = null;
                RefreshView();
            }
        }

        private void OnTrackDeleted(Track track)
        {
            if (InvokeRequired)
            {
                Invoke(new TrackDelegate(OnTrackDeleted), new object[] { track });
                return;
            }
            // The track leaves the playlist only after deletion; the earlier handler already
            // released it from the player.
            m_Playlist.Remove(track);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The keys OnKeyDown handles are the view's own, not dialog keys.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            // Masking with KeyCode drops the modifier bits, so, for example, Shift+Left is also
            // treated as an input key.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Return:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Left:
                    OnNavigation(NavigationDirection.Back);
                    e.Handled = true;
                    break;
                case Keys.Right:
                    OnNavigation(NavigationDirection.Forward);
                    e.Handled = true;
                    break;
                case Keys.Return:
                    PlayPause();
                    e.Handled = true;
                    break;
            }

            // Keys that are not handled pass first to the base handlers and then to the global
            // shortcut manager, in that order.
            if (!e.Handled)
            {
                base.OnKeyDown(e);
                if (!e.Handled)
                {
                    e.Handled = ShortcutKeyManager.HandleKey(e.KeyCode);
                }
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Character 27 is Escape, which acts like the player's back button.
            if (e.KeyChar == 27)
            {
                e.Handled = true;
                OnPlayerBackClick(this, EventArgs.Empty);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutPlayer();
        }

        /// <summary>
        /// Above the small player: the track, its feed, its time and its place in the playlist.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Gdi gdi = new Gdi(e.Graphics);
            gdi.GradientFill(ClientRectangle, Color.White, Color.FromArgb(212, 230, 252), Gdi.FillDirection.Vertical);

            Track track = CurrentTrack;
            if (track == null)
            {
                TextRenderer.DrawText(e.Graphics, HasPlaylist ? "Stopped" : "No podcast loaded", Font, new Point(6, 6), Color.Navy);
                return;
            }
            // The live stream values are preferred, with the track's stored times as the fallback
            // when no player is loaded (-1) or the stream reports 0. For example, with no stream
            // and PlayedTime 90, 90 is shown.
            double position = CurrentStreamPosition > 0 ? CurrentStreamPosition : track.PlayedTime;
            double duration = CurrentStreamDuration > 0 ? CurrentStreamDuration : track.TotalTime;
            using (Font bold = new Font(Font, FontStyle.Bold))
            {
                // The name box is two bold lines high; the rows below start at 8 + 3h, 10 + 4h and
                // 12 + 5h, which gives 47, 62 and 77 for a font height h of 13.
                TextRenderer.DrawText(e.Graphics, track.Name, bold, new Rectangle(6, 6, Width - 12, 2 * bold.Height), Color.Navy, TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
            }
            TextRenderer.DrawText(e.Graphics, track.ParentFeed != null ? track.ParentFeed.Name : string.Empty, Font, new Point(6, 8 + 3 * Font.Height), Color.Gray);
            TextRenderer.DrawText(e.Graphics, string.Format("{0}  {1} / {2}", track.CurrentPlayState, CoreHelper.FormatAsTimeString(position), CoreHelper.FormatAsTimeString(duration)), Font, new Point(6, 10 + 4 * Font.Height), Color.Navy);
            // IndexOf is zero-based, so one is added to number the tracks from 1.
            TextRenderer.DrawText(e.Graphics, string.Format("Podcast {0} of {1}", m_Playlist.IndexOf(track) + 1, m_Playlist.Count), Font, new Point(6, 12 + 5 * Font.Height), Color.Gray);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Creates the player on first use; a player that cannot be created is reported once per try.
        /// </summary>
        private bool LoadPlayer()
        {
            // A player that failed to load leaves m_Player null, so the next PlayTrack tries again
            // and shows the message again.
            if (IsPlayerLoaded)
            {
                return true;
            }
            try
            {
                IPlayerControl player = new WindowsMediaPlayerControl();
                // All handlers are attached before the control is added and before m_Player is
                // assigned.
                player.StartPlaying += new EventHandler(OnStartPlaying);
                player.Paused += new EventHandler(OnPaused);
                player.Stopped += new EventHandler(OnStopped);
                player.MediaEnd += new EventHandler(OnMediaEnd);
                player.PlayError += new EventHandler(OnPlayError);
                player.StreamPositionChange += new EventHandler(OnStreamPositionChange);
                player.BackClick += new EventHandler(OnPlayerBackClick);
                Controls.Add((Control)player);
                player.VolumeLevel = Configuration.VolumeLevel;
                m_Player = player;
            }
            catch (Exception ex)
            {
                CoreHelper.WriteLogEntry("Unable to load the media player: " + ex.Message);
                MessageBoxEx.Show(Resources.WrongMediaPlayerVersion, Resources.ProblemPlayingTrackTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                return false;
            }
            LayoutPlayer();
            return true;
        }

        private void Skip(MoveDirection direction, int seconds)
        {
            if (CurrentTrack == null)
            {
                Helpers.Beep();
                return;
            }
            m_Player.Skip(direction, seconds);
        }

        /// <summary>
        /// The large player fills the view; the small one has its skin's height at the bottom.
        /// </summary>
        private void LayoutPlayer()
        {
            if (!IsPlayerLoaded)
            {
                return;
            }
            // Example: with a client height of 320 and a skin height of 80, the small player gets
            // Top 240 and Height 80, and the large one gets Top 0 and Height 320. Math.Min keeps
            // the small player within a view shorter than the skin.
            int height = m_ViewMode == CoreHelper.PlayerView.Large ? ClientSize.Height :
                Math.Min(ClientSize.Height, m_SkinManager.CurrentPlayerSkin.SkinSize.Height);
            m_Player.Left = 0;
            m_Player.Width = ClientSize.Width;
            m_Player.Top = ClientSize.Height - height;
            m_Player.Height = height;
            Invalidate();
        }

        private void SetPlayState(Track.PlayMode mode)
        {
            // The state is written to the player's current track; with no current track nothing is
            // changed or raised.
            Track track = m_Player.CurrentTrack;
            if (track == null)
            {
                return;
            }
            track.CurrentPlayState = mode;
            if (MediaPlayerPlayStateChanged != null)
            {
                MediaPlayerPlayStateChanged(track);
            }
            Invalidate();
        }

        private void OnNavigation(NavigationDirection direction)
        {
            if (Navigation != null)
            {
                Navigation(this, direction);
            }
        }

        private void RefreshView()
        {
            // The title is pushed only while this view is visible; the repaint happens either way.
            if (Visible)
            {
                ViewManager.TrySetTitle(Title);
            }
            Invalidate();
        }

        #endregion
    }
}
