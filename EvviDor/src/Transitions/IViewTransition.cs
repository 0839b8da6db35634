/*
 * Contract for a view transition: drawing into a Gdi surface, running it, and reporting whether it
 * is available.
 */
using System.Drawing;
using symenia.Mobile.EvviDor.UiCore;
using symenia.Mobile.EvviDor.UiCore.GDI;

namespace symenia.Mobile.EvviDor.Transitions
{
	internal interface IViewTransition
	{
		void DrawScreenOn(Gdi mem, Rectangle rect);
		void Execute();
		bool IsTransitionAvailable();
	}
}
