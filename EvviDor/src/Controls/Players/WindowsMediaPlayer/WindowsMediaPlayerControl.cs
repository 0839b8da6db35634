/*
 * Wraps the Windows Media Player ActiveX control behind IPlayerControl. Callers load a track with
 * PlayTrack, drive it with Play, Pause, Stop, Skip and ChangeVolume, and record progress with
 * SaveCurrentPosition. OnPlayStateChanged turns the player's state changes into the control's own
 * StartPlaying, Paused, Stopped and MediaEnd events, and when playback starts it seeks to the
 * track's saved PlayedTime to resume. A position timer runs while playing and raises
 * StreamPositionChange. Most failed player calls become a beep or a -1 result instead of an
 * exception, and OnClosing must be the last call because it tears down the timer, the stream and
 * the COM object.
 */
namespace symenia.Mobile.EvviDor.Controls.Players.WindowsMediaPlayer
{
    using System.Windows.Forms;
    using symenia.Mobile.EvviDor.FeedCore;
    using System;
    using symenia.Mobile.EvviDor.Objects;
    using symenia.Mobile.EvviDor.UiCore;
    using symenia.Mobile.EvviDor.Properties;

    using WMPLib;
    using AxWMPLib;

    class WindowsMediaPlayerControl : AxWindowsMediaPlayer, IPlayerControl
    {
        /// <summary>
        /// Raised when Escape (ASCII 27) is pressed inside the player; declared new because it
        /// hides an inherited member of the same name.
        /// </summary>
        public new event EventHandler BackClick;
        public event EventHandler StreamPositionChange;
        public event EventHandler PlayError;
        public event EventHandler MediaEnd;
        public event EventHandler StartPlaying;
        public event EventHandler Paused;
        public event EventHandler Stopped;

        /// <summary>
        /// Drives StreamPositionChange: OnStartPlaying starts it at REFRESH_SHORT, its first tick
        /// lengthens it to REFRSEH_LONG, and pause, stop and OnClosing disable it.
        /// </summary>
        Timer m_PositionUpdateTimer;
        /// <summary>
        /// Its tick handler does nothing but disable it again.
        /// </summary>
        Timer m_PositionThrottleTimer;
        static int REFRSEH_LONG = 10000;
        static int REFRESH_SHORT = 1000;

        Track m_CurrentTrack;
        /// <summary>
        /// Resume point in seconds, taken from the track's PlayedTime when playback starts and
        /// cleared once the seek succeeds.
        /// </summary>
        double m_AutoSkip;
        /// <summary>
        /// The last of Stopped, Paused and Playing that the player reported (Stopped for a track
        /// just loaded): inside the handler playState already reads the new state.
        /// </summary>
        WMPPlayState m_LastPlayState = WMPPlayState.wmppsStopped;

        /// <summary>
        /// Only creates the timers and wires the player's events; nothing loads until PlayTrack
        /// assigns URL.
        /// </summary>
        public WindowsMediaPlayerControl()
        {
            m_PositionThrottleTimer = new Timer();
            m_PositionThrottleTimer.Tick += new EventHandler(OnPositionThrottleTick);
            m_PositionThrottleTimer.Interval = 500;


            KeyPressEvent += new _WMPOCXEvents_KeyPressEventHandler(OnPlayerKeyPress);

            m_PositionUpdateTimer = new Timer();

            m_PositionUpdateTimer.Tick += new EventHandler(OnPositionUpdateTick);
            ErrorEvent += new EventHandler(OnPlayerError);
            PlayStateChange += new _WMPOCXEvents_PlayStateChangeEventHandler(OnPlayStateChanged);
        }



