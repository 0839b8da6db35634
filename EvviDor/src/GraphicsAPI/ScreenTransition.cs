/*
 * Switches between two views at once: Execute stores both, hides the outgoing view and then shows
 * and focuses the incoming one, or only shows and focuses it when both are the same. Paint does
 * nothing and IsRunning stays false here; subclasses override the start, end and paint steps to
 * animate.
 */
using System.Windows.Forms;
using symenia.Mobile.EvviDor.Objects;

namespace symenia.Mobile.EvviDor.GraphicsAPI
{
    class ScreenTransition
    {
        #region Member Declaration

        protected Form _Owner;
        protected IView _FromView;
        protected IView _ToView;
        protected bool _IsRunning;

        #endregion

        #region Constructor / Instantiation

        public ScreenTransition(Form _Owner)
        {
            this._Owner = _Owner;
        }

        #endregion

        #region overriden methods

        public virtual void Execute(IView from, IView to)
        {
            _FromView = from;
            _ToView = to;

            if (from != to)
            {
                OnTransitionStart();
                OnTransitionEnd();
            }
            else
            {
                OnTransitionEnd();
            }
        }

        public bool IsRunning
        {
            get { return _IsRunning;}
        }
          
        public virtual void Paint(PaintEventArgs e)
        { 
        }

        #endregion

        #region Events

        protected virtual void OnTransitionStart()
        {
            _FromView.Visible = false;
        }

        protected virtual void OnTransitionEnd()
        {
            _ToView.Visible = true;
            _ToView.Focus();
        }

        #endregion
    }
}
