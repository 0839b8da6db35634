/*
 * Contract for a switchable screen. FeedsView implements it, focusing itself in OnBeforeActivate
 * and snapshotting itself in CreateScreenShot.
 */
using System.Windows.Forms;
using System.Drawing;

namespace symenia.Mobile.EvviDor.Objects
{
    internal interface IView
    {
        string Title { get; }
        MainMenu ViewMenu { get; }
        bool Visible { get; set; }
        bool Focus();
        void OnBeforeActivate();
        void OnAfterDeactivate();
        void OnAfterActivate();
        Bitmap CreateScreenShot();
    }
}
