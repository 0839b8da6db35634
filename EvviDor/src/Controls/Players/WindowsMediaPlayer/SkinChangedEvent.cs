/*
 * Handler type for ISkinManager.SkinChanged, receiving the affected ISkin.
 */
using symenia.Mobile.EvviDor.Objects;

namespace symenia.Mobile.EvviDor.Controls.Players.WindowsMediaPlayer
{
	public delegate void SkinChangedEvent(ISkin i_skin);
}
