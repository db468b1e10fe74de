/*
 * Models a time picker element for the designer: its value, input and output time formats, output
 * language, font, colours, border and enabled state, with defaults from the theme. It also handles
 * cloning, property grid ordering and XAML serialization to an ObdenixSfTimePicker element. The
 * Value string is the only text searched, reported and renamed for data element references, via
 * BindingHelper. In ToXaml a ScriptBinder takes a scripted Value in place of an attribute, and the
 * trailing ToXaml(writer, binder) call runs after the attributes and before the element is closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("SfTimePickerInfo_TimePicker")]
    [DisplayIcon("pb_control_time_picker")]
    [AssociatedVisual(typeof(SfTimePickerItem))]
    [AssociatedMock(typeof(TimePickerMock))]
    [AssociatedDialog(typeof(Views.ControlPropertiesDialog))]
    [AssociatedEvent("TextChanged", typeof(TextChangedRoutedEventArgsMock))]
    [PbControlEditor(typeof(TimePickerInfoEditor), typeof(MultipleTimePickerInfoEditor))]
    class SfTimePickerInfo : ControlInfo, IFontBasedControl
    {
        /// <summary>
        /// Defaults: a 180 by 60 box, enabled, HH:mm for both input and output, en-US output
        /// language and the default font, with colours and border size from the date picker theme.
        /// </summary>
        public SfTimePickerInfo()
            : base()
        {
            this.Width = 180;
            this.Height = 60;
            this.Margin = new ThicknessInfo(10, 10);
            this.Padding = new PaddingInfo();
            this.IsEnabled = true;
            // Value is the current local time in HH:mm at construction, so an element created at
            // 9:05 pm starts as 21:05, and two new elements can differ.
            this.Value = DateTime.Now.ToString("HH:mm");
            this.InputFormat = "HH:mm";
            this.OutputFormat = "HH:mm";
            this.OutputLanguage = "en-US";
            this.Font = DefaultFonts.Default;
            this.Background = PackageThemeService.DatePicker.BackgroundColor;
            // Icon colour starts equal to the background read from the date picker theme on the
            // line before.
            this.IconColor = this.Background;
            this.BorderBrush = PackageThemeService.DatePicker.BorderColor;
            this.BorderThickness = PackageThemeService.DatePicker.BorderSize;
            // The corner radius comes from the text box theme and is applied uniformly to all four
            // corners by the single-value CornerRadius constructor.
            this.CornerRadius = new CornerRadius(PackageThemeService.TextBox.CornerRadius);
        }

        protected override object CloneOverride()
        {
            return new SfTimePickerInfo();
        }

        /// <summary>
        /// The lambda copies this type's own settings onto the clone; Background, Padding, size and
        /// margin are not among them, so whether they are copied depends on base.CloneProperties.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfTimePickerInfo>(c =>
            {
                c.Font = this.Font;
                c.IconColor = this.IconColor;
                c.BorderBrush = this.BorderBrush;
                c.BorderThickness = this.BorderThickness;
                c.CornerRadius = this.CornerRadius;
                c.IsEnabled = this.IsEnabled;
                c.InputFormat = this.InputFormat;
                c.OutputFormat = this.OutputFormat;
                c.OutputLanguage = this.OutputLanguage;
                c.Value = this.Value;
            }));
        }

        /// <summary>
        /// Value may hold data element references or a script, and both the data element methods
        /// below and ToXaml read it.
        /// </summary>
        private string _value;
        [Display(Name = nameof(Resources._General_Data_Value), GroupName = nameof(Resources._General_General), Order = 4, ResourceType = typeof(Resources))]
        [CategoryAttribute("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "String", true)]
        [DefaultDialog]
        public string Value
        {
            get => this._value;
            set => this.SetProperty(value, ref this._value);
        }

        /// <summary>
        /// Format the entered time is read in, HH:mm by default; ToXaml writes it on every save.
        /// </summary>
        private string _inputFormat;
        [Display(Name = nameof(Resources._General_DataFormat), Description = nameof(Resources._General_YouCanEnterDifferentTimeFormats_SuchAsHHmm_Hhmm_HHmmss_Hhmms), GroupName = nameof(Resources._General_General), Order = 7, ResourceType = typeof(Resources))]
        [CategoryAttribute("Gen")]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "String")]
        [CopyableStyle]
        public string InputFormat
        {
            get => this._inputFormat;
            set => SetProperty(value, ref this._inputFormat);
        }

        /// <summary>
        /// Format used for display, also HH:mm by default; unlike InputFormat it is exposed to
        /// conditional formatting.
        /// </summary>
        private string _outputFormat;
        [Display(Name = nameof(Resources._General_VisualFormat), Description = nameof(Resources._General_YouCanEnterDifferentTimeFormats_SuchAsHHmm_Hhmm_HHmmss_Hhmms), GroupName = nameof(Resources._General_General), Order = 8, ResourceType = typeof(Resources))]
        [CategoryAttribute("Gen")]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "String")]
        [ConditionalFormattingProperty]
        [CopyableStyle]
        public string OutputFormat
        {
            get { return this._outputFormat; }
            set { this.SetProperty(value, ref this._outputFormat); }
        }

        private string _outputLanguage;
        [Display(Name = nameof(Resources.EditFormatDialog_DateTimeOutputLanguageTagBox), GroupName = nameof(Resources._General_General), Order = 9, ResourceType = typeof(Resources))]
        [CategoryAttribute("Gen")]
        [Editor(typeof(OutputLanguagePropertyEditor), typeof(OutputLanguagePropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionOutputLanguageEditor))]
        [CopyableStyle]
        public string OutputLanguage
        {
            get { return this._outputLanguage; }
            // A null language is stored as an empty string, which ToXaml then skips because it
            // writes OutputLanguage only when it is not blank.
            set { this.SetProperty(value ?? string.Empty, ref this._outputLanguage); }
        }

        private string _font;
        [Display(Name = nameof(Resources._General_Font), GroupName = nameof(Resources._General_Appearance), Order = 0, ResourceType = typeof(Resources))]
        [CategoryAttribute("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        public string Font
        {
            get => this._font;
            set => this.SetProperty(value, ref this._font);
        }

        private string _iconColor;
        [Display(Name = nameof(Resources._General_IconColor), GroupName = nameof(Resources._General_Appearance), Order = 16, ResourceType = typeof(Resources))]
        [CategoryAttribute("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string IconColor
        {
            get => this._iconColor;
            // Null is coerced to an empty string here as well, so the blank check in ToXaml omits
            // the IconColor attribute instead of writing it.
            set => this.SetProperty(value ?? string.Empty, ref this._iconColor);
        }

        private string _borderBrush;
        [Display(Name = nameof(Resources._General_BorderColor), GroupName = nameof(Resources._General_Appearance), Order = 17, ResourceType = typeof(Resources))]
        [CategoryAttribute("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string BorderBrush
        {
            get => this._borderBrush;
            set => this.SetProperty(value, ref this._borderBrush);
        }

        private double _borderThickness;
        [Display(Name = nameof(Resources._General_BorderSize), GroupName = nameof(Resources._General_Appearance), Order = 18, ResourceType = typeof(Resources))]
        [CategoryAttribute("App")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [ConditionalFormattingProperty(typeof(ConditionNonNegativeIntegerUpDownEditor))]
        [CopyableStyle]
        public double BorderThickness
        {
            get => this._borderThickness;
            // This setter has no range check, so a negative thickness is stored, and ToXaml leaves
            // the BorderThickness attribute out for it.
            set => this.SetProperty(value, ref this._borderThickness);
        }

        private CornerRadius _cornerRadius;
        [Display(Name = nameof(Resources._General_CornerRadius), GroupName = nameof(Resources._General_Appearance), Order = 19, ResourceType = typeof(Resources))]
        [CategoryAttribute("App")]
        [ConditionalFormattingProperty(typeof(ConditionCornerRadiusEditor))]
        [CopyableStyle]
        public CornerRadius CornerRadius
        {
            get => this._cornerRadius;
            set => this.SetProperty(value, ref this._cornerRadius);
        }

        private bool _isEnabled;
        [Display(Name = nameof(Resources._General_IsEnabled), GroupName = nameof(Resources._General_Layout), Order = 5, ResourceType = typeof(Resources))]
        [CategoryAttribute("Lay")]
        [ConditionalFormattingProperty(typeof(ConditionBooleanPropertyEditor))]
        [CopyableStyle]
        public bool IsEnabled
        {
            get => this._isEnabled;
            set => this.SetProperty(value, ref this._isEnabled);
        }

        /// <summary>
        /// The picker's own properties follow the base list in a fixed order: appearance first,
        /// then enabled state, then the value and its formats, and the event entry last.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var result = base.GetPropertiesForGrid(isDragging);

            result.Add(nameof(this.Font));
            result.Add(nameof(this.Background));
            result.Add(nameof(this.IconColor));
            result.Add(nameof(this.Padding));
            result.Add(nameof(this.BorderBrush));
            result.Add(nameof(this.BorderThickness));
            result.Add(nameof(this.CornerRadius));
            result.Add(nameof(this.IsEnabled));
            result.Add(nameof(this.Value));
            result.Add(nameof(this.InputFormat));
            result.Add(nameof(this.OutputFormat));
            result.Add(nameof(this.OutputLanguage));
            result.Add("TextChangedEvent"); // Note: That's not a real dependency property on ControlInfo, this is a hack to show the events in the end of the list.

            return result;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // A null element passes a null name to the helper, and only the Value text is checked.
            return BindingHelper.ContainsElementName(this.Value, element?.Name, this, true);
        }

        public override IList<string> GetDataElementReferences()
        {
            // References are collected from Value alone, so formats and colours never report data
            // elements.
            return BindingHelper.GetDataElementReferences(this.Value, this, true);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // BindingHelper receives the property name and this element, not the current text, for
            // the rename inside Value.
            BindingHelper.UpdateElementName(nameof(this.Value), oldName, newName, this, true);
        }

        public override void ToXaml(System.Xml.XmlTextWriter writer)
        {
            var name = "controls:ObdenixSfTimePicker";
            writer.WriteStartElement(name);

            this.ToXamlWithoutShadowControl(writer);

            // The binder collects a scripted Value during this call and is handed to
            // ToXaml(writer, binder) near the end.
            var binder = new ScriptBinder();
            // A Value that defines a script is bound on the binder to the Value property and gets
            // no attribute; any other Value is written through ToXamlBindingString.
            if (binder.IsScriptDefined(this.Value))
            {
                binder.BindToProperty(nameof(this.Value), this.Value);
            }
            else
            {
                writer.WriteAttributeString(nameof(this.Value), this.ToXamlBindingString(this.Value));
            }


            if (!string.IsNullOrEmpty(this.Font))
                writer.WriteAttributeString(nameof(this.Font), this.Font);

            // IsEnabled is written only when false, as the text False from bool.ToString, so an
            // enabled picker has no attribute.
            if (!this.IsEnabled)
                writer.WriteAttributeString(nameof(this.IsEnabled), false.ToString());

            if (this.IconColor.IsNotNullOrWhiteSpace())
                writer.WriteAttributeString(nameof(this.IconColor), this.IconColor);

            if (this.BorderBrush.IsNotNullOrWhiteSpace())
                writer.WriteAttributeString(nameof(this.BorderBrush), this.BorderBrush);

            // Invariant culture keeps 1.5 as 1.5 on comma-decimal locales, and negative
            // thicknesses are skipped.
            if (this.BorderThickness >= 0)
                writer.WriteAttributeString(nameof(this.BorderThickness), this.BorderThickness.ToString(CultureInfo.InvariantCulture));

            // Corner radius is written on every save, even when all corners are zero.
            writer.WriteAttributeString(nameof(this.CornerRadius), this.CornerRadius.ToString());

            // Both formats are written on every save without a blank check, unlike OutputLanguage
            // just below.
            writer.WriteAttributeString(nameof(this.InputFormat), this.InputFormat);
            writer.WriteAttributeString(nameof(this.OutputFormat), this.OutputFormat);
            if (this.OutputLanguage.IsNotNullOrWhiteSpace())
                writer.WriteAttributeString(nameof(this.OutputLanguage), this.OutputLanguage);

            // The popup fallback background is read from the time picker theme at save time, not
            // from any property of this element.
            writer.WriteAttributeString("PopupBackgroundFallback", PackageThemeService.TimePicker.BackgroundColor);

            // Called after all attributes and before WriteEndElement, with the binder filled
            // above, so whatever it writes lands inside this element.
            this.ToXaml(writer, binder);
            this.WriteEndElement(writer);
        }
    }
}
