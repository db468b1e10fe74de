/*
 * Adorner that adds one HighlightSourceChrome per control in the array, so an empty array leaves
 * it with no visuals.
 */
using System.Windows;

namespace Obdenix.Designer.Controls
{
    internal class HighlightSourceAdorner : DesignerAdorner
    {
        public HighlightSourceAdorner(Designer designer, UIElement surface, DesignerControl[] controls)
            : base(surface, designer)
        {
            foreach (var control in controls)
            {
                Visuals.Add(new HighlightSourceChrome(control));
            }
        }
    }
}
