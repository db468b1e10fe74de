/*
 * Numeric data element that holds a double, can be ordered by value, and lists the controls
 * offered for a number.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Obdenix.Designer.DataModels
{
    internal class NumberElementInfo : DataElementInfo<double>, IComparable
    {
        /// <summary>
        /// Returns false for every instance of this type, regardless of value.
        /// </summary>
        [JsonIgnore]
        public override bool TriggerRefreshScriptOnLoad
        {
            get
            {
                return false;
            }
        }

        public NumberElementInfo()
        {
        }

        public NumberElementInfo(string name, double value = 0)
            : base(name)
        {
            Value = value;
        }

        /// <summary>
        /// Orders by ValueOfType; for example, 2.5 against 7 gives a negative result. Any other
        /// object, including null, compares as equal (0) instead of throwing.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is NumberElementInfo objInfo)
            {
                return ValueOfType.CompareTo(objInfo.ValueOfType);
            }
            return 0;
        }

        protected override object CloneOverride()
        {
            // Only a blank instance of the right type is created here; this method copies no name
            // or value.
            return new NumberElementInfo();
        }


        /// <summary>
        /// Offers five controls for a numeric element: text block, linear gauge, circular gauge,
        /// slider and text box, with display names taken from resources.
        /// </summary>
        public override List<ControlMenuItem> GetControlMenuItems()
        {
            return new List<ControlMenuItem>()
            {
                new ControlMenuItem()
                {
                    Name = ResourcesHelper.GetValue("_General_Text_1"),
                    IconName = "pb_control_text",
                    TypeName = "TextBlockItem"
                },
                new ControlMenuItem()
                {
                    Name = ResourcesHelper.GetValue("_General_LinearGauge"),
                    IconName = "pb_control_linear_gauge",
                    TypeName = "SfLinearGaugeItem"
                },
                new ControlMenuItem()
                {
                    Name = ResourcesHelper.GetValue("_General_CircularGauge"),
                    IconName = "pb_control_circular_gauge",
                    TypeName = "SfCircularGaugeItem"
                },
                new ControlMenuItem()
                {
                    Name = ResourcesHelper.GetValue("_General_Slider"),
                    IconName = "pb_control_slider",
                    TypeName = "SliderItem"
                },
                new ControlMenuItem()
                {
                    Name = ResourcesHelper.GetValue("_General_TextBox"),
                    IconName = "pb_control_text_box",
                    TypeName = "TextBoxItem"
                }
            };
        }
    }
}
