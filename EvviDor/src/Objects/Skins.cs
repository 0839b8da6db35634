using System.Windows.Forms;
using System.Drawing;

using symenia.Mobile.EvviDor.Controls.Players.WindowsMediaPlayer;
using static symenia.Mobile.EvviDor.Objects.Helpers;

namespace symenia.Mobile.EvviDor.Objects
{
	/// <summary>
	/// Skins Manager interface
	/// </summary>
	public interface ISkinManager
	{
		event SkinChangedEvent SkinChanged;

		ISkin CurrentPlayerSkin { get; set; }
		ISkin OriginalPlayerSkin { get; set; }
		SkinList InstalledSkins { get; }
	}

	/// <summary>
	/// A thin skin interface - used by the main player and other classes
	/// </summary>
	public interface ISkin
	{
		string Name { get; set; }
		string SkinPath { get; set; }
		bool IsCurrent { get; set; }
		Size SkinSize { get; }
		PlayerSkinOrientation SkinOrientation { get; }
		
		string ToString();
		int GetHashCode();
        bool Equals(object obj);
    }
}
