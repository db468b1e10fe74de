/*
 * Holds the designer model of a text ticker, with Text, Font, Rate and Direction plus grid and
 * localisation attributes, constructor defaults and cloning. Data-element and style tracking look
 * only at Text, Font and conditional formatting. Validate adds errors for blank Text and for a
 * Rate that is not positive. ToXaml writes a controls:ObdenixTextTicker element and picks one
 * source for its text: a script binding, a Source/Column data binding parsed from Text, or a Text
 * attribute taken from BindingExpression.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.ComponentModel;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using LocalizationAttributes = System.ComponentModel.DataAnnotations;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("_General_TextTicker")]
    [DebuggerDisplay("TextTicker")]
    [DisplayIcon("pb_control_text_ticker")]
    [AssociatedMock(typeof(Scripting.Mocks.TextTickerMock))]
    [AssociatedVisual(typeof(Controls.TextTickerItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [PbControlEditor(typeof(TextTickerInfoEditor), typeof(MultipleTextTickerInfoEditor))]
    internal class TextTickerInfo : ControlInfo, IFontBasedControl
    {
        private string _text;
        [LocalizationAttributes.Display(Name = "_General_Data_Text", GroupName = "_General_General", ResourceType = typeof(Resources), Order = 3)]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), "ColumnsRowsVariables")]
        [DefaultDialog]
        public string Text
        {
            get { return this._text; }
            // A null assignment becomes string.Empty; Validate still reports empty or whitespace
            // text as an error.
            set{ this.SetProperty(value?? string.Empty, ref this._text, nameof (Text));}
        }

        private string _font;
        [LocalizationAttributes.Display(Name = "_General_Font", GroupName = "_General_Appearance", ResourceType = typeof(Resources), Order = 0)]
        [Category("App")]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [CopyableStyle]
        public string Font
        {
            get
            {
                return this._font;
            }
            set
            {
                this.SetProperty<string>(value, ref this._font, nameof(Font));
            }
        }

        private double _rate;
        [LocalizationAttributes.Display(Name = "TextTickerlnfo_TickerSpeed", GroupName = "_General_Appearance", ResourceType = typeof(Resources), Order = 1)]
        [Category("App")]
        [CopyableStyle]
        public double Rate
        {
            get
            {
                return this._rate;
            }
            set
            {
                // Any value is accepted here; Validate reports a Rate of 0 or -5 as an error,
                // while the default of 60 passes.
                this.SetProperty<double>(value, ref this._rate, nameof(Rate));
            }
        }

        private TextTickerInfoDirections _direction;
        [LocalizationAttributes.Display(Name = "TextTickerlnfo_Direction", GroupName = "_General_Appearance", ResourceType = typeof(Resources), Order = 2)]
        [Category("App")]
        [CopyableStyle]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<TextTickerInfoDirections>))]
        public TextTickerInfoDirections Direction
        {
            get
            {
                return this._direction;
            }
            set
            {
                this.SetProperty<TextTickerInfoDirections>(value, ref this._direction, nameof(Direction));
            }
        }

        private string _bindingExpression;
        /// <summary>
        /// Hidden from the grid. ToXaml writes its value as the Text attribute when Text is neither
        /// a script nor a binding whose Index is -1.
        /// </summary>
        [ShowInGrid(false)]

        public string BindingExpression
        {
            get
            {
                return this._bindingExpression;
            }
            set
            {
                this.SetProperty<string>(value, ref this._bindingExpression, nameof(BindingExpression));
            }
        }

        /// <summary>
        /// Unlike the text box, padding starts from a default PaddingInfo and colours are not read
        /// from the theme.
        /// </summary>
        public TextTickerInfo()
        {
            this.Text = "Text Ticker";
            this.Rate = 60.0;
            this.Direction = TextTickerInfoDirections.Left;
            this.Width = 300.0;
            this.Height = 82.0;
            Font = DefaultFonts.Default;
            this.Margin = new ThicknessInfo(10.0, 10.0);
            this.Padding = new PaddingInfo();
        }

        protected override object CloneOverride()
        {
            return new TextTickerInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // CloneOverride supplies a fresh instance with constructor defaults. This copies Text,
            // Rate, Direction and Font onto it and hands it to the base class.
            return base.CloneProperties(clone.As<TextTickerInfo>(c =>
            {
                c.Text = this.Text;
                c.Rate = this.Rate;
                c.Direction = this.Direction;
                c.Font = Font;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            // Both checks run after the base validation and do not depend on each other, so blank
            // text and a bad rate can produce two errors in one pass.
            base.Validate(messages);

            if (Text.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("TextTickerlnfo_SpecifyText_")); 
            }
            if (this.Rate <= 0.0)
            {
                messages.AddError(ResourcesHelper.GetValue("TextTickerlnfo_RatePropertyMustBeGreaterThan0_"));
            }
        }

        public override System.Collections.IList GetPropertiesForGrid(bool isDragging = false)
        {
            // Unlike the text box, Background stays in the list and no event entries are added.
            var list = base.GetPropertiesForGrid(isDragging);
            list.Add("Text");
            list.Add("Rate");
            list.Add("Direction");
            list.Add("Font");
            list.Add("Title");
            list.Add("Subtitle");
            list.Add("ShadowDepth");
            list.Add("Background");
            list.Add("Padding");
            return list;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            return BindingHelper.ContainsElementName(this.Text, element?.Name, this, true);
        }

        public override bool IsStyleElementUsed(StyleInfo style)
        {
            // Matches when Font names the style, or when the style appears in this control's
            // conditional formatting.
            return string.Equals(this.Font, style.Name) || BindingHelper.ContainsStyleInConditionalFormatting(style, this.ConditionalFormatting);
        }

        public override IList<string> GetDataElementReferences()
        {
            return BindingHelper.GetDataElementReferences(this.Text, this, true);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Passes the property name rather than the value, so the helper finds Text on this
            // instance and rewrites it.
            BindingHelper.UpdateElementName(nameof(Text), oldName, newName, this, true);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixTextTicker");
            // Uses the single-argument base overload, unlike the text box's three-argument call.
            base.ToXaml(writer);
            var scriptBinder = new ScriptBinder();
            if (!string.IsNullOrEmpty(Font))
                writer.WriteAttributeString("Font", Font ?? "");
            if (scriptBinder.IsScriptDefined(Text))
            {
                scriptBinder.BindToProperty("Text", Text);
            }
            else
            {
                // Parses Text as a designer binding; a null result or any Index other than -1
                // falls to the else branch.
                var binding = DesignerBinding.Parse(this.Text, false);
                // For example, element Orders with path Name gives Source="{Binding Orders}" and
                // Column="Name", while an empty Path leaves Column out.
                if (binding != null && binding.Index == -1)
                {
                    writer.WriteAttributeString("Source", "{Binding " + binding.ElementName + "}");
                    if (!string.IsNullOrEmpty(binding.Path))
                    {
                        writer.WriteAttributeString("Column", binding.Path);
                    }
                }
                else
                {
                    writer.WriteAttributeString("Text", this.BindingExpression);
                }
            }
            
            // Uses the invariant culture's number format, so the decimal separator does not
            // follow the machine's settings.
            writer.WriteAttributeString("Rate", this.Rate.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Writes the enum member's name as the attribute value.
            writer.WriteAttributeString("Direction", this.Direction.ToString());
            // Runs after all attributes are written and receives the binder, which holds the Text
            // binding if one was registered above.
            ToXaml(writer, scriptBinder);
            WriteEndElement(writer);
        }
    }
}
