/*
 * Models a toggle switch control for the designer and exports it as XAML. The on state, header and
 * the on and off captions are kept as text so that each can carry a literal, a data binding or a
 * script, while font, radius, colours and the enabled flag are plain appearance settings. The
 * constructor fills in defaults. Cloning builds a fresh default instance and then copies every
 * setting onto it. The same four text properties drive the data-element lookup, listing and
 * rename. ToXaml sends each of these four either to a ScriptBinder or into an attribute, and then
 * gives the binder to the base writer before closing the element.
 */
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.Text.Json.Serialization;
using System.Xml;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName(nameof(Resources._General_ToggleSwitch)), DisplayIcon("pb_control_toggle_switch"),
        DebuggerDisplay("ToggleSwitchOld: {Text}"), AssociatedMock(typeof(ToggleSwitchMock)),
        AssociatedVisual(typeof(ToggleSwitchItemOld)), AssociatedDialog(typeof(ControlPropertiesDialog)),
        AssociatedEvent("Checked", typeof(RoutedEventArgsMock)),
        AssociatedEvent("Unchecked", typeof(RoutedEventArgsMock)),
        AssociatedEvent("Toggled", typeof(RoutedEventArgsMock)),
        PbControlEditor(typeof(ToggleSwitchInfoOldEditor), typeof(MultipleToggleSwitchInfoOldEditor))]
    class ToggleSwitchInfoOld : ControlInfo, IFontBasedControl
    {
        /// <summary>
        /// The on state is a string rather than a bool, so it can hold a literal such as "True" or
        /// an expression; ToXaml and the data-element methods treat it exactly like the caption
        /// texts.
        /// </summary>
        private string _isOn;
        private string _header;
        private string _onContent;
        private string _offContent;
        private string _font;
        /// <summary>
        /// Radius is only exported when it is zero or more, and nothing here clamps a negative
        /// value.
        /// </summary>
        private double _radius;
        private string _dotColor;
        private string _borderBrush;
        private string _onBackgroundBrush;
        private string _offBackgroundBrush;
        private bool _isEnabled;

        [Display(Name = nameof(Resources._General_IsOn), GroupName = nameof(Resources._General_General), ResourceType = typeof(Resources), Order = 3),
            Category("Gen"), Editor(typeof(BooleanPropertyEditor), typeof(BooleanPropertyEditor)), ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "Boolean", true), ConditionalFormattingProperty(typeof(ConditionBooleanPropertyEditor))]
        public string IsOn
        {
            get { return _isOn; }
            set { SetProperty(value, ref _isOn); }
        }

        [Display(Name = nameof(Resources._General_Title), GroupName = nameof(Resources._General_General), ResourceType = typeof(Resources), Order = 4), DefaultDialog,
            Category("Gen"), Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor)), ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor)), ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
        public string Header
        {
            get { return _header; }
            // A null header is stored as an empty string, so the getter never returns null once
            // the constructor has run.
            set { SetProperty((value ?? string.Empty), ref _header); }
        }

        [Display(Name = nameof(Resources.ToggleSwitchInfo_TextActive), GroupName = nameof(Resources._General_General), ResourceType = typeof(Resources), Order = 5),
            Category("Gen"), Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor)), ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor)), ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
        public string OnContent
        {
            get { return _onContent; }
            set { SetProperty((value ?? string.Empty), ref _onContent); }
        }

        [Display(Name = nameof(Resources.ToggleSwitchInfo_TextInactive), GroupName = nameof(Resources._General_General), ResourceType = typeof(Resources), Order = 6),
            Category("Gen"), Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor)), ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor)), ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
        public string OffContent
        {
            get { return _offContent; }
            set { SetProperty((value ?? string.Empty), ref _offContent); }
        }

        [Display(Name = nameof(Resources._General_Font), GroupName = nameof(Resources._General_Appearance), ResourceType = typeof(Resources), Order = 0),
            Category("App"), Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor)), ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        public string Font
        {
            get { return _font; }
            // Unlike the captions, Font keeps null as given; ToXaml leaves out the Font attribute
            // when it is null or empty.
            set { SetProperty(value, ref _font); }
        }

        [Display(Name = nameof(Resources.ToggleSwitchInfo_Radius), GroupName = nameof(Resources._General_Appearance), ResourceType = typeof(Resources), Order = 17),
            Category("App"), Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor)), ConditionalFormattingProperty(typeof(ConditionNonNegativeDoubleUpDownEditor))]
        public double Radius
        {
            get { return _radius; }
            // The setter accepts any double; a negative value survives here and is only dropped at
            // export time.
            set { SetProperty(value, ref _radius); }
        }

        [Display(Name = nameof(Resources.ToggleSwitchInfo_DotColor), GroupName = nameof(Resources._General_Appearance), ResourceType = typeof(Resources), Order = 19),
            Category("App"), Editor(typeof(NullableColorEditor), typeof(NullableColorEditor)), ConditionalFormattingProperty(typeof(ConditionColorEditor)), ProjectColor]
        public string DotColor
        {
            get { return _dotColor; }
            // A null or blank colour is allowed, and ToXaml then writes no attribute, so the
            // exported control keeps its own default colour.
            set { SetProperty(value, ref _dotColor); }
        }

        [Display(Name = nameof(Resources._General_BorderColor), GroupName = nameof(Resources._General_Appearance), ResourceType = typeof(Resources), Order = 20),
            Category("App"), Editor(typeof(NullableColorEditor), typeof(NullableColorEditor)), ConditionalFormattingProperty(typeof(ConditionColorEditor)), ProjectColor]
        public string BorderBrush
        {
            get { return _borderBrush; }
            set { SetProperty(value, ref _borderBrush); }
        }

        [Display(Name = nameof(Resources.ToggleSwitchInfo_ActiveColor), GroupName = nameof(Resources._General_Appearance), ResourceType = typeof(Resources), Order = 21),
            Category("App"), Editor(typeof(NullableColorEditor), typeof(NullableColorEditor)), ConditionalFormattingProperty(typeof(ConditionColorEditor)), ProjectColor]
        public string OnBackgroundBrush
        {
            get { return _onBackgroundBrush; }
            set { SetProperty(value, ref _onBackgroundBrush); }
        }

        [Display(Name = nameof(Resources.ToggleSwitchInfo_InacticeColor), GroupName = nameof(Resources._General_Appearance), ResourceType = typeof(Resources), Order = 22),
            Category("App"), Editor(typeof(NullableColorEditor), typeof(NullableColorEditor)), ConditionalFormattingProperty(typeof(ConditionColorEditor)), ProjectColor]
        public string OffBackgroundBrush
        {
            get { return _offBackgroundBrush; }
            set { SetProperty(value, ref _offBackgroundBrush); }
        }

        [Display(Name = nameof(Resources._General_IsEnabled), GroupName = nameof(Resources._General_Layout), ResourceType = typeof(Resources), Order = 5),
            Category("Lay"), ConditionalFormattingProperty(typeof(ConditionBooleanEditor))]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(value, ref _isEnabled); }
        }

        public ToggleSwitchInfoOld()
        {
            // Each default goes through its property setter. Width, Height and Margin belong to
            // ControlInfo, and the four colours come from the toggle-switch entries of
            // PackageThemeService.
            IsOn = "True";
            Header = "";
            OnContent = "On";
            OffContent = "Off";
            Font = DefaultFonts.Default;
            Width = 170;
            Height = 60;
            Margin = new ThicknessInfo(10, 10);
            Radius = 8;
            DotColor = PackageThemeService.ToggleSwitch.DotColor;
            BorderBrush = PackageThemeService.ToggleSwitch.BorderColor;
            OnBackgroundBrush = PackageThemeService.ToggleSwitch.ColorActive;
            OffBackgroundBrush = PackageThemeService.ToggleSwitch.ColorInactive;
            IsEnabled = true;
        }

        protected override object CloneOverride()
        {
            // Returns a fresh default instance, whose properties CloneProperties then overwrites
            // with this object's values.
            return new ToggleSwitchInfoOld();
        }

        protected override object CloneProperties(object clone)
        {
            // The lambda copies only the properties declared in this class; members inherited from
            // ControlInfo are left to the base call that receives the clone.
            return base.CloneProperties(clone.As<ToggleSwitchInfoOld>(c =>
            {
                c.IsOn = IsOn;
                c.Header = Header;
                c.OnContent = OnContent;
                c.OffContent = OffContent;
                c.Font = Font;
                c.Radius = Radius;
                c.DotColor = DotColor;
                c.BorderBrush = BorderBrush;
                c.OnBackgroundBrush = OnBackgroundBrush;
                c.OffBackgroundBrush = OffBackgroundBrush;
                c.IsEnabled = IsEnabled;
            }));
        }

        /// <summary>
        /// This class adds no checks of its own, so a toggle switch produces only the messages that
        /// ControlInfo reports.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // The three event entries are string literals made of each AssociatedEvent name on the
            // class plus "Event". Renaming an event in the attributes requires changing the
            // matching literal here.
            IList properties = base.GetPropertiesForGrid(isDragging);
            properties.Add(nameof(IsOn));
            properties.Add(nameof(Header));
            properties.Add(nameof(OnContent));
            properties.Add(nameof(OffContent));
            properties.Add(nameof(Font));
            properties.Add(nameof(Radius));
            properties.Add(nameof(DotColor));
            properties.Add(nameof(BorderBrush));
            properties.Add(nameof(OnBackgroundBrush));
            properties.Add(nameof(OffBackgroundBrush));
            properties.Add(nameof(IsEnabled));
            properties.Add("CheckedEvent");
            properties.Add("UncheckedEvent");
            properties.Add("ToggledEvent");
            return properties;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // Only the four text properties are searched, not the font or colour values. A null
            // element passes a null name through to BindingHelper.
            return BindingHelper.ContainsElementName([IsOn, Header, OnContent, OffContent], element?.Name, this);
        }

        public override IList<string> GetDataElementReferences()
        {
            // The property values are passed, in the same order as in IsDataElementUsed.
            return BindingHelper.GetDataElementReferences([IsOn, Header, OnContent, OffContent], this);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Unlike the two methods above, this passes property names rather than values, so
            // BindingHelper can write renamed references back onto this object.
            BindingHelper.UpdateElementName([nameof(IsOn), nameof(Header), nameof(OnContent), nameof(OffContent)], oldName, newName, this);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixToggleSwitchOld");
            // This is used in place of base.ToXaml(writer); the binder overload at the end of the
            // method completes the base output.
            ToXamlWithoutShadowControl(writer);

            ScriptBinder binder = new ScriptBinder();
            // Each text property follows one pattern: a script value is registered with the binder
            // and gets no attribute, and any other value becomes an attribute through
            // ToXamlBindingString.
            if (binder.IsScriptDefined(IsOn))
                binder.BindToProperty("IsOn", IsOn);
            else
                writer.WriteAttributeString("IsOn", ToXamlBindingString(IsOn));
            if (binder.IsScriptDefined(Header))
                binder.BindToProperty("Header", Header);
            else
                writer.WriteAttributeString("Header", DesignerBinding.Parse(Header)?.ToXamlBindingString() ?? Header); 
            if (binder.IsScriptDefined(OnContent))
                binder.BindToProperty("OnContent", OnContent);
            else
                writer.WriteAttributeString("OnContent", ToXamlBindingString(OnContent));
            if (binder.IsScriptDefined(OffContent))
                binder.BindToProperty("OffContent", OffContent);
            else
                writer.WriteAttributeString("OffContent", ToXamlBindingString(OffContent));
            if (!string.IsNullOrEmpty(Font))
                writer.WriteAttributeString("Font", Font);
            // The enabled flag is only written when false.
            if (!IsEnabled)
                writer.WriteAttributeString("IsEnabled", "False");
            // The invariant culture keeps the decimal point fixed, so 8.5 is written as "8.5" even
            // under a locale that would produce "8,5".
            if (Radius >= 0)
                writer.WriteAttributeString("Radius", Radius.ToString(CultureInfo.InvariantCulture));
            if (DotColor.IsNotNullOrWhiteSpace())
            {
                // A single dot colour fills both the on-state and off-state dot attributes.
                writer.WriteAttributeString("OnDotColor", DotColor);
                writer.WriteAttributeString("OffDotColor", DotColor);
            }
            if (BorderBrush.IsNotNullOrWhiteSpace())
            {
                // A single border colour is likewise written to both the on and off border
                // attributes.
                writer.WriteAttributeString("OnBorderBrush", BorderBrush);
                writer.WriteAttributeString("OffBorderBrush", BorderBrush);
            }
            if (OnBackgroundBrush.IsNotNullOrWhiteSpace())
                writer.WriteAttributeString("OnBackgroundBrush", OnBackgroundBrush);
            if (OffBackgroundBrush.IsNotNullOrWhiteSpace())
                writer.WriteAttributeString("OffBackgroundBrush", OffBackgroundBrush);
            // This runs after all the attribute writes, so every script-backed property has been
            // registered with the binder by the time the binder is handed over.
            ToXaml(writer, binder);
            WriteEndElement(writer);
        }
    }
}
