/*
 * Extends the instant view switch with a timed fade. OnTransitionStart takes screenshots of both
 * views, sets the blend level to 255, marks the transition as running, hides the outgoing view and
 * starts a 10 ms timer. Each tick lowers the level and invalidates the owner form, and while
 * running Paint draws the splash resource through GraphicsHelper.DrawAlpha at that level. When the
 * level can drop no further, OnTransitionEnd stops the timer, frees the screenshots and shows the
 * target view.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using symenia.Mobile.EvviDor.Objects;
using symenia.Mobile.EvviDor.Properties;
using System.Drawing.Imaging;

namespace symenia.Mobile.EvviDor.GraphicsAPI
{
    class ScreenTransitionBlend : ScreenTransition
    {
        #region members

        byte _Blend = 0;
        Bitmap _FromBitmap;
        Bitmap _ToBitmap;
        Timer _SequenceTimer = new Timer();

        #endregion

        #region constructore / instantiation

        public ScreenTransitionBlend(Form _Owner) : base(_Owner)
        {
            _SequenceTimer.Interval = 10;
            _SequenceTimer.Tick += new EventHandler(DrawAnimationSequence);
        }

        #endregion

        #region Overrides

        public override void Execute(IView from, IView to)
        {
            _FromView = from;
            _ToView = to;
            // Unlike the base, the start step does not end the transition at once; the timer ends
            // it later.
            if (from != to)
            {
                OnTransitionStart();
            }
            else
            {
                OnTransitionEnd();
            }
        }

        public override void Paint(PaintEventArgs e)
        {
            if (!_IsRunning)
            {
                return;
            }
            GraphicsHelper.DrawAlpha(e.Graphics, Resources.Splash,_Blend, 0, _Blend);
        }

        private void DrawAnimationSequence(object sender, EventArgs e)
        {
            
            // The level is lowered only while above 10, so the byte never wraps: 255, 245, …, 15,
            // 5, after which the next tick ends the transition.
            if (_Blend > 10)
            {
                _Blend -= 10;
                _Owner.Invalidate();
                
            }
            else
            {
                OnTransitionEnd();
            }
        }

        protected override void OnTransitionStart()
        {
            //create the screenshots
            _FromBitmap = _FromView.CreateScreenShot();
            _ToBitmap = _ToView.CreateScreenShot();

            _Blend = byte.MaxValue;

            _IsRunning = true;

            base.OnTransitionStart();

            //start the timer.
            _SequenceTimer.Enabled = true;
        }

        protected override void OnTransitionEnd()
        {
            // The timer is stopped first so no further tick can run against the released bitmaps.
            _SequenceTimer.Enabled = false;
            if (_FromBitmap != null)
                _FromBitmap.Dispose();
            if (_ToBitmap != null)
                _ToBitmap.Dispose();

            
            _FromBitmap = null;
            _ToBitmap = null;

            // Cleared before the base shows the target view, so Paint stops drawing the splash.
            _IsRunning = false;

            base.OnTransitionEnd();
        }
        #endregion
    }
}
