/*
 * Layout element that shows a field's control and takes its vertical alignment from the field,
 * replacing the default set by the base constructor.
 */
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public class FieldElement : ControlElement
    {
        #region Constructors

        public FieldElement(Row row, Field field)
            : base(row)
        {
            this.Control = field.GetOrThrowIfNull(nameof(field)).Control;
            this.VAlignment = field.VAlignment;
        }
        #endregion
    }
}
