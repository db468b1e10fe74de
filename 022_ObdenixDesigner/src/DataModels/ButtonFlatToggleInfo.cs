/*
 * Describes a flat toggle button in the designer. It keeps the checked state, caption and font as
 * strings, and copies them into clones. It reports and renames the data elements that IsChecked
 * and Text reference, and writes everything as a controls:ObdenixButtonFlatToggle element. Each of
 * IsChecked and Text is either handed to a ScriptBinder as a script or written as an attribute.
 * The binder then goes to the base ToXaml overload before the element is closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.Views;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels;

[DebuggerDisplay("ButtonFlatToggle")]
[LocalizedDisplayName(nameof(Resources.ButtonFlatToogleInfo_ToggleButton))]
[DisplayIcon("pb_control_button")]
[AssociatedMock(typeof(ButtonFlatToggleMock))]
[AssociatedVisual(typeof(ButtonFlatToggleItem))]
[AssociatedDialog(typeof(ControlPropertiesDialog))]
[AssociatedEvent(
    "Checked",
    typeof(RoutedEventArgsMock))]
[AssociatedEvent(
    "Unchecked",
    typeof(RoutedEventArgsMock))]
internal class ButtonFlatToggleInfo : ControlInfo, IFontBasedControl
{
    /// <summary>
    /// Stored as a string, which ToXaml may treat as a script, a binding or a literal value; the
    /// constructor starts it at "False".
    /// </summary>
    private string _isChecked;
    private string _text;
    private string _font;

    [Display(
        ResourceType = typeof(Resources),
        Name = nameof(Resources._General_Data_Text),
        GroupName = nameof(Resources._General_General),
        Order = 3)]
    [Category("Gen")]
    [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
    [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
    public string Text
    {
        get => _text;
        // Null is coerced to an empty string, so once the constructor has run Text is never null.
        set => SetProperty(
            value ?? string.Empty,
            ref _text);
    }

    [Display(
        ResourceType = typeof(Resources),
        Name = nameof(Resources._General_IsChecked),
        GroupName = nameof(Resources._General_General),
        Order = 4)]
    [Category("Gen")]
    [Editor(typeof(BooleanPropertyEditor), typeof(BooleanPropertyEditor))]
    [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Boolean")]
    [ConditionalFormattingProperty(typeof(ConditionBooleanPropertyEditor))]
    public string IsChecked
    {
        get => _isChecked;
        set => SetProperty(
            value,
            ref _isChecked);
    }

    [Display(
        ResourceType = typeof(Resources),
        Name = nameof(Resources._General_Font),
        GroupName = nameof(Resources._General_Appearance),
        Order = 0)]
    [Category("App")]
    [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
    public string Font
    {
        get => _font;
        set => SetProperty(value, ref _font);
    }

    public ButtonFlatToggleInfo()
    {
        this.IsChecked = "False";
        this.Text = "Toggle Me";
        this.Width = 300;
        this.Height = 82;
        this.Font = DefaultFonts.Default;
        this.Margin = new ThicknessInfo(10, 10);
        this.Background = "#FFC0C0C0";
    }

    protected override object CloneOverride()
    {
        // Only creates a blank instance carrying constructor defaults; this object's values are
        // copied in CloneProperties.
        return new ButtonFlatToggleInfo();
    }

    protected override object CloneProperties(object clone)
    {
        // The lambda copies the three properties this type adds onto the clone, and the same clone
        // is then passed to the base method.
        return base.CloneProperties(clone.As<ButtonFlatToggleInfo>(c =>
        {
            c.IsChecked = this.IsChecked;
            c.Text = this.Text;
            c.Font = this.Font;
        }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);
        if (this.Text.IsNullOrWhiteSpace())
        {
            // Reports a missing caption as an error; base validation runs first, so its messages
            // come before this one.
            messages.AddError(ResourcesHelper.GetValue(nameof(Resources.ButtonFlatToogleInfo_TextPropertyForToggleButtonIsMissing_)));
        }
    }

    public override IList GetPropertiesForGrid(bool isDragging = false)
    {
        var list = base.GetPropertiesForGrid(isDragging);
        list.Add(nameof(this.IsChecked));
        list.Add(nameof(this.Text));
        list.Add(nameof(this.Font));
        list.Add(nameof(this.Background));
        list.Add("CheckedEvent");
        list.Add("UncheckedEvent");

        return list;
    }

    public override bool IsDataElementUsed(DataElementInfo element)
    {
        // Searches both IsChecked and Text, the same pair that GetDataElementReferences reads and
        // UpdateDataElementReferences renames; Font is matched only against styles. A null element
        // passes a null name to the helper.
        return BindingHelper.ContainsElementName(new[] { this.IsChecked, this.Text }, element?.Name, this);
    }

    public override bool IsStyleElementUsed(StyleInfo style)
    {
        // A null Font never matches.
        return string.Equals(this.Font, style.Name, StringComparison.InvariantCulture) ||
               BindingHelper.ContainsStyleInConditionalFormatting(style, this.ConditionalFormatting);
    }

    public override IList<string> GetDataElementReferences()
    {
        return BindingHelper.GetDataElementReferences(
            new[] { this.IsChecked, this.Text },
            this);
    }

    public override void UpdateDataElementReferences(string oldName, string newName)
    {
        // Unlike the two lookups above, this passes property names rather than their values.
        BindingHelper.UpdateElementName(
            new[] { nameof(this.IsChecked), nameof(this.Text) },
            oldName,
            newName,
            this);
    }

    public override void ToXaml(XmlTextWriter writer)
    {
        writer.WriteStartElement("controls:ObdenixButtonFlatToggle");

        this.ToXamlWithoutShadowControl(writer);

        var scriptBinder = new ScriptBinder();

        // If the value holds a script, it goes to the binder instead of an attribute. Otherwise, a
        // value that parses as a designer binding is written in XAML binding syntax, and anything
        // else is written as the raw string.
        if (scriptBinder.IsScriptDefined(this.IsChecked))
        {
            scriptBinder.BindToProperty("IsChecked", this.IsChecked);
        }
        else
        {
            writer.WriteAttributeString("IsChecked", DesignerBinding.Parse(this.IsChecked)?.ToXamlBindingString() ?? this.IsChecked);
        }
        // Text follows the same script, binding or literal choice as IsChecked.
        if (scriptBinder.IsScriptDefined(this.Text))
        {
            scriptBinder.BindToProperty("Text", this.Text);
        }
        else
        {
            writer.WriteAttributeString("Text", DesignerBinding.Parse(this.Text)?.ToXamlBindingString() ?? this.Text);
        }
        // Font is omitted when null or empty.
        if (!string.IsNullOrEmpty(this.Font))
        {
            writer.WriteAttributeString("Font", this.Font);
        }

        // The binder, holding any scripts found above, is passed to the base overload only after
        // all of this type's attributes are written.
        this.ToXaml(writer, scriptBinder);

        this.WriteEndElement(writer);
    }
}
