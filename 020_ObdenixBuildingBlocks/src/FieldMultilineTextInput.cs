/*
 * Turns a FieldTextInput into a multi-line box capped at 200 by 170 and at least 30 high; the
 * minimum width is applied only when the initial value is empty.
 */
using System;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("field_multilinetext")]
    public class FieldMultilineTextInput : FieldTextInput
    {
        public FieldMultilineTextInput(string value) : this(value, 70d, 40d, null) { }
        public FieldMultilineTextInput(string value, double minWidth, double minHeight) : this(value, minWidth, minHeight, null) { }

        public FieldMultilineTextInput(string value, double minWidth, double minHeight, Validator validator) : base(value, validator)
        {
            Control.IsMultilineTextInput = true;
            Control.MaxWidth = 200d;
            Control.MaxHeight = 170d;

            Control.MinHeight = Math.Max(30d, minHeight);

            // value must be non-null here. Example: an empty value with minWidth 20 gives MinWidth
            // 30, while a non-empty value leaves MinWidth untouched.
            if (value.Length == 0)
                Control.MinWidth = Math.Max(30d, minWidth);
        }
    }
}
