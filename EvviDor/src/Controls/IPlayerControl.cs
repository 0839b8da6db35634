/*
 * Contract for a media player control: play, pause, stop and seek commands, volume, the current
 * track and stream position, playback events, and size and position properties so a host can lay
 * it out.
 */
using System;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.Objects;
using static symenia.Mobile.EvviDor.Objects.Helpers;

namespace symenia.Mobile.EvviDor.Controls
{
	internal interface IPlayerControl
	{
		event EventHandler BackClick;
		Track CurrentTrack {get;set;}
		void ChangeVolume(MoveDirection i_direction);
		void Skip(MoveDirection i_direction, int i_duration);
		bool IsPlaying {get;}
		bool IsPaused {get;}
		void Pause();
		void Play();
		void Stop();
		void PlayTrack(Track track);
		double CurrentStreamPosition { get; set; }
		double CurrentStreamDuration { get; }
		void CloseStream();
		void SaveCurrentPosition(Track.PlayMode i_mode);
		string PlayerVersion {get;}
		event EventHandler StreamPositionChange;
		event EventHandler PlayError;
		event EventHandler MediaEnd;
		event EventHandler StartPlaying;
		event EventHandler Paused;
		event EventHandler Stopped;
		int VolumeLevel {get;set;}
		void OnClosing();
		/// <summary>
		/// Takes an ISkin just as a SkinChangedEvent handler does, so the two signatures match.
		/// </summary>
		void OnSkinChanged(ISkin skin);
		/// <summary>
		/// These match the Control properties of the same names and types, so a Control subclass
		/// satisfies them with its inherited members.
		/// </summary>
		bool Visible {get;set;}
		int Height {get;set;}
		int Width {get;set;}
		int Top {get;set;}
		int Left { get;set;}
	}
}
