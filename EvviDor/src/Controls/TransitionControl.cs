using System.Drawing;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.Transitions;
using symenia.Mobile.EvviDor.UiCore.GDI;

namespace symenia.Mobile.EvviDor.Controls
{
    /// <summary>
    /// The master form's surface for screen transitions: while a transition runs it lies over the
    /// views and shows the frames the transition draws.
    /// </summary>
    public class TransitionControl : Control
    {
        #region Declarations

        private IViewTransition m_Transition;
        private Bitmap m_Frame;

        #endregion

        #region Public Members

        /// <summary>
        /// The running transition; setting one shows the surface, setting null hides it again.
        /// </summary>
        internal IViewTransition Transition
        {
            get { return m_Transition; }
            set
            {
                m_Transition = value;
                if (m_Transition == null && m_Frame != null)
                {
                    m_Frame.Dispose();
                    m_Frame = null;
                }
                Visible = m_Transition != null;
            }
        }

        /// <summary>
        /// Has the transition draw its current frame off-screen, then shows it.
        /// </summary>
        public void DrawFrame()
        {
            if (m_Frame == null || m_Frame.Size != ClientSize)
            {
                if (m_Frame != null)
                {
                    m_Frame.Dispose();
                }
                m_Frame = new Bitmap(System.Math.Max(1, ClientSize.Width), System.Math.Max(1, ClientSize.Height));
            }
            using (Graphics g = Graphics.FromImage(m_Frame))
            {
                m_Transition.DrawScreenOn(new Gdi(g), ClientRectangle);
            }
            using (Graphics g = CreateGraphics())
            {
                g.DrawImage(m_Frame, 0, 0);
            }
        }

        #endregion

        #region Overrides

        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_Frame != null)
            {
                e.Graphics.DrawImage(m_Frame, 0, 0);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The frames cover the whole surface.
        }

        #endregion
    }
}
