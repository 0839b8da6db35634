using System;
using System.Collections.Generic;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.FeedCore;

namespace symenia.Mobile.EvviDor.Objects
{
    /// <summary>
    /// Deletes tracks the player may still hold. Every second each waiting track is deleted once
    /// the player is no longer playing it; a file that cannot be removed yet (the device player
    /// releases it late) is tried again, MAX_ATTEMPTS times in all.
    /// </summary>
    internal class DelayedDeleter
    {
        #region Declarations

        private const int CHECK_INTERVAL = 1000;
        private const int MAX_ATTEMPTS = 10;

        private readonly Dictionary<Track, int> m_Attempts = new Dictionary<Track, int>();
        private readonly Timer m_Timer = new Timer();

        #endregion

        public DelayedDeleter()
        {
            m_Timer.Interval = CHECK_INTERVAL;
            m_Timer.Tick += new EventHandler(OnTick);
        }

        public void DeleteTrack(Track track)
        {
            if (!m_Attempts.ContainsKey(track))
            {
                m_Attempts.Add(track, 0);
            }
            m_Timer.Enabled = true;
        }

        private void OnTick(object sender, EventArgs e)
        {
            foreach (Track track in new List<Track>(m_Attempts.Keys))
            {
                if (ViewManager.MediaPlayer.CurrentTrack == track && ViewManager.MediaPlayer.IsPlaying)
                {
                    continue;
                }

                FeedRepository.DeleteTrack(track, true);
                m_Attempts[track]++;
                if (track.IsDeleted || !track.Exists || m_Attempts[track] >= MAX_ATTEMPTS)
                {
                    if (!track.IsDeleted && track.Exists)
                    {
                        CoreHelper.WriteLogEntry("Unable to delete " + track.TrackPath);
                    }
                    m_Attempts.Remove(track);
                }
            }
            m_Timer.Enabled = m_Attempts.Count > 0;
        }
    }
}