        /// <summary>
        /// Moves the volume in steps of 10, clamped to 0..100; for example 95 goes up to 100 and 5
        /// goes down to 0, so the setter's range check never rejects these values.
        /// </summary>
        public void ChangeVolume(Helpers.MoveDirection i_direction)
        {
            switch (i_direction)
            {
                case Helpers.MoveDirection.Forward:
                    if (VolumeLevel + 10 < 100)
                    {
                        VolumeLevel += 10;
                    }
                    else
                    {
                        VolumeLevel = 100;
                    }
                    break;
                case Helpers.MoveDirection.Back:
                    if (VolumeLevel - 10 > 0)
                    {
                        VolumeLevel -= 10;
                    }
                    else
                    {
                        VolumeLevel = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Seeks by i_duration seconds and clamps to the stream; from 590 in a 600-second stream, a
        /// 30-second skip forward would reach 620, so it lands on 599 instead and beeps, and
        /// skipping back past the start lands on 0 and beeps.
        /// </summary>
        public void Skip(Helpers.MoveDirection i_direction, int i_duration)
        {
            switch (i_direction)
            {
                case Helpers.MoveDirection.Forward:

                    if (CurrentStreamPosition + i_duration < CurrentStreamDuration)
                    {
                        SetCurrentPositionThrottled(CurrentStreamPosition + i_duration);
                    }
                    else
                    {
                        SetCurrentPositionThrottled(CurrentStreamDuration - 1);
                        Helpers.Beep();
                    }

                    break;
                case Helpers.MoveDirection.Back:
                    if (CurrentStreamPosition - i_duration > 0)
                    {
                        SetCurrentPositionThrottled(CurrentStreamPosition - i_duration);
                    }
                    else
                    {
                        SetCurrentPositionThrottled(0);
						Helpers.Beep();
					}
                    break;
            }
        }

        /// <summary>
        /// If pausing throws, the stream is stopped instead so the player still leaves the playing
        /// state.
        /// </summary>
        public void Pause()
        {
			try
			{
				Ctlcontrols.pause();
			}
			catch
			{
				Ctlcontrols.stop();
			}
        }

        public void Play()
        {
            try
            {
                // Playing needs a loaded track whose Exists is true; otherwise, or when the player
                // throws, the user only hears a beep.
                if (CurrentTrack != null && CurrentTrack.Exists)
                {
                    Ctlcontrols.play();
                }
                else
                {
                    Helpers.Beep();
                }
            }
            catch
            {
                Helpers.Beep();
            }
        }

        public void Stop()
        {
            try
            {
                Ctlcontrols.stop();
                
            }
            catch
            {
                Helpers.Beep();
            }
        }

        /// <summary>
        /// Any open stream is closed first so its state changes settle before the new URL is
        /// assigned; assigning URL starts the load, and a failure is rethrown as
        /// ApplicationException carrying the player's first error description.
        /// </summary>
        public void PlayTrack(Track track)
        {
            try
            {
                CoreHelper.WriteTraceEntry("About to play track. Player is: " + playState.ToString());
                if (this.playState != WMPPlayState.wmppsStopped)
                {
                    this.CloseStream();
                }

                // Set before URL so that OnPlayStateChanged, which reads CurrentTrack.PlayedTime
                // when the new media starts playing, sees the new track.
                CurrentTrack = track;
                m_LastPlayState = WMPPlayState.wmppsStopped;

                CoreHelper.WriteTraceEntry("Starting track: " + CurrentTrack.TrackPath);
                this.URL = CurrentTrack.TrackPath;
            }
            catch
            {
                throw new ApplicationException(Error[0].errorDescription);
            }
        }

        /// <summary>
        /// Pauses and then stops, pumping the message queue ten times after each step so the
        /// ActiveX control can process one state change before the next call; a stream that is
        /// already stopped is left alone.
        /// </summary>
        public void CloseStream()
        {
            CoreHelper.WriteTraceEntry("Closing current stream");
            if (IsPlaying)
            {
                Pause();
                for (int i = 0; i != 10; i++)
                {
                    Application.DoEvents();
                }
            }

			if (IsPlaying || IsPaused)
			{
			Stop();
               for (int i = 0; i != 10; i++)
               {
                   Application.DoEvents();
               }

			}
        }



        /// <summary>
        /// Records progress only for tracks not yet marked played; total and played time are copied
        /// only when the player reports positive values, so a -1 from a failed read never
        /// overwrites stored times.
        /// </summary>
        public void SaveCurrentPosition(Track.PlayMode i_mode)
        {
            if (CurrentTrack != null && !CurrentTrack.IsPlayed)
            {
                if (CurrentStreamDuration > 0)
                {
                    CurrentTrack.TotalTime = CurrentStreamDuration;
                    if (CurrentStreamPosition > 0)
                    {
                        CurrentTrack.PlayedTime = CurrentStreamPosition;
                    }
                }

                // A generated track name is replaced by the playlist name, or failing that by the
                // current item's name; any exception in this step or the protocol step is ignored
                // so the saved times are kept.
                try
                {
                    if (CurrentTrack.HasGeneratedName)
                    {
                        if (currentPlaylist != null && currentPlaylist.name.Length > 0)
                        {
                            CurrentTrack.Name = currentPlaylist.name;
						}
						else if (Ctlcontrols.currentItem.name.Length > 0)
						{
							CurrentTrack.Name = Ctlcontrols.currentItem.name;
							
						}
                    }
                }
                catch
                {
                }

                try
                {
                    CurrentTrack.Protocol = network.sourceProtocol;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The position timer is stopped first so no tick fires during teardown, and the stream is
        /// closed while the control is still alive; after the COM object is released and the base
        /// control disposed, the instance cannot be used again.
        /// </summary>
        public void OnClosing()
        {
            m_PositionUpdateTimer.Enabled = false;
            m_PositionUpdateTimer.Dispose();

            CoreHelper.WriteTraceEntry("Closing Player...");
            CloseStream();

            CoreHelper.WriteTraceEntry("Player Status at Exit: " + status);
            if (System.Runtime.InteropServices.Marshal.IsComObject(this.ocx)) System.Runtime.InteropServices.Marshal.ReleaseComObject(this.ocx);
            base.Dispose();
            CoreHelper.WriteTraceEntry("Closed!");
        }

        public Track CurrentTrack
        {
            get
            {
                return m_CurrentTrack;
            }
            // Setting null also closes the player's current media.
            set
            {
                if (value == null)
                {
                    close();
                }
                m_CurrentTrack = value;
            }
        }


        public bool IsPlaying
        {
            get
            {
                return (playState == WMPPlayState.wmppsPlaying);
            }
        }


        public bool IsPaused
        {
            get
            {
                return (playState == WMPPlayState.wmppsPaused);
            }
        }


        /// <summary>
        /// Position in seconds; reading returns -1 and writing beeps when the player throws, so
        /// callers must treat a negative value as unknown.
        /// </summary>
        public double CurrentStreamPosition
        {
            get
            {
                try
                {

                    return Ctlcontrols.currentPosition;
                }
                catch
                {
                    return -1;
                }
            }
            set
            {
                try
                {
                    CoreHelper.WriteTraceEntry("Changing current position to: " + value.ToString());
                    Ctlcontrols.currentPosition = value;

                }
                catch
                {
                    Helpers.Beep();
                }
            }
        }

        /// <summary>
        /// Duration in seconds of the current media item, or -1 when there is no item or it cannot
        /// be read.
        /// </summary>
        public double CurrentStreamDuration
        {
            get
            {
                try
                {
                    return Ctlcontrols.currentItem.duration;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        public string PlayerVersion
        {
            get
            {
                return versionInfo;
            }
        }

        /// <summary>
        /// Volume on the player's 0..100 scale; the setter silently ignores values outside that
        /// range.
        /// </summary>
        public int VolumeLevel
        {
            get
            {
                return settings.volume;
            }

            set
            {
                if (value >= 0 && value <= 100)
                {
                    settings.volume = value;
                }
            }
        }

        /// <summary>
        /// Only tells the user about the change through a message box; nothing else is done with
        /// i_skin here.
        /// </summary>
        public void OnSkinChanged(ISkin i_skin)
        {
            MessageBoxEx.Show(Resources.SkinChangedMessage, Resources.SkinChangedTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }


        /// <summary>
        /// Maps WMPPlayState numbers to control events: 8 is MediaEnded, 3 Playing, 2 Paused and 1
        /// Stopped; every other state is only traced.
        /// </summary>
        private void OnPlayStateChanged(object sender, _WMPOCXEvents_PlayStateChangeEvent e)
        {
            CoreHelper.WriteTraceEntry("Player State Changed to: " + (WMPPlayState)e.newState + " Pos: " + CurrentStreamPosition + ", Dur:" + CurrentStreamDuration);

            switch (e.newState)
            {
                case (int)WMPPlayState.wmppsMediaEnded:
                    try
                    {
                        // Version 10.1 does not distinguish between stop (9) and media ended (8), so tracks don't auto-forward. Check here for version and disregard if playerversion = 10.1 and current position = 0
                        if (this.IsOldPlayerVersion() && (CurrentStreamPosition == 0)) break;
                    }
                    catch
                    {
                        // If reading the version or the position throws, the media end is ignored.
                        break;
                    }
                    OnMediaEnded();
                    break;
                case (int)WMPPlayState.wmppsPlaying:
                    // When playback starts from a stopped player and the track has saved progress
                    // that is not complete, that progress becomes the resume point; PlayedTime 120
                    // of TotalTime 600 seeks to 120, while 600 of 600 starts from the beginning,
                    // and a TotalTime of 0 lets any saved time be used.
                    if (m_LastPlayState == WMPPlayState.wmppsStopped && CurrentTrack.PlayedTime > 0)
                    {
                        if (CurrentTrack.TotalTime == 0 || CurrentTrack.PlayedTime < CurrentTrack.TotalTime)
                        {
                            m_AutoSkip = CurrentTrack.PlayedTime;
                        }
                    }
                    m_LastPlayState = WMPPlayState.wmppsPlaying;

                    // A resume seek takes the place of StartPlaying for this transition;
                    // m_AutoSkip is cleared only after a successful seek, so a failed seek is
                    // tried again on the next Playing state.
                    if (m_AutoSkip > 0)
                    {
                        try
                        {
                            CoreHelper.WriteTraceEntry("Autoskipping to: " + m_AutoSkip);
                            Ctlcontrols.currentPosition = m_AutoSkip;
                            m_AutoSkip = 0;
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        OnStartPlaying();
                    }
                    break;
                case (int)WMPPlayState.wmppsPaused:
                    m_LastPlayState = WMPPlayState.wmppsPaused;
                    OnPause();
                    break;
                case (int)WMPPlayState.wmppsStopped:
                    m_LastPlayState = WMPPlayState.wmppsStopped;
                    // Only an internet stream with no readable duration on the older player takes this
                    // branch and counts the stop as the end of the media; every other stop raises
                    // Stopped.
                    if (IsOldPlayerVersion() && (CurrentStreamDuration == -1) && CurrentTrack.TrackType == Track.StreamType.InternetStream)
                    {
                        // Version 10.1 does not distinguish between stop (9) and media ended (8)
                        // so tracks don't auto-forward.
                        OnMediaEnded();
                    }
                    else
                    {
                        OnStop();
                    }
                    break;
            }
        }

        private void OnMediaEnded()
        {
            if (MediaEnd != null)
            {
                MediaEnd(this, null);
            }
        }

        private void OnStartPlaying()
        {
            if (StartPlaying != null)
            {
                StartPlaying(this, null);
            }

            // The first position update comes after REFRESH_SHORT (1 second), and
            // OnPositionUpdateTick then slows later ones to REFRSEH_LONG (10 seconds).
            m_PositionUpdateTimer.Interval = REFRESH_SHORT;
            m_PositionUpdateTimer.Enabled = true;
        }

        private void OnPause()
        {
            if (Paused != null)
            {
                Paused(this, null);
            }


            // Disabling rather than disposing lets OnStartPlaying restart the same timer on
            // resume.
            m_PositionUpdateTimer.Enabled = false;
        }

        private void OnStop()
        {
            if (Stopped != null)
            {
                Stopped(this, null);
            }

            m_PositionUpdateTimer.Enabled = false;
        }

        private void OnPlayerError(object sender, EventArgs e)
        {
            // Forwarded with null arguments; a subscriber that needs the cause must read it from
            // the player itself.
            if (PlayError != null)
            {
                PlayError(this, null);
            }
        }

        private void OnPositionUpdateTick(object sender, EventArgs e)
        {
            if (StreamPositionChange != null)
            {
                StreamPositionChange(this, null);
            }
            m_PositionUpdateTimer.Interval = REFRSEH_LONG;
        }

        private void OnPlayerKeyPress(object sender, _WMPOCXEvents_KeyPressEvent e)
        {
            // 27 is the ASCII code of the Escape key.
            if (e.nKeyAscii == 27 && BackClick != null)
            {
                BackClick(this, null);
            }
        }

        private void OnPositionThrottleTick(object sender, EventArgs e)
        {
            m_PositionThrottleTimer.Enabled = false;
        }

        /// <summary>
        /// Assigns through CurrentStreamPosition, so a seek the player rejects produces a beep
        /// rather than an exception.
        /// </summary>
        private void SetCurrentPositionThrottled(double newPos)
        {
            CurrentStreamPosition = newPos;
        }

        /// <summary>
        /// Checks the version prefix that switches on the workarounds in OnPlayStateChanged.
        /// </summary>
        private bool IsOldPlayerVersion()
        {
            return (PlayerVersion.StartsWith("10.1."));
        }

        /// <summary>
        /// These explicit implementations forward visibility, size and placement to the inherited
        /// Control members, so a host can lay out the player through IPlayerControl alone.
        /// </summary>
        bool IPlayerControl.Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }

        int IPlayerControl.Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                base.Height = value;
            }
        }

        int IPlayerControl.Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                base.Width = value;
            }
        }

        int IPlayerControl.Top
        {
            get
            {
                return base.Top;
            }
            set
            {
                base.Top = value;
            }
        }

        int IPlayerControl.Left
        {
            get
            {
                return base.Left;
            }
            set
            {
                base.Left = value;
            }
        }
    }
}
