/*
 * Describes a date-picker control in the designer: its value, date limits, input and output
 * formats, output language and appearance. The value and the two date limits are strings that can
 * hold data bindings or scripts. The data-element methods search, list and rename references in
 * those three properties. ToXaml opens a controls:ObdenixSfDatePicker element and writes the base
 * attributes. For each of the three bindable properties it either registers a script with a
 * ScriptBinder or writes an attribute. It then writes the appearance attributes, passes the same
 * binder to the overload that takes one, and closes the element. Cloning copies all twelve
 * picker-specific values, and the property grid lists them plus inherited Background and Padding
 * and a TextChangedEvent entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using Obdenix.Designer.Core;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Utility;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System.Windows;
using Obdenix.Designer.Scripting.Mocks;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents the info for a SfDatePicker control
    /// </summary>
    [LocalizedDisplayName("SfDatePickerInfo_DatePicker")]
    [DisplayIcon("pb_control_date_picker")]
    [AssociatedVisual(typeof(SfDatePickerItem))]
    [AssociatedMock(typeof(DatePickerMock))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [AssociatedEvent("TextChanged", typeof(TextChangedRoutedEventArgsMock))]
    [PbControlEditor(typeof(DatePickerInfoEditor), typeof(MultipleDatePickerInfoEditor))]
    class SfDatePickerInfo : ControlInfo, IFontBasedControl
    {
        #region Fields

        /// <summary>
        /// Holds either a literal date in InputFormat or a binding or script expression; the same
        /// applies to the two limit fields below.
        /// </summary>
        private string _value;
        private string _minDate;
        private string _maxDate;
        private string _outputFormat;
        private string _outputLanguage;
        private string _inputFormat;
        private string _font;
        private string _iconColor;
        private string _borderBrush;
        private double _borderThickness;
        /// <summary>
        /// CornerRadius is a value type, so assigning it copies all four corner values.
        /// </summary>
        private CornerRadius _cornerRadius;
        private bool _isEnabled;

        #endregion

        #region Properties

        [Display(Name = "_General_Data_Value", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "String", true)]
        [DefaultDialog]
        public string Value
        {
            get => _value;
            set => SetProperty(value, ref _value);
        }

        [Display(Name = "_General_MinimumDate", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Time,String")]
        public string MinDate
        {
            get => _minDate;
            set => SetProperty(value, ref _minDate);
        }

        [Display(Name = "_General_MaximumDate", GroupName = "_General_General", Order = 6, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Time,String")]
        public string MaxDate
        {
            get => _maxDate;
            set => SetProperty(value, ref _maxDate);
        }


        /// <summary>
        /// Describes how the stored Value text is laid out; the constructor pairs "ddMMyyyy" here
        /// with a Value formatted the same way.
        /// </summary>
        [Display(Name = "_General_DataFormat", Description = "_General_YouCanEnterDifferentDateFormats_SuchAsMM_dd_yyyy_Dd_MM_yyyy_", GroupName = "_General_General", Order = 7, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "String")]
        [CopyableStyle]
        public string InputFormat
        {
            get => _inputFormat;
            set => SetProperty(value, ref _inputFormat);
        }

        /// <summary>
        /// Describes how the date is shown to the user, separate from the stored InputFormat.
        /// </summary>
        [Display(Name = "_General_VisualFormat", Description = "_General_YouCanEnterDifferentDateFormats_SuchAsMM_dd_yyyy_Dd_MM_yyyy_", GroupName = "_General_General", Order = 8, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "String")]
        [ConditionalFormattingProperty]
        [CopyableStyle]
        public string OutputFormat
        {
            get => _outputFormat;
            set => SetProperty(value, ref _outputFormat);
        }

        [Display(Name = "EditFormatDialog_DateTimeOutputLanguageTagBox", GroupName = "_General_General", Order = 9, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(OutputLanguagePropertyEditor), typeof(OutputLanguagePropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionOutputLanguageEditor))]
        [CopyableStyle]
        public string OutputLanguage
        {
            get => _outputLanguage;
            // A null language is stored as an empty string, so the property never returns null
            // after a set.
            set => SetProperty(value ?? string.Empty, ref _outputLanguage);
        }

        [Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        public string Font
        {
            get => _font;
            set => SetProperty(value, ref _font);
        }

        [Display(Name = "_General_IconColor", GroupName = "_General_Appearance", Order = 16, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string IconColor
        {
            get => _iconColor;
            // Null is stored as an empty string, the same as OutputLanguage.
            set => SetProperty(value ?? string.Empty, ref _iconColor);
        }

        [Display(Name = "_General_BorderColor", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string BorderBrush
        {
            get => _borderBrush;
            set => SetProperty(value, ref _borderBrush);
        }

        [Display(Name = "_General_BorderSize", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [ConditionalFormattingProperty(typeof(ConditionNonNegativeIntegerUpDownEditor))]
        [CopyableStyle]
        public double BorderThickness
        {
            get => _borderThickness;
            set => SetProperty(value, ref _borderThickness);
        }

        [Display(Name = "_General_CornerRadius", GroupName = "_General_Appearance", Order = 19, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty(typeof(ConditionCornerRadiusEditor))]
        [CopyableStyle]
        public CornerRadius CornerRadius
        {
            get => _cornerRadius;
            set => SetProperty(value, ref _cornerRadius);
        }

        [Display(Name = "_General_IsEnabled", GroupName = "_General_Layout", Order = 5, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [ConditionalFormattingProperty(typeof(ConditionBooleanPropertyEditor))]
        [CopyableStyle]
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(value, ref _isEnabled);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the picker at today's date, written as eight digits (day, month, year) to match
        /// InputFormat, and leaves both limits empty.
        /// </summary>
        public SfDatePickerInfo()
        {
            Width = 300;
            Height = 60;
            Margin = new ThicknessInfo(10, 10);
            Padding = new PaddingInfo();
            IsEnabled = true;
            Value = DateTime.Now.ToString("ddMMyyyy");
            InputFormat = "ddMMyyyy";
            OutputFormat = "dd.MM.yyyy";
            OutputLanguage = "en-US";
            MinDate = "";
            MaxDate = "";
            Font = DefaultFonts.Default;
            Background = PackageThemeService.DatePicker.BackgroundColor;
            // Assigned after Background so the icon picks up the theme's date-picker background
            // colour.
            IconColor = Background;
            BorderBrush = PackageThemeService.DatePicker.BorderColor;
            BorderThickness = PackageThemeService.DatePicker.BorderSize;
            // Takes the corner radius from the text-box theme settings, not the date-picker ones.
            CornerRadius = new CornerRadius(PackageThemeService.TextBox.CornerRadius);
        }

        protected override object CloneOverride()
        {
            return new SfDatePickerInfo();
        }

        /// <summary>
        /// Copies every picker-specific property onto the clone before the base class copies the
        /// inherited ones.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfDatePickerInfo>(c =>
            {
                c.Font = Font;
                c.IconColor = IconColor;
                c.BorderBrush = BorderBrush;
                c.BorderThickness = BorderThickness;
                c.CornerRadius = CornerRadius;
                c.IsEnabled = IsEnabled;
                c.InputFormat = InputFormat;
                c.OutputFormat = OutputFormat;
                c.OutputLanguage = OutputLanguage;
                c.Value = Value;
                c.MinDate = MinDate;
                c.MaxDate = MaxDate;
            }));
        }

        /// <summary>
        /// Adds Background and Padding here along with the picker's own properties; the final entry
        /// is a plain string for the TextChanged event and names no property.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var list = base.GetPropertiesForGrid(isDragging);
            list.Add(nameof(Font));
            list.Add(nameof(Background));
            list.Add(nameof(IconColor));
            list.Add(nameof(Padding));
            list.Add(nameof(BorderBrush));
            list.Add(nameof(BorderThickness));
            list.Add(nameof(CornerRadius));
            list.Add(nameof(IsEnabled));
            list.Add(nameof(Value));
            list.Add(nameof(MinDate));
            list.Add(nameof(MaxDate));
            list.Add(nameof(InputFormat));
            list.Add(nameof(OutputFormat));
            list.Add(nameof(OutputLanguage));
            list.Add("TextChangedEvent");
            return list;
        }

        /// <summary>
        /// Looks only in Value, MinDate and MaxDate; a null element is passed on to the helper as a
        /// null name.
        /// </summary>
        public override bool IsDataElementUsed(DataElementInfo element)
        {
            return BindingHelper.ContainsElementName(new[] { Value, MinDate, MaxDate }, element?.Name, this, true);
        }

        public override IList<string> GetDataElementReferences()
        {
            return BindingHelper.GetDataElementReferences(new[] { Value, MinDate, MaxDate }, this, true);
        }

        /// <summary>
        /// Passes the property names, not their values, so the helper can read each property on
        /// this instance and write back the renamed reference.
        /// </summary>
        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            BindingHelper.UpdateElementName(new[] { nameof(Value), nameof(MinDate), nameof(MaxDate) }, oldName, newName, this, true);
        }

        /// <summary>
        /// XmlTextWriter accepts attributes only while a start tag is open, so every attribute
        /// below must be written before the final WriteEndElement.
        /// </summary>
        public override void ToXaml(XmlTextWriter writer)
        {
            var elementName = "controls:ObdenixSfDatePicker";

            writer.WriteStartElement(elementName);
            ToXamlWithoutShadowControl(writer);


            // Collects the script bindings for Value, MinDate and MaxDate. A property that holds a
            // script gets no attribute here and is handed to the ToXaml overload through this
            // binder.
            var scriptBinder = new ScriptBinder();
            if (scriptBinder.IsScriptDefined(Value))
            {
                scriptBinder.BindToProperty(nameof(Value), Value);
            }
            else
            {
                writer.WriteAttributeString(nameof(Value), ToXamlBindingString(Value));
            }

            if (scriptBinder.IsScriptDefined(MinDate))
            {
                scriptBinder.BindToProperty(nameof(MinDate), MinDate);
            }
            else
            {
                // When MinDate names a time element in the package, only that element's name is
                // written. Any other text is turned into a XAML binding string.
                var minDateBinding = DesignerBinding.Parse(MinDate, false);
                // The Where filter keeps only TimeElementInfo items, so the cast of a non-null
                // match cannot fail. FirstOrDefault returns null when no name matches.
                var minDateElement = (TimeElementInfo)ObdenixProject.Package.Data.Elements.Where(i => i is TimeElementInfo).FirstOrDefault(i => i.Name == minDateBinding?.ElementName);

                if (minDateElement != null)
                {
                    writer.WriteAttributeString(nameof(MinDate), minDateElement.Name);
                }
                else
                {
                    writer.WriteAttributeString(nameof(MinDate), ToXamlBindingString(MinDate));
                }
            }

            if (scriptBinder.IsScriptDefined(MaxDate))
            {
                scriptBinder.BindToProperty(nameof(MaxDate), MaxDate);
            }
            else
            {
                // Same lookup as for MinDate: the bare time-element name if one matches, otherwise
                // a XAML binding string.
                var maxDateBinding = DesignerBinding.Parse(MaxDate, false);
                var maxDateElement = (TimeElementInfo)ObdenixProject.Package.Data.Elements.Where(i => i is TimeElementInfo).FirstOrDefault(i => i.Name == maxDateBinding?.ElementName);

                if (maxDateElement != null)
                {
                    writer.WriteAttributeString(nameof(MaxDate), maxDateElement.Name);
                }
                else
                {
                    writer.WriteAttributeString(nameof(MaxDate), ToXamlBindingString(MaxDate));
                }
            }

            if (!string.IsNullOrEmpty(Font))
                writer.WriteAttributeString(nameof(Font), Font);
            // Written only when false, so an enabled picker carries no IsEnabled attribute.
            if (!IsEnabled)
                writer.WriteAttributeString(nameof(IsEnabled), IsEnabled.ToString());
            writer.WriteAttributeString(nameof(CornerRadius), CornerRadius.ToString());
            // Empty or whitespace colours are skipped. Since a null IconColor is stored as empty,
            // the attribute is written only for a real value.
            if (IconColor?.IsNotNullOrWhiteSpace() == true)
                writer.WriteAttributeString(nameof(IconColor), IconColor);
            if (BorderBrush?.IsNotNullOrWhiteSpace() == true)
                writer.WriteAttributeString(nameof(BorderBrush), BorderBrush);
            // Zero is written; only a negative thickness is left out. The invariant culture keeps
            // "." as the decimal separator.
            if (BorderThickness >= 0)
                writer.WriteAttributeString(nameof(BorderThickness), BorderThickness.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString(nameof(InputFormat), InputFormat);
            writer.WriteAttributeString(nameof(OutputFormat), OutputFormat);
            if (OutputLanguage?.IsNotNullOrWhiteSpace() == true)
                writer.WriteAttributeString(nameof(OutputLanguage), OutputLanguage);
            // Always takes the theme's date-picker background, whatever Background is set to.
            writer.WriteAttributeString("PopupBackgroundFallback", PackageThemeService.DatePicker.BackgroundColor);
            // Hands over the binder the three script branches filled, while the start tag opened
            // above is still current.
            ToXaml(writer, scriptBinder);
            WriteEndElement(writer);
        }

        #endregion
    }
}
