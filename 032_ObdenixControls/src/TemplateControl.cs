/*
 * Base for templated controls such as PBCheckBox: the first OnApplyTemplate runs
 * InitializeTemplate, sets TemplateApplied, then calls UpdateVisual; later applications only run
 * the base method.
 */
using System.Windows.Controls;

namespace Obdenix.Controls
{
    public abstract class TemplateControl : Control
    {
        protected bool TemplateApplied { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (!this.TemplateApplied)
            {
                this.InitializeTemplate();
                this.TemplateApplied = true;
                this.UpdateVisual();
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
