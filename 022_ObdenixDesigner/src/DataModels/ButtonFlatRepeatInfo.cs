/*
 * Models a repeat button: a flat button that carries a start Delay and a repeat Interval in
 * addition to text and font, both in milliseconds going by the validation messages. The
 * constructor defaults satisfy Validate, which demands at least 300 for Delay and 100 for
 * Interval. Cloning and the data-element and style lookups follow the same Text- and Font-based
 * pattern as the plain flat button. ToXaml writes a controls:ObdenixButtonFlatRepeat element whose
 * Delay and Interval attributes are always present.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using Obdenix.Designer.Core;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting.Mocks;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using Obdenix.Localization;
using Obdenix.Designer.Scripting;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("ButtonFlatRepeat")]
    [AssociatedVisual(typeof(Controls.ButtonFlatRepeatItem))]
    [LocalizedDisplayName("ButtonFlatRepeatInfo_RepeatButton")]
    [DisplayIcon("pb_control_button")]
    [AssociatedMock(typeof(ButtonFlatRepeatMock))]
    [AssociatedEvent("Tapped", typeof(RoutedEventArgsMock))]
    internal class ButtonFlatRepeatInfo : ControlInfo, IFontBasedControl
    {
        #region Private variables

        private string _text;
        private string _font;
        private int _delay;
        private int _interval;

        #endregion

        #region Properties
        /// <summary>
        /// Text
        /// </summary>
        [Display(Name = "_General_Data_Text", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(Controls.TextPropertyEditor), typeof(Controls.TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
        public string Text
        {
            get { return _text; }
            // Null becomes an empty string, so Text is never null after construction.
            set { SetProperty(value ?? string.Empty, ref _text); }
        }

        /// <summary>
        /// Interval
        /// </summary>
        [Display(Name = "_General_ReloadInterval", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        public int Interval
        {
            get { return _interval; }
            // No range is enforced on set; values under 100 are accepted here and only reported by
            // Validate.
            set { SetProperty(value, ref _interval); }
        }

        /// <summary>
        /// Delay
        /// </summary>
        [Display(Name = "_General_Delay_ms_", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
        [Category("Gen")]
        public int Delay
        {
            get { return _delay; }
            // Likewise unchecked on set; Validate reports values under 300.
            set { SetProperty(value, ref _delay); }
        }

        /// <summary>
        /// Font
        /// </summary>
        [Display(Name = "_General_Font", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(Controls.FontPropertyEditor), typeof(Controls.FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(Controls.ConditionFontEditor))]
        public string Font
        {
            get { return _font; }
            set { SetProperty(value, ref _font); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        ///</summary>
        public ButtonFlatRepeatInfo()
        {
            // Delay 500 and Interval 100 both pass Validate; Interval sits exactly on its lower
            // bound.
            Text = "Repeat Me";
            Delay = 500;
            Interval = 100;
            Width = 300d;
            Height = 82d;
            Font = DefaultFonts.Default;
            Margin = new ThicknessInfo(10d, 10d);
            Background = "#FFC0C0C0";
        }

        protected override object CloneOverride()
        {
            // Fresh instance with defaults; CloneProperties copies all four of this class's own
            // values over them.
            return new ButtonFlatRepeatInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ButtonFlatRepeatInfo>(c =>
            {
                c.Text = Text;
                c.Font = Font;
                c.Delay = Delay;
                c.Interval = Interval;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (string.IsNullOrWhiteSpace(Text))
            {
                messages.AddError(ResourcesHelper.GetValue("ButtonFlatRepeatInfo_TextPropertyForRepeatButtonIsMissing_"));
            }

            // Example: 299 adds an error and 300 does not. Each failed check adds its own message,
            // so one call can report up to three errors from this override.
            if (Delay < 300)
            {
                messages.AddError(ResourcesHelper.GetValue("ButtonFlatRepeatInfo_DelayPropertyMustBeGreaterThanOrEqual300msForRepeatButton_"));
            }

            if (Interval < 100)
            {
                messages.AddError(ResourcesHelper.GetValue("ButtonFlatRepeatInfo_IntervalPropertyMustBeGreaterThanOrEqual100msForRepeatButton"));
            }
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // Delay and Interval sit between Font and Background in the grid list, after the base
            // properties.
            var list = base.GetPropertiesForGrid(isDragging);
            list.Add(nameof(Text));
            list.Add(nameof(Font));
            list.Add(nameof(Delay));
            list.Add(nameof(Interval));
            list.Add(nameof(Background));
            list.Add(nameof(TappedEvent));
            return list;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // Only Text is searched; the integer Delay and Interval cannot name a data element.
            return BindingHelper.ContainsElementName(Text, element?.Name, this, true);
        }

        public override bool IsStyleElementUsed(StyleInfo style)
        {
            // Unlike ButtonFlatInfo, this comparison uses the invariant culture. A null Font never
            // matches.
            return string.Equals(Font, style.Name, System.StringComparison.InvariantCulture)
                || BindingHelper.ContainsStyleInConditionalFormatting(style, ConditionalFormatting);
        }

        public override IList<string> GetDataElementReferences()
        {
            return BindingHelper.GetDataElementReferences(Text, this, true);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Renames are applied to Text by property name, the same property
            // GetDataElementReferences reads.
            BindingHelper.UpdateElementName(nameof(Text), oldName, newName, this, true);
        }

        #endregion

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixButtonFlatRepeat");
            ToXamlWithoutShadowControl(writer);

            var scriptBinder = new ScriptBinder();

            // Script-bearing text is handed to the binder; any other text is written as an
            // attribute.
            if (scriptBinder.IsScriptDefined(Text))
            {
                scriptBinder.BindToProperty(nameof(Text), Text);
            }
            else
            {
                // If DesignerBinding.Parse returns null, the raw Text is written unchanged;
                // otherwise its XAML binding string is written.
                writer.WriteAttributeString(nameof(Text), DesignerBinding.Parse(Text, false)?.ToXamlBindingString() ?? Text);
            }

            if (!string.IsNullOrEmpty(Font))
            {
                writer.WriteAttributeString(nameof(Font), Font);
            }

            // Both numbers are written on every call with the invariant culture, so the output
            // does not depend on the machine's regional settings.
            writer.WriteAttributeString(nameof(Delay), Delay.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(nameof(Interval), Interval.ToString(CultureInfo.InvariantCulture));

            // Runs after all attributes, since an XmlWriter accepts no attributes once the element
            // has content.
            ToXaml(writer, scriptBinder);
            WriteEndElement(writer);
        }
    }
}
