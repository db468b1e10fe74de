/*
 * Adorners that draw a rubber-band selection rectangle on a designer surface. The abstract base
 * makes the adorner hit-testable and requires an Update that takes the drag changes. The concrete
 * class hosts a RubberbandChrome anchored at the drag start and passes each Update on to it.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
	internal abstract class RubberbandAdornerBase : DesignerAdorner
	{
		public RubberbandAdornerBase(Designer designer, DesignerSurface surface) : base(surface, designer)
		{
			IsHitTestVisible = true;
		}

		public abstract void Update(double horizontalChange, double verticalChange);
	}

	internal class RubberbandAdorner : RubberbandAdornerBase
	{
		private readonly RubberbandChrome _rubberbandChrome;

		public RubberbandAdorner(Designer designer, DesignerSurface surface, Point dragStartPosition) : base(designer,
			surface)
		{
			_rubberbandChrome = new RubberbandChrome(surface, dragStartPosition);
			Visuals.Add(_rubberbandChrome);
		}

		public override void Update(double horizontalChange, double verticalChange)
		{
			_rubberbandChrome.Update(horizontalChange, verticalChange);
		}
	}
}
