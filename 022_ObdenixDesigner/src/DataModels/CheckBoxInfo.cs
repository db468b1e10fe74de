/*
 * Models one checkbox on a designer page. Each editable setting is a property stored through
 * SetProperty, and the constructor fills in the defaults. Cloning runs in two steps: CloneOverride
 * builds a fresh instance with constructor defaults, then CloneProperties overwrites its values
 * before the base class copies its own. IsChecked and Text are the only values checked for data
 * element names. They are also the only ones ToXaml may hand to a ScriptBinder instead of writing
 * as attributes. ToXaml writes the start element, the base attributes and this class's attributes,
 * then passes the binder on and closes the element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Windows;
using System.Xml;
using Obdenix.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("CheckBox: {Text}")]
    [LocalizedDisplayName("_General_CheckBox")]
    [DisplayIcon("pb_control_check_box")]
    [AssociatedMock(typeof(CheckBoxMock))]
    [AssociatedVisual(typeof(CheckBoxItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [AssociatedEvent("Checked", typeof(RoutedEventArgsMock))]
    [AssociatedEvent("Unchecked", typeof(RoutedEventArgsMock))]
    [AssociatedEvent("Toggled", typeof(RoutedEventArgsMock))]
    [PbControlEditor(typeof(CheckBoxInfoEditor), typeof(MultipleCheckBoxInfoEditor))]
    internal class CheckBoxInfo : ControlInfo, IFontBasedControl
    {

        #region Properties

        /// <summary>
        /// Held as a string rather than a bool, so it can carry whatever ToXamlBindingString or the
        /// script binder accepts. The constructor starts it as "True", and it is one of the two
        /// values searched for data element names.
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
            // Null is turned into an empty string before storing, so after any assignment Text is
            // never null. The other string setters in this class store null as given.
            set { SetProperty(value ?? string.Empty, ref _text, nameof(Text)); }
        }

        /// <summary>
        /// Written to the XAML only when neither null nor empty; otherwise no Font attribute
        /// appears at all.
        /// </summary>
        private string _font;
        [Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        public string Font
        {
            get { return _font; }
            set { SetProperty(value, ref _font, nameof(Font)); }
        }

        /// <summary>
        /// When not null or whitespace, this one value becomes both SquareColorChecked and
        /// BorderBrush in the XAML. A blank value leaves out both attributes.
        /// </summary>
        private string _primaryColor;
        [Display(Name = "_General_PrimaryColor", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string PrimaryColor
        {
            get { return _primaryColor; }
            set { SetProperty(value, ref _primaryColor, nameof(PrimaryColor)); }
        }

        /// <summary>
        /// When not null or whitespace, this one value is written as both SquareColor and
        /// CheckmarkColor. A blank value leaves out both.
        /// </summary>
        private string _secondaryColor;
        [Display(Name = "_General_SecondaryColor", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string SecondaryColor
        {
            get { return _secondaryColor; }
            set { SetProperty(value, ref _secondaryColor, nameof(SecondaryColor)); }
        }

        /// <summary>
        /// Only the false case reaches the XAML, as IsEnabled="False". True writes nothing.
        /// </summary>
        private bool _isEnabled;
        [Display(Name = "_General_IsEnabled", GroupName = "_General_Layout", Order = 5, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [ConditionalFormattingProperty(typeof(ConditionBooleanPropertyEditor))]
        [CopyableStyle]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(value, ref _isEnabled, nameof(IsEnabled)); }
        }

        /// <summary>
        /// Carries no Display attribute, yet GetPropertiesForGrid lists it, and ToXaml always
        /// writes it.
        /// </summary>
        private CornerRadius _cornerRadius;
        [ConditionalFormattingProperty(typeof(ConditionCornerRadiusEditor))]
        [CopyableStyle]
        public CornerRadius CornerRadius
        {
            get { return _cornerRadius; }
            set { SetProperty(value, ref _cornerRadius, nameof(CornerRadius)); }
        }

        private ThicknessInfo _labelPadding;
        [CopyableStyle]
        public ThicknessInfo LabelPadding
        {
            get { return _labelPadding; }
            set { SetProperty(value, ref _labelPadding, nameof(LabelPadding)); }
        }

        /// <summary>
        /// The offered choices come from ControlInfoEnumItemsSource over ControlLabelPlacement.
        /// ToXaml writes the enum member's name, e.g. Right for the default.
        /// </summary>
        private ControlLabelPlacement _labelPosition;
        [CopyableStyle]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<ControlLabelPlacement>))]
        public ControlLabelPlacement LabelPosition
        {
            get { return _labelPosition; }
            set { SetProperty(value, ref _labelPosition, nameof(LabelPosition)); }
        }

        /// <summary>
        /// Set to true by the constructor, copied into clones and always written to the XAML. It is
        /// not added to the list built by GetPropertiesForGrid.
        /// </summary>
        private bool _isNewControl;
        public bool IsNewControl
        {
            get { return _isNewControl; }
            set { SetProperty(value, ref _isNewControl, nameof(IsNewControl)); }
        }


        #endregion

        /// <summary>
        /// Every default goes through the property setters. Width, Height and Margin come from the
        /// base type, and both colors are read from PackageThemeService.CheckBox.
        /// </summary>
        public CheckBoxInfo()
        {
            IsChecked = "True";
            CornerRadius = new CornerRadius(5);
            Text = "I love Obdenix";
            Font = DefaultFonts.Default;
            Width = 434;
            Height = 50;
            Margin = new ThicknessInfo(10, 10);
            PrimaryColor = PackageThemeService.CheckBox.PrimaryColor;
            SecondaryColor = PackageThemeService.CheckBox.SecondaryColor;
            IsEnabled = true;
            LabelPadding = new ThicknessInfo(20, 0, 0, 0);
            LabelPosition = ControlLabelPlacement.Right;
            IsNewControl = true;
        }

        /// <summary>
        /// Returns a blank instance that still carries constructor defaults; CloneProperties then
        /// replaces them with this object's values.
        /// </summary>
        protected override object CloneOverride()
        {
            return new CheckBoxInfo();
        }

        /// <summary>
        /// Copies every property declared in this class onto the new instance, then lets the base
        /// class copy the inherited ones. A property added to this class but not copied here keeps
        /// its constructor default in the clone; for example, a missing IsNewControl line would
        /// leave every copy at true.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<CheckBoxInfo>(c =>
            {
                c.IsChecked = IsChecked;
                c.CornerRadius = CornerRadius;
                c.Text = Text;
                c.Font = Font;
                c.PrimaryColor = PrimaryColor;
                c.SecondaryColor = SecondaryColor;
                c.IsEnabled = IsEnabled;
                c.LabelPadding = LabelPadding;
                c.LabelPosition = LabelPosition;
                c.IsNewControl = IsNewControl;
            }));
        }

        /// <summary>
        /// Appends this class's property names after whatever the base returns, in the order added
        /// here.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var properties = base.GetPropertiesForGrid(isDragging);
            properties.Add(nameof(IsChecked));
            properties.Add(nameof(CornerRadius));
            properties.Add(nameof(Text));
            properties.Add(nameof(Font));
            properties.Add(nameof(PrimaryColor));
            properties.Add(nameof(SecondaryColor));
            properties.Add(nameof(IsEnabled));

            // The three event entries sit between the appearance properties and the label settings
            // in the resulting list.
            properties.Add(nameof(CheckedEvent));
            properties.Add(nameof(UncheckedEvent));
            properties.Add(nameof(ToggledEvent));

            properties.Add(nameof(LabelPadding));
            properties.Add(nameof(LabelPosition));

            return properties;
        }

        /// <summary>
        /// A null element passes a null name to the helper. Only the current IsChecked and Text
        /// values are searched.
        /// </summary>
        public override bool IsDataElementUsed(DataElementInfo element)
        {
            return BindingHelper.ContainsElementName(new[] { IsChecked, Text }, element?.Name, this, true);
        }

        public override IList<string> GetDataElementReferences()
        {
            return BindingHelper.GetDataElementReferences(new[] { IsChecked, Text }, this, true);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Unlike the two methods above, this passes property names rather than current values,
            // together with this instance.
            BindingHelper.UpdateElementName(new[] { nameof(IsChecked), nameof(Text) }, oldName, newName, this, true);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixCheckBox");

            ToXamlWithoutShadowControl(writer);

            // A new binder is made on each call, so script bindings from one export never carry
            // into the next.
            var scriptBinder = new ScriptBinder();
            // When IsChecked holds a script, the binder takes it and no IsChecked attribute is
            // written. Otherwise the value goes through ToXamlBindingString.
            if (scriptBinder.IsScriptDefined(IsChecked))
            {
                scriptBinder.BindToProperty(nameof(IsChecked), IsChecked);
            }
            else
            {
                writer.WriteAttributeString(nameof(IsChecked), ToXamlBindingString(IsChecked));
            }

            // Always written; the default CornerRadius(5) prints as 5,5,5,5.
            writer.WriteAttributeString(nameof(CornerRadius), CornerRadius.ToString());

            if (!string.IsNullOrEmpty(Font))
            {
                writer.WriteAttributeString("Font", Font);
            }

            if (!IsEnabled)
            {
                writer.WriteAttributeString("IsEnabled", "False");
            }

            // Same choice as for IsChecked: either the binder takes Text or a Text attribute is
            // written, never both.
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

            // These three are written unconditionally, so the defaults give LabelPosition="Right"
            // and IsNewControl="True".
            writer.WriteAttributeString(nameof(LabelPadding), LabelPadding.ToString());
            writer.WriteAttributeString(nameof(LabelPosition), LabelPosition.ToString());
            writer.WriteAttributeString(nameof(IsNewControl), IsNewControl.ToString());

            // Receives the binder only after both script checks above, so any binding registered
            // for IsChecked or Text reaches the base overload before the element is closed.
            ToXaml(writer, scriptBinder);
            WriteEndElement(writer);
        }
    }
}
