using System.Drawing;
using symenia.Mobile.EvviDor.Objects;
using symenia.Mobile.EvviDor.UiCore.GDI;

namespace symenia.Mobile.EvviDor.Transitions
{
    /// <summary>
    /// The new view pushes the old one out sideways: to the left (the new view comes from the
    /// right) or to the right.
    /// </summary>
    internal class SlideTransition : ViewTransitionBase
    {
        private readonly bool m_ToLeft;

        public SlideTransition(IView from, IView to, bool toLeft) : base(from, to)
        {
            m_ToLeft = toLeft;
        }

        public override void DrawScreenOn(Gdi mem, Rectangle rect)
        {
            int offset = (int)(rect.Width * Progress);
            int fromLeft = m_ToLeft ? rect.Left - offset : rect.Left + offset;
            int toLeft = m_ToLeft ? fromLeft + rect.Width : fromLeft - rect.Width;

            mem.Graphics.DrawImage(FromScreen, new Rectangle(fromLeft, rect.Top, rect.Width, rect.Height));
            mem.Graphics.DrawImage(ToScreen, new Rectangle(toLeft, rect.Top, rect.Width, rect.Height));
        }
    }
}
