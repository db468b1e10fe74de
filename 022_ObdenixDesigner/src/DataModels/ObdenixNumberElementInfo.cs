/*
 * Designer element for a numeric scalar data source holding a double. It can be ordered against
 * other number elements by value and clones to a blank instance of its own type. It offers five
 * controls that can show or edit a number.
 */
using System;
using System.Collections.Generic;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

#nullable enable
namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_number")]
    internal class ObdenixNumberElementInfo : ObdenixScalarElementInfo<double>, IComparable
    {
        /// <summary>
        /// The constructors pass name and value straight to ObdenixScalarElementInfo. CloneOverride
        /// uses the parameterless one.
        /// </summary>
        public ObdenixNumberElementInfo()
        {
        }

        public ObdenixNumberElementInfo(string name) : base(name)
        {
        }

        public ObdenixNumberElementInfo(string name, double value) : base(name, value)
        {
        }

        /// <summary>
        /// Anything that is not an ObdenixNumberElementInfo, null included, compares as equal (0).
        /// Otherwise ordering follows the double comparison of ValueOfType.
        /// </summary>
        public int CompareTo(object obj)
        {
            ObdenixNumberElementInfo? numberElementInfo = obj as ObdenixNumberElementInfo;
            if (numberElementInfo == null)
            {
                return 0;
            }
            // double.CompareTo puts NaN before every other value and treats two NaNs as equal, so
            // ordering stays consistent when NaN values are present.
            return this.ValueOfType.CompareTo(numberElementInfo.ValueOfType);
        }

        protected override object CloneOverride()
        {
            // Only the type of the new instance is decided here, since this class declares no
            // fields of its own to copy.
            return new ObdenixNumberElementInfo();
        }

        public override List<ControlMenuItem> GetControlMenuItems()
        {
            // The list runs text block, linear gauge, circular gauge, slider and text box. Display
            // names come from resource keys, while IconName and TypeName are fixed strings that
            // must match the control types.
            return new List<ControlMenuItem>
            {
                new ControlMenuItem
                {
                    Name = ResourcesHelper.GetValue("_General_Text_1"),
                    IconName = "pb_control_text",
                    TypeName = "TextBlockItem"
                },
                new ControlMenuItem
                {
                    Name = ResourcesHelper.GetValue("_General_LinearGauge"),
                    IconName = "pb_control_linear_gauge",
                    TypeName = "SfLinearGaugeItem"
                },
                new ControlMenuItem
                {
                    Name = ResourcesHelper.GetValue("_General_CircularGauge"),
                    IconName = "pb_control_circular_gauge",
                    TypeName = "SfCircularGaugeItem"
                },
                new ControlMenuItem
                {
                    Name = ResourcesHelper.GetValue("_General_Slider"),
                    IconName = "pb_control_slider",
                    TypeName = "SliderItem"
                },
                new ControlMenuItem
                {
                    Name = ResourcesHelper.GetValue("_General_TextBox"),
                    IconName = "pb_control_text_box",
                    TypeName = "TextBoxItem"
                }
            };
        }
    }
}
