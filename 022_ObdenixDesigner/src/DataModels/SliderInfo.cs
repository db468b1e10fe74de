/*
 * Models a slider control at design time: its properties hold the settings the property grid and
 * dialogs edit, and ToXaml turns them into a controls:ObdenixSlider element. Header, Value,
 * Minimum and Maximum are the only members the data-element methods scan, list and rename. The
 * constructor seeds defaults, CloneOverride and CloneProperties together build a copy, and
 * Validate checks that both bounds are set and, when both are plain numbers, ordered. Every one of
 * the seventeen properties is repeated by hand in the constructor, the clone, the grid list and
 * ToXaml, so a new property has to be added in each place.
 */
using Obdenix.Localization;
using System;
using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Obdenix.Designer.Core;
using System.Collections;
using System.Collections.Generic;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.Views;
using System.Xml;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Helpers;
using Slider = System.Windows.Controls.Slider;
using DesignerTemplates = Obdenix.Designer.UI.DesignerTemplates;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// This is the design-time model of a slider control. It keeps Value, Minimum and Maximum as
    /// strings so that each can hold either a number or a binding, and it writes them as a
    /// ObdenixSlider element.
    /// </summary>
    [DebuggerDisplay(nameof(Slider))]
    [LocalizedDisplayName("_General_Slider")]
    [DisplayIcon("pb_control_slider")]
    [AssociatedMock(typeof(SliderMock))]
    [AssociatedVisual(typeof(Controls.SliderItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [AssociatedEvent(nameof(Slider.ValueChanged), typeof(RangeBaseValueChangedRoutedEventArgsMock))]
    [PbControlEditor(typeof(SliderInfoEditor), typeof(MultipleSliderInfoEditor))]
    class SliderInfo : ControlInfo, IFontBasedControl
    {
        /// <summary>
        /// Backing fields written only through SetProperty in the setters. The four range and label
        /// strings may hold literal text or a binding expression, which is why they are not typed
        /// as numbers.
        /// </summary>
        private string _header;
        private string _value;
        private string _minimum;
        private string _maximum;
        private string _font;
        private string _valueFont;
        private double _tickFrequency;
        private string _ticksColor;
        private string _knobColor;
        private SliderInfoKnobLevels _knobLevel;
        private string _emptyBarColor;
        private string _filledBarColor;
        private bool _isSnapToTickEnabled;
        private SliderInfoTickPlacement _tickPlacement;
        private SliderInfoValuePlacement _valuePosition;
        private bool _isEnabled;
        private SliderInfoOrientations _orientation;

        [Display(Name = "_General_Value", GroupName = "_General_General", Order = 10, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [System.ComponentModel.Editor(typeof(NumberOrStringPropertyEditor), typeof(NumberOrStringPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Number", true)]
        public string Value
        {
            get => _value;
            // Unlike Header, a null here is stored as null; the XAML writer then receives it
            // through ToXamlBindingString.
            set => SetProperty(value, ref _value);
        }

        [Display(Name = "_General_Minimum", GroupName = "_General_General", Order = 11, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [System.ComponentModel.Editor(typeof(DoubleOrDataElementPropertyEditor), typeof(DoubleOrDataElementPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Number")]
        public string Minimum
        {
            get => _minimum;
            // A value that starts with "{" or ends with "}" is treated by Validate as not a plain
            // number and is not range-checked.
            set => SetProperty(value, ref _minimum);
        }

        [Display(Name = "_General_Maximum", GroupName = "_General_General", Order = 12, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [System.ComponentModel.Editor(typeof(DoubleOrDataElementPropertyEditor), typeof(DoubleOrDataElementPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Number")]
        public string Maximum
        {
            get => _maximum;
            set => SetProperty(value, ref _maximum);
        }

        [Display(Name = "_General_Label", GroupName = "_General_General", Order = 13, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [System.ComponentModel.Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
        [DefaultDialog]
        public string Header
        {
            get => _header;
            // Null is coerced to an empty string, so Header is never null and the Header attribute
            // in ToXaml always has text to write.
            set => SetProperty(value ?? string.Empty, ref _header);
        }

        [Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 11, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [System.ComponentModel.Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        public string Font
        {
            get => _font;
            set => SetProperty(value, ref _font);
        }

        [Display(Name = "_General_ValueFont", GroupName = "_General_Appearance", Order = 12, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [System.ComponentModel.Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        public string ValueFont
        {
            get => _valueFont;
            set => SetProperty(value, ref _valueFont);
        }

        /// <summary>
        /// The display name resource key is used exactly as spelled here; the same spelling is used
        /// by the other Sliderlnfo keys in this class, so a lookup only works if the resource
        /// carries that spelling too.
        /// </summary>
        [Display(Name = "Sliderlnfo_ValuePosition", GroupName = "_General_Appearance", Order = 13, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<SliderInfoValuePlacement>))]
        [ConditionalFormattingProperty(typeof(ConditionEnumEditor))]
        [CopyableStyle]
        public SliderInfoValuePlacement ValuePosition
        {
            get => _valuePosition;
            set => SetProperty(value, ref _valuePosition);
        }

        [Display(Name = "_General_Orientation", GroupName = "_General_Appearance", Order = 14, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<SliderInfoOrientations>))]
        [CopyableStyle]
        public SliderInfoOrientations Orientation
        {
            get => _orientation;
            set => SetProperty(value, ref _orientation);
        }

        [Display(Name = "_General_EmptyBarColor", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [System.ComponentModel.Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string EmptyBarColor
        {
            get => _emptyBarColor;
            set => SetProperty(value, ref _emptyBarColor);
        }

        [Display(Name = "_General_FilledBarColor", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [System.ComponentModel.Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string FilledBarColor
        {
            get => _filledBarColor;
            set => SetProperty(value, ref _filledBarColor);
        }

        [Display(Name = "Sliderlnfo_KnobColor", GroupName = "_General_Appearance", Order = 19, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [System.ComponentModel.Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string KnobColor
        {
            get => _knobColor;
            set => SetProperty(value, ref _knobColor);
        }

        [Display(Name = "Sliderlnfo_KnobLevel", GroupName = "_General_Appearance", Order = 20, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<SliderInfoKnobLevels>))]
        [ConditionalFormattingProperty(typeof(ConditionEnumEditor))]
        [CopyableStyle]
        public SliderInfoKnobLevels KnobLevel
        {
            get => _knobLevel;
            set => SetProperty(value, ref _knobLevel);
        }

        [Display(Name = "Sliderlnfo_TickPlacement", GroupName = "_General_Appearance", Order = 21, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<SliderInfoTickPlacement>))]
        [ConditionalFormattingProperty(typeof(ConditionEnumEditor))]
        [CopyableStyle]
        public SliderInfoTickPlacement TickPlacement
        {
            get => _tickPlacement;
            set => SetProperty(value, ref _tickPlacement);
        }

        [Display(Name = "_General_TickColor", GroupName = "_General_Appearance", Order = 22, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [System.ComponentModel.Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string TicksColor
        {
            get => _ticksColor;
            set => SetProperty(value, ref _ticksColor);
        }

        [Display(Name = "Sliderlnfo_TickFrequency", GroupName = "_General_Appearance", Order = 23, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [System.ComponentModel.Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [ConditionalFormattingProperty(typeof(ConditionNonNegativeDoubleUpDownEditor))]
        [CopyableStyle]
        public double TickFrequency
        {
            // Written to XAML with the invariant culture, unlike the bounds, whose text is written
            // as typed.
            get => _tickFrequency;
            set => SetProperty(value, ref _tickFrequency);
        }

        [Display(Name = "Sliderlnfo_SnapToTick", GroupName = "_General_Appearance", Order = 24, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("App")]
        [ConditionalFormattingProperty(typeof(ConditionBooleanEditor))]
        [CopyableStyle]
        public bool IsSnapToTickEnabled
        {
            get => _isSnapToTickEnabled;
            set => SetProperty(value, ref _isSnapToTickEnabled);
        }

        [Display(Name = "_General_IsEnabled", GroupName = "_General_Layout", Order = 5, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Lay")]
        [ConditionalFormattingProperty(typeof(ConditionBooleanEditor))]
        [CopyableStyle]
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(value, ref _isEnabled);
        }

        /// <summary>
        /// Defaults go through the public setters, so SetProperty runs for each one exactly as a
        /// user edit would. Value 8 lies inside the default range 1 to 10, so a fresh slider passes
        /// Validate.
        /// </summary>
        public SliderInfo()
        {
            Header = string.Empty;
            Value = "8";
            Minimum = "1";
            Maximum = "10";
            Font = DefaultFonts.Default;
            ValueFont = DefaultFonts.Default;
            Width = 400;
            Height = 120;
            Margin = new ThicknessInfo(10, 10);
            ValuePosition = SliderInfoValuePlacement.None;
            // The four colours are taken from the package theme at construction time, so later
            // theme changes do not reach sliders that already exist.
            TicksColor = DesignerTemplates.PackageThemeService.Slider.TickColor;
            TickPlacement = SliderInfoTickPlacement.None;
            TickFrequency = 1;
            KnobColor = DesignerTemplates.PackageThemeService.Slider.KnobColor;
            KnobLevel = SliderInfoKnobLevels.Level1;
            EmptyBarColor = DesignerTemplates.PackageThemeService.Slider.EmptyBarColor;
            FilledBarColor = DesignerTemplates.PackageThemeService.Slider.FilledBarColor;
            IsSnapToTickEnabled = true;
            IsEnabled = true;
            Orientation = SliderInfoOrientations.Horizontal;
        }

        /// <summary>
        /// Returns an empty instance with constructor defaults only; CloneProperties then
        /// overwrites the slider properties, and the base call copies the inherited ones.
        /// </summary>
        protected override object CloneOverride() => new SliderInfo();

        protected override object CloneProperties(object clone)
        {
            // The lambda copies this slider's values onto the new instance before the result is
            // handed to the base class, so the base implementation sees the slider properties
            // already filled in.
            return base.CloneProperties(clone.As<SliderInfo>(c =>
            {
                c.Header = Header;
                c.Value = Value;
                c.Minimum = Minimum;
                c.Maximum = Maximum;
                c.Font = Font;
                c.ValueFont = ValueFont;
                c.ValuePosition = ValuePosition;
                c.TickPlacement = TickPlacement;
                c.TickFrequency = TickFrequency;
                c.TicksColor = TicksColor;
                c.KnobColor = KnobColor;
                c.KnobLevel = KnobLevel;
                c.EmptyBarColor = EmptyBarColor;
                c.FilledBarColor = FilledBarColor;
                c.IsSnapToTickEnabled = IsSnapToTickEnabled;
                c.IsEnabled = IsEnabled;
                c.Orientation = Orientation;
            }));
        }

        /// <summary>
        /// Base checks run first and their messages stay in the collection even when this method
        /// returns early.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // A blank or whitespace-only bound adds one error and stops, so a slider missing both
            // bounds reports only the Minimum error until that one is filled in.
            if (string.IsNullOrWhiteSpace(Minimum))
            {
                messages.AddError(ResourcesHelper.GetValue("Sliderlnfo_MinimumMustBeDefinedForSlider_"));
                return;
            }

            if (string.IsNullOrWhiteSpace(Maximum))
            {
                messages.AddError(ResourcesHelper.GetValue("Sliderlnfo_MaximumMustBeDefinedForSlider_"));
                return;
            }

            // The numeric comparison runs only when neither bound starts with "{" or ends with "}"
            // and both parse as doubles with the current culture. Example: Minimum "5" and Maximum
            // "5" fail because 5 >= 5, while Minimum "{Speed}" or Maximum "abc" skip the check and
            // add no error.
            if (!Minimum.StartsWith("{") && !Minimum.EndsWith("}") &&
                !Maximum.StartsWith("{") && !Maximum.EndsWith("}") && 
                double.TryParse(Minimum, out var minValue) && 
                double.TryParse(Maximum, out var maxValue) &&
                minValue >= maxValue)
            {
                messages.AddError(ResourcesHelper.GetValue("Sliderlnfo_MinimumMustBeLessThanMaximumForSlider_"));
            }
        }

        /// <summary>
        /// Starts from the base list and appends this control's entries; the last entry is the name
        /// of the slider's ValueChanged event, matching the AssociatedEvent attribute on the class,
        /// so the event also appears in the grid.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var result = base.GetPropertiesForGrid(isDragging);

            result.Add(nameof(Header));
            result.Add(nameof(Value));
            result.Add(nameof(Minimum));
            result.Add(nameof(Maximum));
            result.Add(nameof(Font));
            result.Add(nameof(ValueFont));
            result.Add(nameof(ValuePosition));
            result.Add(nameof(TickFrequency));
            result.Add(nameof(TickPlacement));
            result.Add(nameof(TicksColor));
            result.Add(nameof(KnobColor));
            result.Add(nameof(KnobLevel));
            result.Add(nameof(EmptyBarColor));
            result.Add(nameof(FilledBarColor));
            result.Add(nameof(IsSnapToTickEnabled));
            result.Add(nameof(IsEnabled));
            result.Add(nameof(Orientation));
            result.Add(nameof(Slider.ValueChangedEvent));
            return result;
        }

        /// <summary>
        /// Only ValueFont is renamed here; Font is left to the base call.
        /// </summary>
        public override void UpdateStyleReferences(string oldName, string newName)
        {
            base.UpdateStyleReferences(oldName, newName);

            ValueFont = BindingHelper.UpdateStyleName(ValueFont, oldName, newName);
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // The null-conditional passes a null name when element is null, leaving the helper to
            // decide the outcome for that case.
            return BindingHelper.ContainsElementName([Header, Value, Minimum, Maximum], element?.Name, this);
        }

        public override IList<string> GetDataElementReferences()
        {
            // Returns references found in the same four values that IsDataElementUsed checks, so
            // the two methods stay consistent.
            return BindingHelper.GetDataElementReferences([Header, Value, Minimum, Maximum], this);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Property names rather than values are passed, so the helper reads and writes the
            // matching properties on this instance; the list has to name the same four properties
            // the two methods above inspect.
            BindingHelper.UpdateElementName([nameof(Header), nameof(Value), nameof(Minimum), nameof(Maximum)],
                oldName, newName, this);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            // The start tag must be open before any attribute is written; every
            // WriteAttributeString below targets this element.
            writer.WriteStartElement("controls:ObdenixSlider");

            // Called right after the start tag and before this class's own attributes, so whatever
            // it writes precedes the slider-specific ones.
            ToXamlWithoutShadowControl(writer);

            // Collects the script-defined properties found below; nothing is written for them
            // here, and the binder is handed to ToXaml(writer, scriptBinder) at the end of the
            // method.
            var scriptBinder = new ScriptBinder();

            // A script-defined Header is bound through the binder instead of being written as an
            // attribute, so the element carries no Header attribute in that case.
            if (scriptBinder.IsScriptDefined(Header))
            {
                scriptBinder.BindToProperty(nameof(Header), Header);
            }
            else
            {
                // If DesignerBinding.Parse returns null, the raw Header text is written unchanged;
                // otherwise the parsed binding is converted to XAML binding syntax.
                writer.WriteAttributeString(nameof(Header), DesignerBinding.Parse(Header)?.ToXamlBindingString() ?? Header);
            }

            if (scriptBinder.IsScriptDefined(Value))
            {
                scriptBinder.BindToProperty(nameof(Value), Value);
            }
            else
            {
                // Value, Minimum and Maximum go through the inherited ToXamlBindingString helper
                // rather than the Parse fallback that Header uses.
                writer.WriteAttributeString(nameof(Value), ToXamlBindingString(Value));
            }

            if (scriptBinder.IsScriptDefined(Minimum))
            {
                scriptBinder.BindToProperty(nameof(Minimum), Minimum);
            }
            else
            {
                writer.WriteAttributeString(nameof(Minimum), ToXamlBindingString(Minimum));
            }

            if (scriptBinder.IsScriptDefined(Maximum))
            {
                scriptBinder.BindToProperty(nameof(Maximum), Maximum);
            }
            else
            {
                writer.WriteAttributeString(nameof(Maximum), ToXamlBindingString(Maximum));
            }

            // Font and ValueFont are omitted when null or empty, so the element then carries no
            // font attribute at all. The colour attributes below are written unconditionally.
            if (!string.IsNullOrEmpty(Font))
            {
                writer.WriteAttributeString(nameof(Font), Font);
            }

            if (!string.IsNullOrEmpty(ValueFont))
            {
                writer.WriteAttributeString(nameof(ValueFont), ValueFont);
            }

            // Enum values are written by their member names, so renaming an enum member changes
            // the generated XAML.
            writer.WriteAttributeString(nameof(ValuePosition), ValuePosition.ToString());
            writer.WriteAttributeString(nameof(TickPlacement), TickPlacement.ToString());
            // The tick frequency is formatted with the invariant culture, so 0.5 always comes out
            // as "0.5".
            writer.WriteAttributeString(nameof(TickFrequency), TickFrequency.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString(nameof(IsSnapToTickEnabled), IsSnapToTickEnabled.ToString());
            writer.WriteAttributeString(nameof(TicksColor), TicksColor);
            writer.WriteAttributeString(nameof(KnobColor), KnobColor);

            // The enum name loses its "Level" text, so KnobLevel.Level1 is written as
            // KnobLevel="1".
            writer.WriteAttributeString(nameof(KnobLevel), KnobLevel.ToString().Replace("Level", string.Empty));

            writer.WriteAttributeString(nameof(EmptyBarColor), EmptyBarColor);
            writer.WriteAttributeString(nameof(FilledBarColor), FilledBarColor);
            writer.WriteAttributeString(nameof(Orientation), Orientation.ToString());

            // IsEnabled is written only when false, so an enabled slider's element has no
            // IsEnabled attribute at all.
            if (!IsEnabled)
            {
                writer.WriteAttributeString(nameof(IsEnabled), "False");
            }

            // Every attribute has to be written before this call, because an XmlTextWriter rejects
            // attributes once an element's content has begun; any new attribute belongs above this
            // line.
            ToXaml(writer, scriptBinder);

            // Closes the element opened at the top of this method through the inherited helper
            // rather than calling the writer directly.
            WriteEndElement(writer);
        }
    }
}
