/*
 * Holds the designer-side settings of a toggle switch and writes them out as a XAML element. Every
 * property setter goes through ControlInfo's SetProperty, and each property's attributes choose
 * its editor in the property grid, the properties dialog and conditional formatting. The
 * constructor fills in defaults, some of them read from the package theme. Cloning creates a fresh
 * instance with defaults and then copies the current values over it. IsOn, Header and Text can
 * hold data-field references or scripts, so the data-element methods search and rename them, and
 * ToXaml either hands them to a ScriptBinder or writes them as attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using System.Windows;
using Obdenix.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Localization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The attributes tie this model to its mock for scripting, its design-surface visual, its
    /// dialog, and two editors (one for single and one for multiple selection). They also declare
    /// the Checked, Unchecked and Toggled events, which GetPropertiesForGrid lists with an "Event"
    /// suffix.
    /// </summary>
    [DebuggerDisplay("ToggleSwitch: {Text}")]
    [LocalizedDisplayName("_General_ToggleSwitch")]
    [DisplayIcon("pb_control_toggle_switch")]
    [AssociatedMock(typeof(Scripting.Mocks.ToggleSwitchMock))]
    [AssociatedVisual(typeof(Controls.ToggleSwitchItem))]
    [AssociatedDialog(typeof(Views.ControlPropertiesDialog))]
    [AssociatedEvent("Checked", typeof(Scripting.Mocks.RoutedEventArgsMock))]
    [AssociatedEvent("Unchecked", typeof(Scripting.Mocks.RoutedEventArgsMock))]
    [AssociatedEvent("Toggled", typeof(Scripting.Mocks.RoutedEventArgsMock))]
    [PbControlEditor(typeof(ToggleSwitchInfoEditor), typeof(MultipleToggleSwitchInfoEditor))]
    internal class ToggleSwitchInfo : ControlInfo, IFontBasedControl
    {
        /// <summary>
        /// IsOn is a string rather than a bool, so it can hold "True", "False" or binding or script
        /// text. That text is searched for data-field names and tested with IsScriptDefined in
        /// ToXaml.
        /// </summary>
        private string _isOn;
        [Display(Name = "_General_IsOn", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [EditorAttribute(typeof(BooleanPropertyEditor), typeof(BooleanPropertyEditor))]
        [ControlPropertiesDialogAttribute(typeof(ControlSingleValuePropertyEditor), "Boolean", true)]
        [ConditionalFormattingProperty(typeof(ConditionBooleanPropertyEditor))]
        [Category("Gen")]
        public string IsOn
        {
            get { return _isOn; }
            set { SetProperty(value, ref _isOn); }
        }

        private string _header;
        [Display(Name = "_General_Title", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [EditorAttribute(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialogAttribute(typeof(ControlSingleValuePropertyEditor))]
        [DefaultDialog]
        [ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
        [Category("Gen")]
        public string Header
        {
            get { return _header; }
            // A null value is stored as an empty string, so ToXaml's parse and write step always
            // gets a string.
            set { SetProperty(value ?? string.Empty, ref _header); }
        }

        private string _text;
        [Display(Name = "_General_Label")]
        [EditorAttribute(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialogAttribute(typeof(ControlSingleValuePropertyEditor))]
        [DefaultDialog]
        [ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
        public string Text
        {
            get { return _text; }
            // The same null-to-empty rule as Header applies, so the label is never null after it
            // has been assigned.
            set { SetProperty(value ?? string.Empty, ref _text); }
        }

        private string _font;
        [Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
        [EditorAttribute(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        [Category("App")]
        public string Font
        {
            get { return _font; }
            // ToXaml writes no Font attribute when this is null or empty.
            set { SetProperty(value, ref _font); }
        }

        private double _radius;
        [Display(Name = "ToggleSwitchInfo_Radius", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
        [EditorAttribute(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [ConditionalFormattingProperty(typeof(ConditionNonNegativeDoubleUpDownEditor))]
        [CopyableStyle]
        [Category("App")]
        public double Radius
        {
            get { return _radius; }
            // ToXaml writes the radius only when it is zero or greater, and the grid editor allows
            // only non-negative values.
            set { SetProperty(value, ref _radius); }
        }

        private string _dotColor;
        [Display(Name = "ToggleSwitchInfo_DotColor", GroupName = "_General_Appearance", Order = 19, ResourceType = typeof(Resources))]
        [EditorAttribute(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        [Category("App")]
        public string DotColor
        {
            get { return _dotColor; }
            // One colour serves both states: ToXaml writes it to both OnDotColor and OffDotColor.
            set { SetProperty(value, ref _dotColor); }
        }

        private string _borderBrush;
        [Display(Name = "_General_BorderColor", GroupName = "_General_Appearance", Order = 20, ResourceType = typeof(Resources))]
        [EditorAttribute(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        [Category("App")]
        public string BorderBrush
        {
            get { return _borderBrush; }
            set { SetProperty(value, ref _borderBrush); }
        }

        private double _borderThickness;
        [Display(Name = "_General_BorderSize", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
        [EditorAttribute(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [ConditionalFormattingProperty(typeof(ConditionNonNegativeIntegerUpDownEditor))]
        [CopyableStyle]
        [Category("App")]
        public double BorderThickness
        {
            get { return _borderThickness; }
            set { SetProperty(value, ref _borderThickness); }
        }

        private string _onBackgroundBrush;
        [Display(Name = "ToggleSwitchInfo_ActiveColor", GroupName = "_General_Appearance", Order = 21, ResourceType = typeof(Resources))]
        [EditorAttribute(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        [Category("App")]
        public string OnBackgroundBrush
        {
            get { return _onBackgroundBrush; }
            set { SetProperty(value, ref _onBackgroundBrush); }
        }

        private string _offBackgroundBrush;
        [Display(Name = "ToggleSwitchInfo_InacticeColor", GroupName = "_General_Appearance", Order = 22, ResourceType = typeof(Resources))]
        [EditorAttribute(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        [Category("App")]
        public string OffBackgroundBrush
        {
            get { return _offBackgroundBrush; }
            set { SetProperty(value, ref _offBackgroundBrush); }
        }

        private bool _isEnabled;
        /// <summary>
        /// ToXaml writes IsEnabled only when it is false, and otherwise leaves the control's own
        /// default in place.
        /// </summary>
        [Display(Name = "_General_IsEnabled", GroupName = "_General_Layout", Order = 5, ResourceType = typeof(Resources))]
        [ConditionalFormattingProperty(typeof(ConditionBooleanEditor))]
        [CopyableStyle]
        [Category("Lay")]
        public bool IsEnabled { get { return _isEnabled; } set { SetProperty(value, ref _isEnabled); } }

        private ThicknessInfo _labelPadding;
        /// <summary>
        /// ToXaml calls ToString on this with no null check, so it must have a value before export.
        /// The constructor sets it to 15 on the left and 0 on the other sides.
        /// </summary>
        [CopyableStyle]
        public ThicknessInfo LabelPadding
        {
            get { return _labelPadding; }
            set { SetProperty(value, ref _labelPadding); }
        }

        private ControlLabelPlacement _labelPosition;
        [CopyableStyle]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<ControlLabelPlacement>))]
        public ControlLabelPlacement LabelPosition
        {
            get { return _labelPosition; }
            set { SetProperty(value, ref _labelPosition); }
        }

        private bool _isNewControl;
        /// <summary>
        /// The constructor sets this to true, cloning copies it, and ToXaml always writes it. It is
        /// not added to the grid's property list.
        /// </summary>
        public bool IsNewControl
        {
            get { return _isNewControl; }
            set { SetProperty(value, ref _isNewControl); }
        }

        /// <summary>
        /// The theme-derived colours and border size are read once, when the model is built, and
        /// stored in this instance's fields. The default size is 170 by 44 with a 10,10 margin.
        /// </summary>
        public ToggleSwitchInfo()
        {
            IsOn = "True";
            Header = "";
            Text = "Text";
            Font = DefaultFonts.Default;
            Width = 170;
            Height = 44;
            Margin = new ThicknessInfo(10d, 10d);
            Radius = 9;
            DotColor = Obdenix.Designer.UI.DesignerTemplates.PackageThemeService.ToggleSwitch.DotColor;
            BorderBrush = Obdenix.Designer.UI.DesignerTemplates.PackageThemeService.ToggleSwitch.BorderColor;
            BorderThickness = Obdenix.Designer.UI.DesignerTemplates.PackageThemeService.ToggleSwitch.BorderSize;
            OnBackgroundBrush = Obdenix.Designer.UI.DesignerTemplates.PackageThemeService.ToggleSwitch.ColorActive;
            OffBackgroundBrush = Obdenix.Designer.UI.DesignerTemplates.PackageThemeService.ToggleSwitch.ColorInactive;
            IsEnabled = true;
            LabelPadding = new ThicknessInfo(15, 0, 0, 0);
            LabelPosition = ControlLabelPlacement.Left;
            IsNewControl = true;
        }

        /// <summary>
        /// This returns an instance that has only constructor defaults. CloneProperties then
        /// overwrites the values with those of this instance.
        /// </summary>
        protected override object CloneOverride()
        {
            return new ToggleSwitchInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // The As callback first copies this type's own properties into the clone, and then the
            // clone goes to the base class so it can copy the inherited ones.
            return base.CloneProperties(clone.As<ToggleSwitchInfo>(c =>
            {
                c.IsOn = IsOn;
                c.Header = Header;
                c.Text = Text;
                c.Font = Font;
                c.Radius = Radius;
                c.DotColor = DotColor;
                c.BorderBrush = BorderBrush;
                c.BorderThickness = BorderThickness;
                c.OnBackgroundBrush = OnBackgroundBrush;
                c.OffBackgroundBrush = OffBackgroundBrush;
                c.IsEnabled = IsEnabled;
                c.LabelPadding = LabelPadding;
                c.LabelPosition = LabelPosition;
                c.IsNewControl = IsNewControl;
            }));
        }

        /// <summary>
        /// The only checks made are those of the base class; none are specific to the toggle
        /// switch.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // The toggle switch entries are appended after whatever the base class returns. The
            // three event entries are plain strings that match the AssociatedEvent names with
            // "Event" added, so renaming those events means changing these strings as well.
            IList result = base.GetPropertiesForGrid(isDragging);

            result.Add(nameof(IsOn));
            result.Add(nameof(Header));
            result.Add(nameof(Text));
            result.Add(nameof(Font));
            result.Add(nameof(Radius));
            result.Add(nameof(DotColor));
            result.Add(nameof(BorderBrush));
            result.Add(nameof(BorderThickness));
            result.Add(nameof(OnBackgroundBrush));
            result.Add(nameof(OffBackgroundBrush));
            result.Add(nameof(IsEnabled));
            result.Add("CheckedEvent");
            result.Add("UncheckedEvent");
            result.Add("ToggledEvent");
            result.Add(nameof(LabelPadding));
            result.Add(nameof(LabelPosition));
            return result;
        }

        /// <summary>
        /// IsOn, Header and the label Text are searched for data-field names.
        /// </summary>
        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // A null element leads to a null name being passed to the helper rather than to an
            // early return.
            return BindingHelper.ContainsElementName(new[]
            {
                IsOn,
                Header,
                Text
            }, element?.Name, this, true);
        }

        public override IList<string> GetDataElementReferences()
        {
            // References are collected from the same three values that IsDataElementUsed searches.
            return BindingHelper.GetDataElementReferences(new[]
            {
                IsOn,
                Header,
                Text
            }, this, true);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // This method passes property names, not values, which differs from the two methods
            // above. The helper therefore reads and writes those properties on this instance to
            // replace oldName with newName.
            BindingHelper.UpdateElementName(new[] { nameof(IsOn), nameof(Header), nameof(Text) }, oldName, newName, this, true);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            // Attributes must be written straight after WriteStartElement and before any content,
            // so every WriteAttributeString call below has to come before ToXaml(writer,
            // scriptBinder) and WriteEndElement.
            writer.WriteStartElement("controls:ObdenixToggleSwitch");
            ToXamlWithoutShadowControl(writer);
            // The binder collects every property whose value is a script. These properties get no
            // attribute here and are emitted later by the ToXaml(writer, scriptBinder) overload.
            var scriptBinder = new ScriptBinder();

            if (scriptBinder.IsScriptDefined(IsOn))
            {
                scriptBinder.BindToProperty(nameof(IsOn), IsOn);
            }
            else
            {
                // IsOn uses the base class's ToXamlBindingString. Header and Text parse a
                // DesignerBinding instead.
                writer.WriteAttributeString(nameof(IsOn), ToXamlBindingString(IsOn));
            }

            if (scriptBinder.IsScriptDefined(Header))
            {
                scriptBinder.BindToProperty(nameof(Header), Header);
            }
            else
            {
                // When Parse returns null because the text is not a binding, the raw text is
                // written. For example, a Header of "Pump" becomes Header="Pump".
                string headerValueString = DesignerBinding.Parse(Header)?.ToXamlBindingString() ?? Header;
                writer.WriteAttributeString(nameof(Header), headerValueString);
            }

            if (scriptBinder.IsScriptDefined(Text))
            {
                scriptBinder.BindToProperty(nameof(Text), Text);
            }
            else
            {
                string textValueString = DesignerBinding.Parse(Text)?.ToXamlBindingString() ?? Text;
                writer.WriteAttributeString(nameof(Text), textValueString);
            }

            if (!string.IsNullOrEmpty(Font))
            {
                writer.WriteAttributeString("Font", Font);
            }

            if (!IsEnabled)
            {
                writer.WriteAttributeString(nameof(IsEnabled), "False");
            }

            // A negative radius is left out and the attribute is not written at all. The default
            // radius of 9 is written as "9".
            if (Radius >= 0)
            {
                // The value is formatted with the invariant culture, so a fractional radius such as
                // 9.5 is always written with a point.
                writer.WriteAttributeString("Radius", Radius.ToString(CultureInfo.InvariantCulture));

            }
            // Colour strings that are only whitespace are treated like null and skipped, and this
            // applies to each of the four colour properties.
            if (DotColor.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString("OnDotColor", DotColor);
                writer.WriteAttributeString("OffDotColor", DotColor);
            }
            if (BorderBrush.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString("BorderBrush", BorderBrush);
            }
            // A thickness of 0 is still written, because only negative values are skipped.
            if (BorderThickness >= 0)
            {
                writer.WriteAttributeString("BorderThickness", BorderThickness.ToString(CultureInfo.InvariantCulture));
            }
            if (OnBackgroundBrush.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString("OnBackgroundBrush", OnBackgroundBrush);
            }
            if (OffBackgroundBrush.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString("OffBackgroundBrush", OffBackgroundBrush);
            }

            // LabelPosition is written by its enum name, for example "Left", and IsNewControl is
            // written by bool.ToString as "True" or "False".
            writer.WriteAttributeString("LabelPadding", LabelPadding.ToString());
            writer.WriteAttributeString("LabelPosition", LabelPosition.ToString());
            writer.WriteAttributeString("IsNewControl", IsNewControl.ToString());
            // This writes whatever the ScriptBinder collected, together with anything else the
            // base overload emits. The element is then closed.
            ToXaml(writer, scriptBinder);
            WriteEndElement(writer);
        }
    }
}
