using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.Objects;

namespace symenia.Mobile.EvviDor.Transitions
{
    /// <summary>
    /// Switches from one view to another: the new view is prepared, shown (the old one hidden),
    /// focused, and the view manager told. With screen transitions enabled, the slide and flip
    /// types animate the two views' screenshots on the master form's transition surface first.
    /// </summary>
    internal static class ViewTransitionManager
    {
        public enum TransitionType
        {
            Basic,
            SlideLeft,
            SlideRight,
            FlipLeft,
            FlipRight
        }

        public static void Execute(IView from, IView to, TransitionType type)
        {
            to.OnBeforeActivate();

            IViewTransition transition = CreateTransition(from, to, type);
            if (transition != null && transition.IsTransitionAvailable())
            {
                transition.Execute();
            }
            else
            {
                SwitchViews(from, to);
            }

            ViewManager.OnViewTransitionCompleted(from, to);
        }

        /// <summary>
        /// Shows and focuses to, then hides from; a view switched to itself is only shown.
        /// </summary>
        internal static void SwitchViews(IView from, IView to)
        {
            to.Visible = true;
            if (from != null && from != to)
            {
                from.Visible = false;
            }
            to.Focus();
        }

        private static IViewTransition CreateTransition(IView from, IView to, TransitionType type)
        {
            if (!Configuration.EnableScreenTransitions || from == null || from == to)
            {
                return null;
            }
            switch (type)
            {
                case TransitionType.SlideLeft:
                    return new SlideTransition(from, to, true);
                case TransitionType.SlideRight:
                    return new SlideTransition(from, to, false);
                case TransitionType.FlipLeft:
                    return new FlipTransition(from, to, true);
                case TransitionType.FlipRight:
                    return new FlipTransition(from, to, false);
                default:
                    return null;
            }
        }
    }
}
