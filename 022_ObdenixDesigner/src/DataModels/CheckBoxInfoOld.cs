/*
 * Keeps the checkbox's settings as strings and a flag stored through SetProperty, with defaults
 * set in the constructor. A copy is made in two steps: CloneOverride produces a default instance,
 * then CloneProperties overwrites its six properties before the base class copies the rest.
 * IsChecked and Text are the values searched, listed and renamed as data element references.
 * ToXaml may give these two to a ScriptBinder instead of writing them as attributes. It writes the
 * base attributes, then the checkbox attributes, then passes the binder to the base overload and
 * ends the element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Windows;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Views;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Designer model of the legacy checkbox element. It writes a controls:ObdenixCheckBoxOld
    /// element and has no corner radius, label padding, label position or new-control flag.
    /// </summary>
    [DebuggerDisplay("CheckBoxOld: {Text}")]
    [LocalizedDisplayName("_General_CheckBox")]
    [DisplayIcon("pb_control_check_box")]
    [AssociatedMock(typeof(CheckBoxMock))]
    [AssociatedVisual(typeof(CheckBoxItemOld))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [AssociatedEvent("Checked", typeof(RoutedEventArgsMock))]
    [AssociatedEvent("Unchecked", typeof(RoutedEventArgsMock))]
    [AssociatedEvent("Toggled", typeof(RoutedEventArgsMock))]
    [PbControlEditor(typeof(CheckBoxOldInfoEditor), typeof(MultipleCheckBoxInfoOldEditor))]
    internal class CheckBoxInfoOld : ControlInfo, IFontBasedControl
    {

        #region Properties

        /// <summary>
        /// A string rather than a bool, so it can hold whatever ToXamlBindingString or the script
        /// binder accepts. The constructor starts it as "True".
        /// </summary>
        private string _isChecked;
        [Display(Name = "_General_IsChecked", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(BooleanPropertyEditor), typeof(BooleanPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Boolean", true)]
        [ConditionalFormattingProperty(typeof(ConditionBooleanPropertyEditor))]
        public string IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(value, ref _isChecked, nameof(IsChecked)); }
        }
        
        private string _text;
        [Display(Name = "_General_Text_1", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
        [DefaultDialog]
        public string Text
        {
            get { return _text; }
            // Null becomes an empty string before storing, so Text is never null once assigned.
            // The other string setters keep null as given.
            set { SetProperty(value ?? string.Empty, ref _text, nameof(Text)); }
        }

        /// <summary>
        /// Written only when neither null nor empty; otherwise the element has no Font attribute.
        /// </summary>
        private string _font;
        [Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        public string Font
        {
            get { return _font; }
            set { SetProperty(value, ref _font, nameof(Font)); }
        }

        /// <summary>
        /// When not null or whitespace, feeds both SquareColorChecked and BorderBrush; a blank
        /// value omits both.
        /// </summary>
        private string _primaryColor;
        [Display(Name = "_General_PrimaryColor", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        public string PrimaryColor
        {
            get { return _primaryColor; }
            set { SetProperty(value, ref _primaryColor, nameof(PrimaryColor)); }
        }

        /// <summary>
        /// When not null or whitespace, feeds both SquareColor and CheckmarkColor; a blank value
        /// omits both.
        /// </summary>
        private string _secondaryColor;
        [Display(Name = "_General_SecondaryColor", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        public string SecondaryColor
        {
            get { return _secondaryColor; }
            set { SetProperty(value, ref _secondaryColor, nameof(SecondaryColor)); }
        }

        /// <summary>
        /// Only false is written, as IsEnabled="False"; true leaves the attribute out.
        /// </summary>
        private bool _isEnabled;
        [Display(Name = "_General_IsEnabled", GroupName = "_General_Layout", Order = 5, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [ConditionalFormattingProperty(typeof(ConditionBooleanPropertyEditor))]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(value, ref _isEnabled, nameof(IsEnabled)); }
        }
        #endregion

        /// <summary>
        /// Defaults go through the setters. The colors are read from PackageThemeService.CheckBox,
        /// and Height starts at 58.
        /// </summary>
        public CheckBoxInfoOld()
        {
            IsChecked = "True";
            Text = "I love Obdenix";
            Font = DefaultFonts.Default;
            Width = 434;
            Height = 58;
            Margin = new ThicknessInfo(10, 10);
            PrimaryColor = PackageThemeService.CheckBox.PrimaryColor;
            SecondaryColor = PackageThemeService.CheckBox.SecondaryColor;
            IsEnabled = true;
        }

        /// <summary>
        /// Returns a default instance whose values CloneProperties then overwrites.
        /// </summary>
        protected override object CloneOverride()
        {
            return new CheckBoxInfoOld();
        }

        /// <summary>
        /// Copies the six properties declared here, then defers to the base for inherited ones. Any
        /// property added to this class must also be copied here, or clones keep its constructor
        /// default.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<CheckBoxInfoOld>(c =>
            {
                c.IsChecked = IsChecked;
                c.Text = Text;
                c.Font = Font;
                c.PrimaryColor = PrimaryColor;
                c.SecondaryColor = SecondaryColor;
                c.IsEnabled = IsEnabled;
            }));
        }

        /// <summary>
        /// The base list comes first, then the six properties, then the three event names.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var properties = base.GetPropertiesForGrid(isDragging);
            properties.Add(nameof(IsChecked));
            properties.Add(nameof(Text));
            properties.Add(nameof(Font));
            properties.Add(nameof(PrimaryColor));
            properties.Add(nameof(SecondaryColor));
            properties.Add(nameof(IsEnabled));

            properties.Add(nameof(CheckedEvent));
            properties.Add(nameof(UncheckedEvent));
            properties.Add(nameof(ToggledEvent));
            return properties;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // A null element passes a null name to the helper; only IsChecked and Text are
            // searched.
            return BindingHelper.ContainsElementName(new[] { IsChecked, Text }, element?.Name, this, true);
        }

        public override IList<string> GetDataElementReferences()
        {
            return BindingHelper.GetDataElementReferences(new[] { IsChecked, Text }, this, true);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Passes property names, not current values, together with this instance.
            BindingHelper.UpdateElementName(new[] { nameof(IsChecked), nameof(Text) }, oldName, newName, this, true);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixCheckBoxOld");

            ToXamlWithoutShadowControl(writer);

            // A binder made per call collects script bindings for IsChecked and Text only.
            var scriptBinder = new ScriptBinder();
            // A script value goes to the binder and no IsChecked attribute is written; otherwise
            // ToXamlBindingString produces the attribute value.
            if (scriptBinder.IsScriptDefined(IsChecked))
            {
                scriptBinder.BindToProperty(nameof(IsChecked), IsChecked);
            }
            else
            {
                writer.WriteAttributeString(nameof(IsChecked), ToXamlBindingString(IsChecked));
            }

            if (!string.IsNullOrEmpty(Font))
            {
                writer.WriteAttributeString("Font", Font);
            }

            if (!IsEnabled)
            {
                writer.WriteAttributeString("IsEnabled", "False");
            }

            // Same choice for Text: either the binder or the attribute, never both.
            if (scriptBinder.IsScriptDefined(Text))
            {
                scriptBinder.BindToProperty(nameof(Text), Text);
            }
            else
            {
                writer.WriteAttributeString(nameof(Text), ToXamlBindingString(Text));
            }

            if (PrimaryColor.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString("SquareColorChecked", PrimaryColor);
                writer.WriteAttributeString("BorderBrush", PrimaryColor);
            }

            if (SecondaryColor.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString("SquareColor", SecondaryColor);
                writer.WriteAttributeString("CheckmarkColor", SecondaryColor);
            }

            // Passed only after both script checks, so every binding collected above reaches the
            // base overload before the element ends.
            ToXaml(writer, scriptBinder);
            WriteEndElement(writer);
        }
    }
}
