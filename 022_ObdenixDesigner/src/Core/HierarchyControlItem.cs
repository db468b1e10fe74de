/*
 * A hierarchy node for a single control. Its Object narrows the base payload to ControlInfo, so a
 * payload of any other type reads as null here, while the base property still holds it.
 */
using System.Diagnostics;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Core
{
    [DebuggerDisplay("Item {" + nameof(Object)+ ".GetDisplayName(textBlockHandling: true)}")]
    public class HierarchyControlItem : HierarchyItem
    {
        #region Public Properties

        public new ControlInfo Object
        {
            get => base.Object as ControlInfo;

            set => base.Object = value;
        }

        #endregion
    }
}
