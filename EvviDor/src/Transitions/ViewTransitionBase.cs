using System;
using System.Drawing;
using System.Windows.Forms;
using symenia.Mobile.EvviDor.Controls;
using symenia.Mobile.EvviDor.Objects;
using symenia.Mobile.EvviDor.UiCore.GDI;
using static symenia.Mobile.EvviDor.Forms.Master;

namespace symenia.Mobile.EvviDor.Transitions
{
    /// <summary>
    /// An animated switch between two views: their screenshots are drawn on the master form's
    /// transition surface for DURATION milliseconds as Progress runs from 0 to 1, then the views
    /// are switched.
    /// </summary>
    internal abstract class ViewTransitionBase : IViewTransition
    {
        #region Declarations

        private const int DURATION = 300;

        private readonly IView m_From;
        private readonly IView m_To;
        private Bitmap m_FromScreen;
        private Bitmap m_ToScreen;
        private float m_Progress;

        #endregion

        protected ViewTransitionBase(IView from, IView to)
        {
            m_From = from;
            m_To = to;
        }

        #region IViewTransition

        public abstract void DrawScreenOn(Gdi mem, Rectangle rect);

        /// <summary>
        /// Needs the master form's surface, with a size, and two views that are controls.
        /// </summary>
        public bool IsTransitionAvailable()
        {
            TransitionControl surface = Surface;
            return surface != null && surface.Width > 0 && surface.Height > 0 && m_From is Control && m_To is Control;
        }

        public void Execute()
        {
            TransitionControl surface = Surface;
            m_FromScreen = m_From.CreateScreenShot();
            ((Control)m_To).Size = ((Control)m_From).Size;
            m_ToScreen = m_To.CreateScreenShot();
            try
            {
                surface.Transition = this;
                int start = Environment.TickCount;
                do
                {
                    m_Progress = Math.Min(1f, (Environment.TickCount - start) / (float)DURATION);
                    surface.DrawFrame();
                }
                while (m_Progress < 1f);

                ViewTransitionManager.SwitchViews(m_From, m_To);
            }
            finally
            {
                surface.Transition = null;
                m_FromScreen.Dispose();
                m_ToScreen.Dispose();
            }
        }

        #endregion

        #region Protected Members

        protected Bitmap FromScreen
        {
            get { return m_FromScreen; }
        }

        protected Bitmap ToScreen
        {
            get { return m_ToScreen; }
        }

        /// <summary>
        /// How far the transition is, from 0 to 1.
        /// </summary>
        protected float Progress
        {
            get { return m_Progress; }
        }

        #endregion

        private static TransitionControl Surface
        {
            get { return MasterForm == null ? null : MasterForm.TransitionControl; }
        }
    }
}
