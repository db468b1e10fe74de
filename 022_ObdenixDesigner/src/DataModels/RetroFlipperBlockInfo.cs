/*
 * Describes a retro flipper block control, a row of character cells that shows Text in Font with
 * flip animation options, and writes it out as a controls:ObdenixRetroFlipperBlock XAML element.
 * The Length setter keeps that value in range. Text may carry a script or a binding, which ToXaml
 * resolves. In the grid, FlipSpeedStartValue is chosen from the named speeds in
 * RetroFlipperBlockInfoFlipSpeedStartValueItemsSource. Cloning follows the usual pair:
 * CloneOverride builds a default instance and CloneProperties copies the five specific values onto
 * it.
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
    [DebuggerDisplay("Retro Flipper Block")]
    [DisplayName("Retro Flipper Block"), DisplayIcon("pb_control_retro_flipper_block")]
    [AssociatedMock(typeof(RetroFlipperBlockMock))]
    [AssociatedVisual(typeof(RetroFlipperBlockItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    class RetroFlipperBlockInfo : ControlInfo, IFontBasedControl
    {
        private int _length;
        private string _text;
        private string _font;
        private bool _flipRandomly;
        private double _flipSpeedStartValue;

        [Display(Name = "_General_Data_Text", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
        [DefaultDialog]
        public string Text
        {
            get => _text;
            set => this.SetProperty(value ?? string.Empty, ref _text);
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

        [Display(Name = "RetroFlipperBlockInfo_CharacterCount", GroupName = "_General_Appearance", Order = 45, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty]
        public int Length
        {
            get => _length;
            // Clamps instead of rejecting. Any value below 1 becomes 5 and any value above 100
            // becomes 100, so 0 gives 5, 150 gives 100 and 42 stays 42.
            set => this.SetProperty(value < 1 ? 5 : (value > 100 ? 100 : value), ref _length);
        }

        [Display(Name = "RetroFlipperBlockInfo_FlipRandomly", GroupName = "_General_Appearance", Order = 61, ResourceType = typeof(Resources))]
        [Category("App")]
        public bool FlipRandomly
        {
            get => _flipRandomly;
            set => this.SetProperty(value, ref _flipRandomly);
        }

        [Display(Name = "RetroFlipperBlockInfo_FlipSpeed", GroupName = "_General_Appearance", Order = 62, ResourceType = typeof(Resources))]
        [Category("App")]
        [ItemsSource(typeof(RetroFlipperBlockInfoFlipSpeedStartValueItemsSource))]
        public double FlipSpeedStartValue
        {
            get => _flipSpeedStartValue;
            set => this.SetProperty(value, ref _flipSpeedStartValue);
        }

        /// <summary>
        /// Defaults are a 400 by 400 block holding the two characters "PB" in the Header1 font,
        /// with random flipping on and a start speed of 0.3. Padding starts as a fresh PaddingInfo.
        /// </summary>
        public RetroFlipperBlockInfo()
        {
            Width = 400;
            Height = 400;
            Margin = new ThicknessInfo(10, 10);
            Length = 2;
            Text = "PB";
            Font = DefaultFonts.Header1;
            FlipRandomly = true;
            FlipSpeedStartValue = 0.3;
            Padding = new PaddingInfo();
        }

        /// <summary>
        /// Returns a default instance that CloneProperties then fills with this object's values.
        /// </summary>
        protected override object CloneOverride()
        {
            return new RetroFlipperBlockInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Only the five properties declared here are copied in the lambda; Padding and the
            // other inherited values are left to base.CloneProperties.
            return base.CloneProperties(clone.As<RetroFlipperBlockInfo>(c =>
            {
                c.Length = Length;
                c.Text = Text;
                c.Font = Font;
                c.FlipRandomly = FlipRandomly;
                c.FlipSpeedStartValue = FlipSpeedStartValue;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Gives an error below 1 and only a warning above 100, the same bounds the Length
            // setter uses.
            if (Length < 1)
            {
                messages.AddError(
                    ResourcesHelper.GetValue(
                        "RetroFlipperBlockInfo_RetroFlipperBlockLengthMustNotBeANegativeValue_"));
            }
            else if (Length > 100)
            {
                messages.AddWarning(
                    ResourcesHelper.GetValue(
                        "RetroFlipperBlockInfo_RetroFlipperBlockLengthIsVeryHigh_"));
            }

            if (FlipSpeedStartValue < 0.1 && FlipSpeedStartValue >= 1.0)
            {
                messages.AddWarning(
                    ResourcesHelper.GetValue(
                        "RetroFlipperBlockInfo_StartValueMustBeBetween0_1And0_9_"));
            }
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var result = base.GetPropertiesForGrid(isDragging);
            result.Add(nameof(Length));
            result.Add(nameof(Text));
            result.Add(nameof(Font));
            result.Add(nameof(FlipRandomly));
            result.Add(nameof(FlipSpeedStartValue));
            result.Add(nameof(Padding));
            return result;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // Only Text can reference data elements in this control.
            return BindingHelper.ContainsElementName(Text, element?.Name, this, true);
        }

        public override bool IsStyleElementUsed(StyleInfo style)
        {
            // A style counts as used when Font names it exactly (string.Equals is case-sensitive)
            // or when the conditional formatting refers to it.
            return string.Equals(Font, style.Name) ||
                    BindingHelper.ContainsStyleInConditionalFormatting(style, ConditionalFormatting);
        }

        public override IList<string> GetDataElementReferences()
        {
            return BindingHelper.GetDataElementReferences(Text, this, true);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            BindingHelper.UpdateElementName(nameof(Text), oldName, newName, this, true);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixRetroFlipperBlock");
            base.ToXaml(writer);

            // Always written, as a plain integer string.
            writer.WriteAttributeString("Length", Length.ToString());

            if (!string.IsNullOrEmpty(Font))
            {
                writer.WriteAttributeString("Font", Font);
            }

            // Only Text goes through the binder. A script is bound there; otherwise the parsed
            // binding string, or the literal text when parsing gives null, is written as the
            // attribute.
            ScriptBinder scriptBinder = new ScriptBinder();
            if (scriptBinder.IsScriptDefined(Text))
            {
                scriptBinder.BindToProperty(nameof(Text), Text);
            }
            else
            {
                var binding = DesignerBinding.Parse(Text, false);
                writer.WriteAttributeString(nameof(Text), binding?.ToXamlBindingString() ?? Text);
            }

            // Hands the collected script bindings to the inherited writer; the two flip settings
            // below are still written as attributes of the same element.
            ToXaml(writer, scriptBinder);

            // bool.ToString gives "True" or "False".
            writer.WriteAttributeString(nameof(FlipRandomly), FlipRandomly.ToString());
            // The invariant culture fixes the decimal point, so 0.3 is written as "0.3" even where
            // the current culture would write "0,3".
            writer.WriteAttributeString(nameof(FlipSpeedStartValue), FlipSpeedStartValue.ToString(System.Globalization.CultureInfo.InvariantCulture));

            WriteEndElement(writer);
        }
    }

    /// <summary>
    /// Supplies the named speed choices for FlipSpeedStartValue in the property grid; the type's
    /// own name is passed to the base as the first argument.
    /// </summary>
    public class RetroFlipperBlockInfoFlipSpeedStartValueItemsSource : DoubleListItemsSource
    {
        public RetroFlipperBlockInfoFlipSpeedStartValueItemsSource()
            : base(typeof(RetroFlipperBlockInfoFlipSpeedStartValueItemsSource).Name, _sFormats)
        {
        }

        /// <summary>
        /// Maps each selectable speed to its label, from 0.2 "Extra Slow" up to 1.2 "Extra Fast".
        /// The field is static, so one dictionary serves every instance.
        /// </summary>
        private static readonly IDictionary<double, string> _sFormats = new Dictionary<double, string>
        {
            {0.2, "Extra Slow"},
            {0.4, "Slow"},
            {0.6, "Normal"},
            {0.8, "Fast"},
            {1.2, "Extra Fast"}
        };
    }
}
