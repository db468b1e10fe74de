/*
 * Models a signal block control. A bound Value and a Signals rule string decide what the block
 * shows, while the block and signal appearance values set its borders, backgrounds and spacing.
 * The constructor seeds nearly every value from theme defaults and leaves Value null, so Validate
 * on a new block reports the missing value as a warning. Data-element tracking, lookup and
 * renaming all go through Value alone. ToXaml must register a scripted Value with the binder
 * before passing it to the shared ToXaml overload, which runs only after all direct attributes are
 * written.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Xml;

using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Utility.ProjectColorsConverters;
using Obdenix.Designer.Views;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("SignalBlock")]
    [LocalizedDisplayName("_General_SignalBlock")]
    [DisplayIcon("pb_control_signal_block")]
    [AssociatedMock(typeof(Scripting.Mocks.SignalBlockMock))]
    [AssociatedVisual(typeof(ObdenixSignalBlockItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [PbControlEditor(typeof(SignalBlockInfoEditor), typeof(MultipleSignalBlockInfoEditor))]
    internal class SignalBlockInfo : ControlInfo
    {
        private string _value;
        /// <summary>
        /// Holds the rule text. Validate treats null or whitespace as an error, and ToXaml writes
        /// it unconditionally.
        /// </summary>
        private string _signals;
        private string _blockBackground;
        private string _blockBorderBrush;
        private double _blockBorderThickness;
        private double _blockBorderCornerRadius;
        private double _minimumElementSpacing;
        private string _signalBackground;
        private string _signalBorderBrush;
        private double _signalBorderThickness;
        private double _signalBorderPadding;

        #region Properties

        /// <summary>
        /// Value may hold a script or a binding expression; ToXaml decides which form to write.
        /// </summary>
        [Display(Name = "_General_Data_Value", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [DefaultDialog]
        [ControlPropertiesDialog(typeof(ControlSingleValuePropertyEditor))]
        [Editor(typeof(SingleTypePropertyEditor), typeof(SingleTypePropertyEditor))]
        public string Value
        {
            get => _value;
            set => SetProperty(value, ref _value);
        }

        /// <summary>
        /// Unlike the plain color properties, Signals names a converter in its ProjectColor
        /// attribute, because its colors are embedded in the rule text.
        /// </summary>
        [Display(Name = "SignalBlockInfo_SignalRules", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Category("Gen")]
        [Editor(typeof(ObdenixSignalBlockPropertyEditor), typeof(ObdenixSignalBlockPropertyEditor))]
        [ProjectColor(typeof(SignalBlockSignalsColorsConvertor))]
        public string Signals
        {
            get => _signals;
            set => SetProperty(value, ref _signals);
        }        

        [Display(Name = "SignalBlockInfo_BlockBackground", GroupName = "_General_Appearance", Order = 16, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string BlockBackground
        {
            get => _blockBackground;
            set => SetProperty(value, ref _blockBackground);
        }

        [Display(Name = "SignalBlockInfo_BlockBorderColor", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string BlockBorderBrush
        {
            get => _blockBorderBrush;
            set => SetProperty(value, ref _blockBorderBrush);
        }

        /// <summary>
        /// The setter passes no range check to SetProperty, unlike StrokeThickness in PathInfo.
        /// </summary>
        [Display(Name = "SignalBlockInfo_BlockBorderThickness", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [CopyableStyle]
        public double BlockBorderThickness
        {
            get => _blockBorderThickness;
            set => SetProperty(value, ref _blockBorderThickness);
        }

        /// <summary>
        /// A single radius value, unlike RectangleInfo's per-corner CornerRadius.
        /// </summary>
        [Display(Name = "SignalBlockInfo_BlockBorderRadius", GroupName = "_General_Appearance", Order = 19, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [CopyableStyle]
        public double BlockBorderCornerRadius
        {
            get => _blockBorderCornerRadius;
            set => SetProperty(value, ref _blockBorderCornerRadius);
        }        

        [Display(Name = "SignalBlockInfo_BlockMinimumSpacing", GroupName = "_General_Appearance", Order = 20, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [CopyableStyle]
        public double MinimumElementSpacing
        {
            get => _minimumElementSpacing;
            set => SetProperty(value, ref _minimumElementSpacing);
        }

        [Display(Name = "SignalBlockInfo_SignalBackground", GroupName = "_General_Appearance", Order = 21, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string SignalBackground
        {
            get => _signalBackground;
            set => SetProperty(value, ref _signalBackground);
        }

        [Display(Name = "SignalBlockInfo_SignalBorderColor", GroupName = "_General_Appearance", Order = 22, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string SignalBorderBrush
        {
            get => _signalBorderBrush;
            set => SetProperty(value, ref _signalBorderBrush);
        }

        [Display(Name = "SignalBlockInfo_SignalBorderThickness", GroupName = "_General_Appearance", Order = 23, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [CopyableStyle]
        public double SignalBorderThickness
        {
            get => _signalBorderThickness;
            set => SetProperty(value, ref _signalBorderThickness);
        }

        [Display(Name = "SignalBlockInfo_SignalBorderPadding", GroupName = "_General_Appearance", Order = 24, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [CopyableStyle]
        public double SignalBorderPadding
        {
            get => _signalBorderPadding;
            set => SetProperty(value, ref _signalBorderPadding);
        }

        #endregion

        public SignalBlockInfo()
        {
            // Leaving this null makes Validate add its missing-value warning until a value is set.
            Value              = null;
            // Background is inherited; only its default is set here.
            Background         = PackageThemeService.SignalBlock.BackgroundColor;
            // Three entries joined by '|', one per theme signal color (red, yellow, green). Each
            // entry is followed by '$'-separated fields, and the last field holds ';'-separated
            // rules, with '~' between rules of the same entry.
            Signals            = 
                PackageThemeService.SignalBlock.RedSignal    + "$On$N;LT;0;On~N;LT;-10;Blink"  + "|" +
                PackageThemeService.SignalBlock.YellowSignal + "$Off$N;EQ;0;On" + "|" + 
                PackageThemeService.SignalBlock.GreenSignal + "$Off$N;GT;0;On~N;GT;10;Blink" ;
                        
            BlockBackground          = PackageThemeService.SignalBlock.BlockBackground;
            BlockBorderBrush         = PackageThemeService.SignalBlock.BlockBorderColor;
            BlockBorderThickness     = PackageThemeService.SignalBlock.BlockBorderThickness;
            BlockBorderCornerRadius  = PackageThemeService.SignalBlock.BlockBorderRadius;
            MinimumElementSpacing    = PackageThemeService.SignalBlock.BlockMinimumSpacing;

            SignalBackground         = PackageThemeService.SignalBlock.SignalBackground;
            // No signal border color by default, so ToXaml omits the SignalBorderBrush attribute.
            SignalBorderBrush        = null;
            SignalBorderThickness    = PackageThemeService.SignalBlock.SignalBorderThickness;
            SignalBorderPadding      = PackageThemeService.SignalBlock.SignalBorderPadding;

            Width  = 210;
            Height = 450;

            Margin  = new ThicknessInfo(10.0, 10.0);
            // Padding starts from a new PaddingInfo and is also listed in the grid entries below.
            Padding = new PaddingInfo();
        }

        protected override object CloneOverride()
        {
            // A fresh instance carries theme defaults, which CloneProperties then overwrites with
            // this block's values.
            return new SignalBlockInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Each of the eleven properties declared in this class is copied before the base
            // copies the inherited ones.
            return base.CloneProperties(clone.As<SignalBlockInfo>(c =>
            {
                c.Signals               = Signals;
                c.Value                 = Value;
                c.BlockBackground       = BlockBackground;
                c.BlockBorderBrush      = BlockBorderBrush;
                c.BlockBorderThickness  = BlockBorderThickness;
                c.BlockBorderCornerRadius = BlockBorderCornerRadius;
                c.MinimumElementSpacing = MinimumElementSpacing;
                c.SignalBackground      = SignalBackground;
                c.SignalBorderBrush     = SignalBorderBrush;
                c.SignalBorderThickness = SignalBorderThickness;
                c.SignalBorderPadding   = SignalBorderPadding;
            }));
        }        

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Missing rules are an error, while a missing Value below is only a warning. A new
            // block with the default Signals and a null Value therefore yields just the warning
            // from this method.
            if (Signals.IsNullOrWhiteSpace())
                messages.AddError(ResourcesHelper.GetValue("SignalBlockInfo_SignalBlockDoesNotDefineAnySignals_"));

            if (Value.IsNullOrWhiteSpace())
                messages.AddWarning(ResourcesHelper.GetValue("SignalBlockInfo_SignalBlockDoesNotDefineAnyValue_"));
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList properties = base.GetPropertiesForGrid(isDragging);

            // Appends this class's properties to the base list, plus shared ones such as Title,
            // ShadowDepth, Background and Padding.
            properties.Add("Signals");
            properties.Add("Value");
            properties.Add("BlockBackground");
            properties.Add("BlockBorderBrush");
            properties.Add("BlockBorderThickness");
            properties.Add("BlockBorderCornerRadius");
            properties.Add("MinimumElementSpacing");
            properties.Add("SignalBackground");
            properties.Add("SignalBorderBrush");
            properties.Add("SignalBorderThickness");
            properties.Add("SignalBorderPadding");
            properties.Add("Title");
            properties.Add("Subtitle");
            properties.Add("ShadowDepth");
            properties.Add("Background");
            properties.Add("Padding");

            return properties;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // Only Value is searched, so an element named inside Signals is not counted as used;
            // element?.Name passes null when no element is given.
            return BindingHelper.ContainsElementName(Value, element?.Name, this);
        }

        public override IList<string> GetDataElementReferences()
        {
            // References are read from Value alone, matching IsDataElementUsed.
            return BindingHelper.GetDataElementReferences(this.Value, this);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Renames occurrences inside Value, located by property name; this call leaves the
            // Signals text unchanged.
            BindingHelper.UpdateElementName(nameof(Value), oldName, newName, this);
        }

        public override void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixSignalBlock");

            // Base attributes are written inside the element opened above.
            base.ToXaml(writer);

            // A fresh binder for each call, so bindings from earlier exports do not carry over.
            var scriptBinder = new ScriptBinder();

            // A scripted Value is registered with the binder instead of being written as an
            // attribute. Any other Value is turned into a binding string by ToXamlBindingString.
            if (scriptBinder.IsScriptDefined(Value))
                scriptBinder.BindToProperty(nameof(Value), Value);
            else
                writer.WriteAttributeString(nameof(Value), ToXamlBindingString(Value));
            // Written even when empty; missing rules are reported by Validate instead.
            writer.WriteAttributeString(nameof(Signals), Signals);
            // Color attributes are skipped when null or whitespace, while every numeric attribute
            // is always written.
            if (BlockBackground.IsNotNullOrWhiteSpace())
                writer.WriteAttributeString(nameof(BlockBackground), BlockBackground);
            if (BlockBorderBrush.IsNotNullOrWhiteSpace())
                writer.WriteAttributeString(nameof(BlockBorderBrush), BlockBorderBrush);
            // Invariant formatting keeps '.' as the decimal separator, so 1.5 is written as "1.5"
            // even under a culture that would give "1,5".
            writer.WriteAttributeString(nameof(BlockBorderThickness), BlockBorderThickness.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(nameof(BlockBorderCornerRadius), BlockBorderCornerRadius.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(nameof(MinimumElementSpacing), MinimumElementSpacing.ToString(CultureInfo.InvariantCulture));
            if (SignalBackground.IsNotNullOrWhiteSpace())
                writer.WriteAttributeString(nameof(SignalBackground), SignalBackground);
            if (SignalBorderBrush.IsNotNullOrWhiteSpace())
                writer.WriteAttributeString(nameof(SignalBorderBrush), SignalBorderBrush);
            writer.WriteAttributeString(nameof(SignalBorderThickness), SignalBorderThickness.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(nameof(SignalBorderPadding), SignalBorderPadding.ToString(CultureInfo.InvariantCulture));

            // Must follow the Value check above, since that is where the binder receives its
            // binding.
            ToXaml(writer, scriptBinder);

            WriteEndElement(writer);
        }
    }
}
