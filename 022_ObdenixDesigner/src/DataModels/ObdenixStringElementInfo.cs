/*
 * Designer element for a string scalar data source. It can be ordered against other string
 * elements by value and clones to a blank instance of its own type. It offers three text controls.
 */
using System;
using System.Collections.Generic;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

#nullable enable
namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_string")]
    internal class ObdenixStringElementInfo : ObdenixScalarElementInfo<string>, IComparable
    {
        /// <summary>
        /// The constructors pass name and value straight to ObdenixScalarElementInfo. CloneOverride
        /// uses the parameterless one.
        /// </summary>
        public ObdenixStringElementInfo()
        {
        }

        public ObdenixStringElementInfo(string name) : base(name)
        {
        }

        public ObdenixStringElementInfo(string name, string value) : base(name, value)
        {
        }

        /// <summary>
        /// Anything that is not an ObdenixStringElementInfo, null included, compares as equal (0).
        /// Otherwise string.CompareTo is used, which compares by the current culture, not
        /// ordinally.
        /// </summary>
        public int CompareTo(object? obj)
        {
            ObdenixStringElementInfo? stringElementInfo = obj as ObdenixStringElementInfo;
            if (stringElementInfo == null)
            {
                return 0;
            }
            // If this element's value is null the call throws NullReferenceException. If only the
            // other value is null, this element sorts after it, because string.CompareTo(null)
            // returns 1.
            return this.ValueOfType.CompareTo(stringElementInfo.ValueOfType);
        }

        protected override object CloneOverride()
        {
            // Only the type of the new instance is decided here, since this class declares no
            // fields of its own to copy.
            return new ObdenixStringElementInfo();
        }

        public override List<ControlMenuItem> GetControlMenuItems()
        {
            // Offers a text block, a text ticker and a text box, with no gauge or slider. Names
            // come from resource keys, while IconName and TypeName are fixed strings.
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
                    Name = ResourcesHelper.GetValue("_General_TextTicker"),
                    IconName = "pb_control_text_ticker",
                    TypeName = "TextTickerItem"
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
