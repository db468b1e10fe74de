/*
 * Boolean scalar data element that supplies a blank clone, orders itself against other boolean
 * elements by value, and lists the controls that can display it.
 */
using System;
using System.Collections.Generic;
using Obdenix.Designer.Core;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.DataModels;

[DisplayIcon("pb_datasource_boolean")]
internal class ObdenixBooleanElementInfo : ObdenixScalarElementInfo<Boolean>, IComparable
{
    #region Constructors

    public ObdenixBooleanElementInfo()
    {
    }

    public ObdenixBooleanElementInfo(string name)
        : base(name)
    {
    }

    public ObdenixBooleanElementInfo(string name, Boolean value)
        : base(name, value)
    {
    }

    #endregion Constructors

    #region Implementation of IComparable

    public int CompareTo(object obj)
    {
        // Only an ObdenixBooleanElementInfo is compared; any other object, null included, counts as
        // equal and gives 0.
        var boolElement = obj as ObdenixBooleanElementInfo;
        // Boolean.CompareTo puts false before true, so comparing a false element with a true one
        // gives a negative result.
        return boolElement != null ? ValueOfType.CompareTo(boolElement.ValueOfType) : 0;
    }

    #endregion Implementation of IComparable

    #region Overridden members

    /// <summary>
    /// Returns a blank instance for the base cloning to fill.
    /// </summary>
    protected override object CloneOverride()
    {
        return new ObdenixBooleanElementInfo();
    } // CloneOverride
    
    public override List<ControlMenuItem> GetControlMenuItems()
    {
        // Offers four controls for a boolean: text block, check box, toggle switch and radio
        // button. Each has a localized name, an icon key and a control type name.
        return new() { new() { Name = ResourcesHelper.GetValue("_General_Text_1"), IconName = "pb_control_text", TypeName = "TextBlockItem" }, new() { Name = ResourcesHelper.GetValue("_General_CheckBox"), IconName = "pb_control_check_box", TypeName = "CheckBoxItem" }, new() { Name = ResourcesHelper.GetValue("_General_ToggleSwitch"), IconName = "pb_control_toggle_switch", TypeName = "ToggleSwitchItem" }, new() { Name = ResourcesHelper.GetValue("MainWindow_RadioButton"), IconName = "pb_control_radio_button", TypeName = "RadioButtonItem" } };
    }

    #endregion Overridden members
}
