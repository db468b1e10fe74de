/*
 * A FieldLabel that also implements ISupportSerialization, unlike its base; its constructors never
 * make the text bold.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("field_label_serializable")]
    public class FieldLabelSerializable : FieldLabel, ISupportSerialization
    {
        public FieldLabelSerializable(string value) : base(value, null) { }
        public FieldLabelSerializable(string value, Validator validator) : base(value, validator) { }
    }

}
