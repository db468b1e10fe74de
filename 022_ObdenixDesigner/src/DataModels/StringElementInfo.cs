/*
 * Models a data element that holds a string. It orders instances by their string value, offers
 * text-based controls as the menu choices when the element is used, and turns off the
 * refresh-script-on-load trigger.
 */
using Obdenix.Designer.Controls;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdenix.Designer.DataModels;

class StringElementInfo : DataElementInfo<string>, IComparable
{
    [JsonIgnore]
    public override bool TriggerRefreshScriptOnLoad => false;

    public StringElementInfo()
    {
    }

    public StringElementInfo(string name) : this(name, null)
    {
    }

    public StringElementInfo(string name, string value) : base(name)
    {
        this.Value = value;
    }

    public int CompareTo(object obj)
    {
        // Compares by ValueOfType. Any object that is not a StringElementInfo compares as equal,
        // returning 0.
        if (obj is StringElementInfo stringElement)
            return ValueOfType.CompareTo(stringElement.ValueOfType);
        return 0;
    }

    protected override object CloneOverride()
    {
        // Returns an empty element; the name and value are not set here.
        return new StringElementInfo();
    }

    public override List<ControlMenuItem> GetControlMenuItems()
    {
        // Offers three control types for a string element: a text block, a text ticker and a text
        // box, with localized names.
        return new List<ControlMenuItem>() {
            new ControlMenuItem{ Name = ResourcesHelper.GetValue("_General_Text_1"), IconName = "pb_control_text", TypeName = "TextBlockItem" },
            new ControlMenuItem{ Name = ResourcesHelper.GetValue("_General_TextTicker"), IconName = "pb_control_text_ticker", TypeName = "TextTickerItem" },
            new ControlMenuItem{ Name = ResourcesHelper.GetValue("_General_TextBox"), IconName = "pb_control_text_box", TypeName = "TextBoxItem" }
        };
    }
}
