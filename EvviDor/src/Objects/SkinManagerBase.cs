/*
 * Decides whether a skin suits the device by comparing the primary screen's working-area width and
 * height with the skin's declared orientation; a square working area matches no skin.
 */
namespace symenia.Mobile.EvviDor.Objects
{
    class SkinManagerBase
    {
        public bool MatchesDeviceScreenOrientation(ISkin i_skin)
        {
            System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;

            return
                ((workingArea.Width > workingArea.Height && i_skin.SkinOrientation == Helpers.PlayerSkinOrientation.Landscape) || 
                (workingArea.Height > workingArea.Width && i_skin.SkinOrientation == Helpers.PlayerSkinOrientation.Portrait));
        }
    }
}
