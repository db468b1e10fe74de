/*
 * A base control that runs InitializeTemplate and then UpdateVisual only on the first template
 * application; later applications skip both. TemplateApplied is set between the two calls, so
 * UpdateVisual overrides already see it as true.
 */
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    public abstract class TemplatedControl : Control
    {
        protected bool TemplateApplied { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (!TemplateApplied)
            {
                InitializeTemplate();

                TemplateApplied = true;

                UpdateVisual();
            }
        }

        protected virtual void InitializeTemplate()
        {
        }

        protected virtual void UpdateVisual()
        {
        }
    }
}
