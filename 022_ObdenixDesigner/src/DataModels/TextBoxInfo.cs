/*
 * Holds the designer model of a text box as editable data, with attributes that steer the property
 * grid, conditional formatting and style copying. Every property setter goes through SetProperty,
 * and the constructor takes its sizes, colours and corner radius from PackageThemeService.TextBox.
 * Cloning first has CloneOverride build a fresh default instance, then has CloneProperties copy
 * values onto it. Data-element tracking reads and rewrites only the Text value through
 * BindingHelper, while style tracking matches Font against a style name. ToXaml turns the model
 * into a controls:ObdenixTextBox element, writing optional attributes only when they are set and
 * routing script-defined Text through a ScriptBinder before the element closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Xml;
using Obdenix.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using LocalizationAttributes = System.ComponentModel.DataAnnotations;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The two AssociatedEvent attributes pair Tapped and TextChanged with their mock argument
    /// types, and GetPropertiesForGrid adds TappedEvent and TextChangedEvent so both events show in
    /// the grid.
    /// </summary>
    [DebuggerDisplay("Text Box: {Text}")]
    [LocalizedDisplayName("_General_TextBox")]
    [DisplayIcon("pb_control_text_box")]
    [AssociatedMock(typeof(Scripting.Mocks.TextBoxMock))]
    [AssociatedVisual(typeof(Controls.TextBoxItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [AssociatedEvent("Tapped", typeof(Scripting.Mocks.RoutedEventArgsMock))]
    [AssociatedEvent("TextChanged", typeof(Scripting.Mocks.TextChangedRoutedEventArgsMock))]
    [PbControlEditor(typeof(TextBoxInfoEditor), typeof(MultipleTextBoxInfoEditor))]
    internal class TextBoxInfo : ControlInfo, IFontBasedControl
    {
        private string _text;
        [LocalizationAttributes.Display(Name = "_General_Text_1", GroupName = "_General_General", ResourceType = typeof(Resources), Order = 3)]
        [Category("Gen")]
        [Editor(typeof(TextPropertyEditor), typeof(TextPropertyEditor))]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor), true)]
        [DefaultDialog]
        [ConditionalFormattingProperty(typeof(ConditionDataSourceSelectorEditor))]
        public string Text
        {
            get { return this._text; }
            // A null assignment becomes string.Empty, so after the constructor runs Text is never
            // null for ToXaml or the BindingHelper calls.
            set{ this.SetProperty(value?? string.Empty, ref this._text, nameof (Text));}
        }

        private bool _multiline;
        [LocalizationAttributes.Display(Name = "TextBoxlnfo_Multiline", GroupName = "_General_General", ResourceType = typeof(Resources), Order = 5)]
        [Category("Gen")]
        [CopyableStyle]
        public bool Multiline
        {
            get
            {
                return this._multiline;
            }
            set
            {
                // The flag is stored as given; only ToXaml combines it with InputType.
                this.SetProperty<bool>(value, ref this._multiline, "Multiline");
            }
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
                // A null or empty font is kept as given, and ToXaml then leaves the Font attribute
                // out.
                this.SetProperty<string>(value, ref this._font, nameof(Font));
            }
        }

        private string _innerBackground;
        [LocalizationAttributes.Display(Name = "_General_BackgroundColor", GroupName = "_General_Appearance", ResourceType = typeof(Resources), Order = 15)]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionGradientColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string InnerBackground
        {
            get
            {
                return this._innerBackground;
            }
            set
            {
                // A null or empty colour is kept and makes ToXaml skip the InnerBackground
                // attribute.
                this.SetProperty<string>(value, ref this._innerBackground, nameof(InnerBackground));
            }
        }

        private PBTextBoxInputType _inputType;
        [LocalizationAttributes.Display(Name = "TextBoxlnfo_Multiline", GroupName = "_General_Appearance", ResourceType = typeof(Resources), Order = 3)]
        [Category("App")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<PBTextBoxInputType>))]
        [ConditionalFormattingProperty(typeof(ConditionEnumEditor))]
        [CopyableStyle]
        public PBTextBoxInputType InputType
        {
            get { return _inputType; }
            // Besides being written as its own attribute, InputType gates Multiline in ToXaml,
            // where only the Text input type lets a true flag through.
            set { SetProperty(value, ref _inputType, nameof(InputType)); }
        }

        private TextAlignment _align;
        [LocalizationAttributes.Display(Name = "_General_AlignHorizontal", GroupName = "_General_Appearance", ResourceType = typeof(Resources), Order = 1)]
        [Category("App")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<TextAlignment>))]
        [CopyableStyle]
        public TextAlignment Align
        {
            get
            {
                return this._align;
            }
            set
            {
                this.SetProperty<TextAlignment>(value, ref this._align, nameof(Align));
            }
        }

        private TextBoxInfoVAlign _vAlign;
        [LocalizationAttributes.Display(Name = "_General_AlignVertical", GroupName = "_General_Appearance", ResourceType = typeof(Resources), Order = 2)]
        [Category("App")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<TextBoxInfoVAlign>))]
        [CopyableStyle]
        public TextBoxInfoVAlign VAlign
        {
            get
            {
                return this._vAlign;
            }
            set
            {
                // ToXaml writes ToVerticalAlignment().ToString() for this value, so the XAML
                // carries the converted alignment name rather than the TextBoxInfoVAlign name.
                this.SetProperty<TextBoxInfoVAlign>(value, ref this._vAlign, nameof(VAlign));
            }
        }

        /// <summary>
        /// DataValidation, RegexPattern and InvalidColor have no Display or Category attributes and
        /// are not added in GetPropertiesForGrid. They are still marked CopyableStyle, copied by
        /// CloneProperties and always written by ToXaml.
        /// </summary>
        private bool _dataValidation;
        [CopyableStyle]
        public bool DataValidation 
        {
            get
            {
                return _dataValidation;
            }

            set
            {
                this.SetProperty<bool>(value, ref this._dataValidation, nameof(DataValidation));
            }
        }

        private string _regexPattern;
        [CopyableStyle]
        public string RegexPattern
        {
            get
            {
                return _regexPattern;
            }

            set
            {
                // A null assignment becomes string.Empty, so the RegexPattern attribute always
                // carries a string, which is empty when no pattern is set.
                this.SetProperty<string>(value ?? string.Empty, ref this._regexPattern, nameof(RegexPattern));
            }
        }

        private string _invalidColor;
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string InvalidColor
        {
            get
            {
                // Until a value is stored, each read returns the current theme's Signal1, so the
                // colour follows theme changes.
                return this._invalidColor ?? PackageThemeService.GetCurrentThemeStyle().Signal1;
            }
            set
            {
                // A null assignment stores the theme's Signal1 as it is at that moment. From then
                // on the colour is fixed and no longer follows a later theme change.
                this.SetProperty<string>(value ?? PackageThemeService.GetCurrentThemeStyle().Signal1, ref this._invalidColor, nameof(InvalidColor));
            }
        }

        private bool _isEnabled;
        [LocalizationAttributes.Display(Name = "_General_IsEnabled", GroupName = "_General_Layout", ResourceType = typeof(Resources), Order = 5)]
        [Category("Lay")]
        [ConditionalFormattingProperty(typeof(ConditionBooleanPropertyEditor))]
        [CopyableStyle]
        public bool IsEnabled
        {
            get
            {
                return this._isEnabled;
            }
            set
            {
                // ToXaml writes this property only when it is false, so enabled boxes carry no
                // IsEnabled attribute.
                this.SetProperty<bool>(value, ref this._isEnabled, nameof(IsEnabled));
            }
        }

        private CornerRadius _cornerRadius;
        [LocalizationAttributes.Display(Name = "_General_CornerRadius", GroupName = "_General_Appearance", ResourceType = typeof(Resources), Order = 19)]
        [Category("App")]
        [ConditionalFormattingProperty(typeof(ConditionCornerRadiusEditor))]
        [CopyableStyle]
        public CornerRadius CornerRadius
        {
            get
            {
                return this._cornerRadius;
            }
            set
            {
                // The constructor sets a uniform radius from the theme's TextBox.CornerRadius, and
                // ToXaml always writes CornerRadius.ToString().
                this.SetProperty<CornerRadius>(value, ref this._cornerRadius, nameof(CornerRadius));
            }
        }

        private string _borderBrush;
        [LocalizationAttributes.Display(Name = "_General_BorderColor", GroupName = "_General_Appearance", ResourceType = typeof(Resources), Order = 17)]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string BorderBrush
        {
            get
            {
                return _borderBrush;
            }
            set
            {
                // ToXaml's IsNotNullOrWhiteSpace check leaves a null, empty or whitespace-only
                // brush out of the XAML.
                SetProperty(value, ref _borderBrush, nameof(BorderBrush));
            }
        }

        private double _borderThickness;
        [LocalizationAttributes.Display(Name = "_General_BorderSize", GroupName = "_General_Appearance", ResourceType = typeof(Resources), Order = 18)]
        [Category("App")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [ConditionalFormattingProperty(typeof(ConditionNonNegativeIntegerUpDownEditor))]
        [CopyableStyle]
        public double BorderThickness
        {
            get
            {
                return _borderThickness;
            }
            set
            {
                // The setter does no range check; ToXaml writes only values that pass
                // BorderThickness >= 0, which excludes negatives and NaN.
                SetProperty(value, ref _borderThickness, nameof(BorderThickness));
            }
        }

        private bool _scrollable;
        [LocalizationAttributes.Display(Name = "_General_Scrollable", GroupName = "_General_Layout", ResourceType = typeof(Resources), Order = 4)]
        [Category("Lay")]
        [CopyableStyle]
        public bool Scrollable
        {
            get
            {
                return this._scrollable;
            }
            set
            {
                this.SetProperty<bool>(value, ref this._scrollable, nameof(Scrollable));
            }
        }

        /// <summary>
        /// Multiline, Scrollable and InvalidColor are not set here, so they start as false, false
        /// and the theme fallback. ThicknessInfo(10.0, 10.0) gives Left 10, Top 10, Right 0 and
        /// Bottom 0.
        /// </summary>
        public TextBoxInfo()
        {
            this.Text = "Text";
            this.Width = 350.0;
            this.Height = 60.0;
            this.Margin = new ThicknessInfo(10.0, 10.0);
            this.Font = DefaultFonts.Default;
            this.InnerBackground = PackageThemeService.TextBox.InnerBackground;
            this.InputType = PBTextBoxInputType.Text;
            this.Align = TextAlignment.Left;
            this.VAlign = TextBoxInfoVAlign.Center;
            this.DataValidation = false;
            this.RegexPattern = string.Empty;
            this.CornerRadius = new CornerRadius(PackageThemeService.TextBox.CornerRadius);
            this.BorderBrush = PackageThemeService.TextBox.BorderColor;
            this.BorderThickness = PackageThemeService.TextBox.BorderSize;
            this.IsEnabled = true;
            this.Padding = new PaddingInfo{ Top = 0, Left = 5, Right = 0, Bottom = 5 };
        }

        protected override object CloneOverride()
        {
            // Returns a default-constructed box that CloneProperties then overwrites, so any
            // property it does not copy keeps its constructor default.
            return new TextBoxInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // InvalidColor and Scrollable are copied like the rest; InvalidColor is copied through
            // its backing field, so a clone without an explicit colour still follows the theme.
            return base.CloneProperties(clone.As<TextBoxInfo>(c =>
            {
                c.Text = this.Text;
                c.Font = this.Font;
                c.Align = this.Align;
                c.VAlign = this.VAlign;
                c.Multiline = this.Multiline;
                c.Font = this.Font;
                c.CornerRadius = this.CornerRadius;
                c.BorderBrush = this.BorderBrush;
                c.BorderThickness = this.BorderThickness;
                c.InnerBackground = this.InnerBackground;
                c.DataValidation = this.DataValidation;
                c.RegexPattern = this.RegexPattern;
                c.InputType = InputType;
                c.IsEnabled = this.IsEnabled;
                c.Scrollable = this.Scrollable;
                c._invalidColor = this._invalidColor;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
        }

        public override System.Collections.IList GetPropertiesForGrid(bool isDragging = false)
        {
            // Edits the base list in place: Background is removed and the text-box property names
            // are appended after the inherited entries.
            var list = base.GetPropertiesForGrid(isDragging);
            list.Remove("Background");
            
            list.Add("Text");
            list.Add("Font");
            list.Add("InnerBackground");
            list.Add("InputType");
            list.Add("Title");
            list.Add("Subtitle");
            list.Add("ShadowDepth");
            list.Add("Align");
            list.Add("VAlign");
            list.Add("Multiline");
            list.Add("Padding");
            list.Add("CornerRadius");
            list.Add("BorderBrush");
            list.Add("BorderThickness");
            list.Add("IsEnabled");
            list.Add("TappedEvent");
            list.Add("Scrollable");
            list.Add("TextChangedEvent");
            return list;
        }

        public override System.Collections.IList GetIgnoredPropertiesForConditionalFormatting()
        {
            // Background is the only entry, which matches its removal from the grid list; the
            // box's fill is exposed as InnerBackground instead.
            return new List<string> { "Background" };            
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // With a null element, element?.Name passes a null name to the helper instead of
            // throwing here.
            return BindingHelper.ContainsElementName(this.Text, element?.Name, this, true);
        }

        public override bool IsStyleElementUsed(StyleInfo style)
        {
            // A null Font is compared with string.Equals, so it does not throw before the
            // conditional-formatting check runs.
            return string.Equals(this.Font, style.Name) || BindingHelper.ContainsStyleInConditionalFormatting(style, this.ConditionalFormatting);
        }

        public override IList<string> GetDataElementReferences()
        {
            // Only the Text value is scanned, so references come from Text alone.
            return BindingHelper.GetDataElementReferences(this.Text, this, true);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Passes the property name together with this instance rather than the text itself, so
            // the helper locates Text and rewrites it.
            BindingHelper.UpdateElementName(nameof(Text), oldName, newName, this, true);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixTextBox");
            base.ToXaml(writer, true, false);
            // Collects script bindings while the attributes are written and is handed to
            // ToXaml(writer, scriptBinder) just before the element closes.
            var scriptBinder = new ScriptBinder();
            if (InnerBackground.IsNotNullOrEmpty())
                writer.WriteAttributeString("InnerBackground", InnerBackground);
            if (!string.IsNullOrEmpty(Font))
                writer.WriteAttributeString("Font", Font);
            // Multiline is exported as True only when InputType is Text; any other input
            // type always writes False, whatever the Multiline flag holds.
            writer.WriteAttributeString("Multiline", this.Multiline && this.InputType == PBTextBoxInputType.Text ? "True" : "False");
            writer.WriteAttributeString("Align", this.Align.ToHorizontalAlignment().ToString());
            writer.WriteAttributeString("VAlign", this.VAlign.ToVerticalAlignment().ToString());
            // Script-defined Text is registered with the binder instead of being written, so this
            // method emits either a Text attribute or a script binding, never both.
            if (scriptBinder.IsScriptDefined(Text))
            {
                scriptBinder.BindToProperty("Text", Text);
            }
            else
            {
                writer.WriteAttributeString("Text", this.ToXamlBindingString(this.Text));
            }

            // Only the non-default False is written.
            if (this.IsEnabled == false)
            {
                writer.WriteAttributeString("IsEnabled", "False");
            }

            writer.WriteAttributeString("CornerRadius", this.CornerRadius.ToString());

            if (BorderBrush.IsNotNullOrWhiteSpace())
            {
                writer.WriteAttributeString("BorderBrush", BorderBrush);
            }

            writer.WriteAttributeString("InputType", this.InputType.ToString());
            writer.WriteAttributeString("DataValidation", this.DataValidation ? "True" : "False");
            writer.WriteAttributeString("RegexPattern", this.RegexPattern);
            writer.WriteAttributeString("InvalidColor", this.InvalidColor);

            // The invariant culture keeps the decimal point fixed, so 1.5 is written as 1.5 on any
            // machine. A value of -1 or NaN fails the check and writes nothing.
            if (BorderThickness >= 0)
            {
                writer.WriteAttributeString("BorderThickness", this.BorderThickness.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            writer.WriteAttributeString("Scrollable", Scrollable ? "True" : "False");
            // Runs after every attribute has been written and receives the binder filled above.
            // WriteEndElement then closes the element opened at the start.
            ToXaml(writer, scriptBinder);
            WriteEndElement(writer);
        }
    }
}
