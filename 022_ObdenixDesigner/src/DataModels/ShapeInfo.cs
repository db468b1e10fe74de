/*
 * Shared base for shape controls: conditional formatting lists Background first, and data-element
 * use is checked by the element's name with no property names supplied.
 */
using System.Collections;
using System.Collections.Generic;

using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels
{
    public abstract class ShapeInfo : ControlInfo
    {
        public override IList GetPropertiesOrderForConditionalFormatting()
        {
            return new List<string> { "Background"};
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            return BindingHelper.ContainsElementName((string[])null, element?.Name, this);
        }
    }
}
