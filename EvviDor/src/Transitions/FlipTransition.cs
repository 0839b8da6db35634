using System.Drawing;
using symenia.Mobile.EvviDor.Objects;
using symenia.Mobile.EvviDor.UiCore.GDI;

namespace symenia.Mobile.EvviDor.Transitions
{
    /// <summary>
    /// The old view turns over like a card: in the first half it narrows to one edge (the left or
    /// the right), in the second half the new view widens from the other edge.
    /// </summary>
    internal class FlipTransition : ViewTransitionBase
    {
        private readonly bool m_ToLeft;

        public FlipTransition(IView from, IView to, bool toLeft) : base(from, to)
        {
            m_ToLeft = toLeft;
        }

        public override void DrawScreenOn(Gdi mem, Rectangle rect)
        {
            mem.Graphics.FillRectangle(Brushes.Black, rect);

            bool firstHalf = Progress < 0.5f;
            int width = (int)(rect.Width * (firstHalf ? 1 - 2 * Progress : 2 * Progress - 1));
            bool atLeft = firstHalf == m_ToLeft;
            int left = atLeft ? rect.Left : rect.Right - width;

            mem.Graphics.DrawImage(firstHalf ? FromScreen : ToScreen, new Rectangle(left, rect.Top, width, rect.Height));
        }
    }
}
