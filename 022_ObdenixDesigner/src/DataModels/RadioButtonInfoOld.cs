/*
 * Describes a radio button placed in the designer. It holds the button's settings as strings or
 * flags, supplies them to the property grid, checks them, clones them and writes them out as a
 * controls:ObdenixRadioButtonOld XAML element. The constructor seeds the defaults through the
 * property setters, so the null-to-empty rules of Text and GroupName already apply to them.
 * IsChecked and Text can each hold a script, a data binding or a literal, and ToXaml decides which
 * one applies for each value. The data-element methods scan only these two properties, and colours
 * start from the theme and are written only when set.
 */
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.JSON;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("RadioButtonOld: {Text}")]
    [LocalizedDisplayName("MainWindow_RadioButton"), DisplayIcon("pb_control_radio_button")]
    [AssociatedMock(typeof (RadioButtonMock))]
    [AssociatedVisual(typeof (RadioButtonItemOld))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [AssociatedEvent("Checked", typeof(RoutedEventArgsMock))]
    [AssociatedEvent("Unchecked", typeof(RoutedEventArgsMock))]
    [PbControlEditor(typeof(RadioButtonInfoOldEditor), typeof(MultipleRadioButtonInfoOldEditor))]
    class RadioButtonInfoOld : ControlInfo, IFontBasedControl
    {
        /// <summary>
        /// Kept as a string, not a bool, so it can hold a literal such as "True", a binding
        /// expression or a script; ToXaml resolves which one it is.
        /// </summary>
        private string _isChecked;
        private string _text;
        private string _groupName;
        private string _font;
        private string _primaryColor;
        private string _secondaryColor;
        private bool _isEnabled;

        [Display(Name = "_General_IsChecked", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))] 
        [Category("Gen")]
        [Editor(typeof(BooleanPropertyEditor), typeof(BooleanPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Boolean", true)]
        public string IsChecked
        {
            get => _isChecked;
            set => this.SetProperty(value, ref _isChecked);
        }

        [Display(Name = "_General_Text_1", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
        [DefaultDialog]
        public string Text
        {
            get => _text;
            // A null value is stored as an empty string, so Text is never null once it has been
            // assigned.
            set => this.SetProperty(value ?? string.Empty, ref _text);
        }
        
        [Display(Name = "_General_GroupKey", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
        [Category("Gen")]
        public string GroupName
        {
            get => _groupName;
            // Null becomes an empty string; a blank name is not rejected here but reported as an
            // error by Validate.
            set => this.SetProperty(value ?? string.Empty, ref _groupName);
        }

        [Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor), null)]
        public string Font
        {
            get => _font;
            set => this.SetProperty(value, ref _font);
        }
        
        [Display(Name = "_General_PrimaryColor", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor), null)]
        [ProjectColor]
        public string PrimaryColor
        {
            get => _primaryColor;
            set => SetProperty(value, ref _primaryColor);
        }

        [Display(Name = "_General_SecondaryColor", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor), null)]
        [ProjectColor]
        public string SecondaryColor
        {
            get => _secondaryColor;
            set => this.SetProperty(value, ref _secondaryColor);
        }
        [Display(Name = "_General_IsEnabled", GroupName = "_General_Layout", Order = 5, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [ConditionalFormattingProperty(typeof(ConditionBooleanEditor), null)]
        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.SetProperty(value, ref _isEnabled);
        }
        /// <summary>
        /// Defaults are a checked button with text "Text" in group "Group1", 400 by 58 with a 10,10
        /// margin, enabled, and with the radio-button colours from PackageThemeService. With these
        /// defaults a freshly dropped button already passes the GroupName check in Validate.
        /// </summary>
        public RadioButtonInfoOld()
        {
            IsChecked = "True";
            Text = "Text";
            GroupName = "Group1";
            Font = DefaultFonts.Default;
            Width = 400;
            Height = 58;
            Margin = new ThicknessInfo(10, 10);
            PrimaryColor = PackageThemeService.RadioButton.PrimaryColor;
            SecondaryColor = PackageThemeService.RadioButton.SecondaryColor;
            IsEnabled = true;
        }

        /// <summary>
        /// Creates a blank instance carrying the constructor defaults; CloneProperties then
        /// overwrites them with this object's values.
        /// </summary>
        protected override object CloneOverride()
        {
            return new RadioButtonInfoOld();
        }

        protected override object CloneProperties(object clone)
        {
            // The lambda copies the seven properties declared in this class; inherited ones are
            // left to base.CloneProperties.
            return base.CloneProperties(clone.As<RadioButtonInfoOld>(c =>
            {
                c.IsChecked = IsChecked;
                c.Text = Text;
                c.GroupName = GroupName;
                c.Font = Font;
                c.PrimaryColor = PrimaryColor;
                c.SecondaryColor = SecondaryColor;
                c.IsEnabled = IsEnabled;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Whitespace-only names fail as well, so " " is reported just like an empty string.
            if (GroupName.IsNullOrWhiteSpace())
            {
                messages.AddError(
                    ResourcesHelper.GetValue(
                        "RadioButtonInfo_GroupNameMustBeDefinedForRadioButton_"));
            }
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var result = base.GetPropertiesForGrid(isDragging);
            result.Add(nameof(IsChecked));
            result.Add(nameof(Text));
            result.Add(nameof(GroupName));
            result.Add(nameof(Font));
            result.Add(nameof(PrimaryColor));
            result.Add(nameof(SecondaryColor));
            result.Add(nameof(IsEnabled));
            // Given as string literals rather than nameof because no CheckedEvent or
            // UncheckedEvent member is declared here; they pair with the Checked and Unchecked
            // events in the class attributes.
            result.Add("CheckedEvent");
            result.Add("UncheckedEvent");
            return result;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // Only IsChecked and Text are searched; a null element passes a null name on to
            // BindingHelper.
            return BindingHelper.ContainsElementName(new[] { IsChecked, Text }, element?.Name, this, true);
        }

        public override IList<string> GetDataElementReferences()
        {
            return BindingHelper.GetDataElementReferences(new[] { IsChecked, Text }, this, true);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Passes property names rather than values, so BindingHelper can rewrite those two
            // properties on this object.
            BindingHelper.UpdateElementName(new[] { nameof(IsChecked), nameof(Text) }, oldName, newName, this, true);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixRadioButtonOld");
            // Writes the inherited attributes. XmlTextWriter accepts attributes only while the
            // start tag is open, so all attribute writes must come before WriteEndElement.
            this.ToXamlWithoutShadowControl(writer);
            // One binder collects the script-backed values of IsChecked and Text and is handed to
            // ToXaml(writer, scriptBinder) at the end.
            ScriptBinder scriptBinder = new ScriptBinder();
            // Each value has three possible outcomes. A script goes to the binder and writes no
            // attribute here. Otherwise the value is parsed as a binding, and if parsing yields
            // null the raw string, such as "True", is written as it is.
            if (scriptBinder.IsScriptDefined(IsChecked))
            {
                scriptBinder.BindToProperty("IsChecked", IsChecked);
            }
            else
            {
                var binding = DesignerBinding.Parse(IsChecked, false);
                writer.WriteAttributeString("IsChecked", binding?.ToXamlBindingString() ?? IsChecked);
            }

            if (!string.IsNullOrEmpty(Font))
            {
                writer.WriteAttributeString("Font", Font);
            }

            if (scriptBinder.IsScriptDefined(Text))
            {
                scriptBinder.BindToProperty(nameof(Text), Text);
            }
            else
            {
                var binding = DesignerBinding.Parse(Text, false);
                writer.WriteAttributeString(nameof(Text), binding?.ToXamlBindingString() ?? Text);
            }

            // The setter maps null to an empty string, so this test passes for any assigned value,
            // and an empty GroupName is still written as an empty attribute.
            if (GroupName != null)
            {
                writer.WriteAttributeString(nameof(GroupName), GroupName);
            }

            // Only false is written; an enabled button leaves the attribute out.
            if (!IsEnabled)
            {
                writer.WriteAttributeString(nameof(IsEnabled), false.ToString());
            }

            // One primary colour drives three circle attributes: the checked fill and both border
            // brushes. A blank or whitespace colour writes none of them.
            if (PrimaryColor.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString("CircleColorChecked", PrimaryColor);
                writer.WriteAttributeString("CircleBorderBrush", PrimaryColor);
                writer.WriteAttributeString("CircleBorderBrushChecked", PrimaryColor);
            }

            // The secondary colour fills the circle background in both the unchecked and the
            // checked state.
            if (SecondaryColor.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString("CircleBackgroundColor", SecondaryColor);
                writer.WriteAttributeString("CircleBackgroundColorChecked", SecondaryColor);
            }

            // Emits whatever the binder collected before the element is closed.
            this.ToXaml(writer, scriptBinder);
            this.WriteEndElement(writer);
        }
    }
}
