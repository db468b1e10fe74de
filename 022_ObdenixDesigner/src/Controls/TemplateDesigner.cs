/*
 * A Designer whose every instance starts from a new TemplateInfo object.
 */
using Obdenix.Designer;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    class TemplateDesigner : Designer
    {
        public TemplateDesigner() : base(new TemplateInfo())
        {
        }
    }


}
