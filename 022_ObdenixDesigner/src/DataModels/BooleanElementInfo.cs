using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Views;
using Obdenix.Designer.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A true/false data element. CompareTo sorts false before true and treats any other object as
    /// equal.
    /// </summary>
    internal class BooleanElementInfo : DataElementInfo<bool>, IComparable
    {
        /// <summary>
        /// Gets a value indicating whether the element formula should be executed once on load to connect properties correctly
        /// </summary>
        [JsonIgnore]
        public override bool TriggerRefreshScriptOnLoad => false;

        public BooleanElementInfo()
            : base()
        {
        }

        public BooleanElementInfo(string name, bool value = false)
            : base(name)
        {
            Value = value;
        }

        public int CompareTo(object obj)
        {
            var boolObj = obj as BooleanElementInfo;
            // Anything that is not a BooleanElementInfo, including null, compares as equal (0)
            // rather than throwing.
            return boolObj != null ? ValueOfType.CompareTo(boolObj.ValueOfType) : 0;
        }

        protected override object CloneOverride()
        {
            // Returns a blank instance; the value and name are copied by the base clone steps, not
            // here.
            return new BooleanElementInfo();
        }

        /// <summary>
        /// Gets the control menu items, which should be shown in the context menu of the data element in the package explorer, when the item should be used a control in the designer.
        /// </summary>
        /// <returns>
        /// New instances of the control menu items, or an empty list.
        /// </returns>
        public override List<ControlMenuItem> GetControlMenuItems()
        {
            // A new list is built on each call, so callers may change it freely.
            return new List<ControlMenuItem>
            {
                new ControlMenuItem
                {
                    Name = ResourcesHelper.GetValue("_General_Text_1"),
                    IconName = "pb_control_text",
                    TypeName = "TextBlockItem",
                },
                new ControlMenuItem
                {
                    Name = ResourcesHelper.GetValue("_General_CheckBox"),
                    IconName = "pb_control_check_box",
                    TypeName = "CheckBoxItem",
                },
                new ControlMenuItem
                {
                    Name = ResourcesHelper.GetValue("_General_ToggleSwitch"),
                    IconName = "pb_control_toggle_switch",
                    TypeName = "ToggleSwitchItem",
                },
                new ControlMenuItem
                {
                    Name = ResourcesHelper.GetValue("MainWindow_RadioButton"),
                    IconName = "pb_control_radio_button",
                    TypeName = "RadioButtonItem",
                }
            };
        }
    }
}
