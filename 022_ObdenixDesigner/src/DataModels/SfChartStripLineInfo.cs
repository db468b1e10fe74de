/*
 * Describes one stripline, a band on a chart axis with a start, a width, an optional repeat and
 * optional label and border styling. The designer's property grid edits it, and it writes itself
 * as an SfChart:ChartStripLine XAML element. The fields back properties whose setters all go
 * through SetProperty. Cloning creates a blank instance and then copies every property onto it. A
 * new property has to be added to CloneProperties, GetPropertiesForGrid and ToXaml, or it will be
 * lost on clone, hidden in the grid or left out of the XAML.
 */
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents the definition of a stripline.
    /// </summary>
    [DisplayName("Stripline")]
    [PbChartEditor(typeof(StriplinesInfoEditor))]
    internal class SfChartStripLineInfo : InfoObject, IPropertyGridBrowsable
    {
        private double _start;
        private double _width;
        private string _background;
        private string _label;
        private double? _labelAngle;
        private LocalizedVerticalAlignment _labelVerticalAlignment;
        private LocalizedHorizontalAlignment _labelHorizontalAlignment;
        /// <summary>
        /// Nullable: when null, the RepeatEvery attribute is left out of the XAML.
        /// </summary>
        private double? _repeatEvery;
        /// <summary>
        /// Backs RepeatUntil. When null, the RepeatUntil attribute is omitted.
        /// </summary>
        private double? _repeatUnitl;
        /// <summary>
        /// Nullable so that a stripline with no border value writes no BorderThickness attribute.
        /// </summary>
        private double? _borderThickness;
        private string _borderBrush;

        /// <summary>
        /// The start position of the StripLine.
        /// </summary>
        [Display(Name = "_General_Start", ResourceType = typeof(Resources))]
        public double Start
        {
            get { return _start; }
            set { SetProperty(value, ref _start); }
        }

        /// <summary>
        /// The width of the StripLine.
        /// </summary>
        [Display(Name = "_General_Width", ResourceType = typeof(Resources))]
        public double Width
        {
            get { return _width; }
            set { SetProperty(value, ref _width); }
        }

        /// <summary>
        /// The background colour of the StripLine.
        /// </summary>
        [Display(Name = "_General_Background", ResourceType = typeof(Resources))]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ProjectColor]
        public string Background
        {
            get { return _background; }
            set { SetProperty(value, ref _background); }
        }

        /// <summary>
        /// The label of the StripLine.
        /// </summary>
        [Display(Name = "_General_Label", ResourceType = typeof(Resources))]
        public string Label
        {
            get { return _label; }
            set { SetProperty(value, ref _label); }
        }

        /// <summary>
        /// The angle of the label of the StripLine.
        /// </summary>
        [Display(Name = "SfChartStripLineInfo_LabelAngle", ResourceType = typeof(Resources))]
        public double? LabelAngle
        {
            get { return _labelAngle; }
            set { SetProperty(value, ref _labelAngle); }
        }

        /// <summary>
        /// The vertical label alignment the StripLine.
        /// </summary>
        [Display(Name = "SfChartStripLineInfo_LabelVerticalAlignment", ResourceType = typeof(Resources))]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<LocalizedVerticalAlignment>))]
        public LocalizedVerticalAlignment LabelVerticalAlignment
        {
            get { return _labelVerticalAlignment; }
            set { SetProperty(value, ref _labelVerticalAlignment); }
        }

        /// <summary>
        /// The horiontal label alignment of the StripLine.
        /// </summary>
        [Display(Name = "SfChartStripLineInfo_LabelHorizontalAlignment", ResourceType = typeof(Resources))]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<LocalizedHorizontalAlignment>))]
        public LocalizedHorizontalAlignment LabelHorizontalAlignment
        {
            get { return _labelHorizontalAlignment; }
            set { SetProperty(value, ref _labelHorizontalAlignment); }
        }

        /// <summary>
        /// The delta value at which the StripLine repeats.
        /// </summary>
        [Display(Name = "SfChartStripLineInfo_RepeatAll", ResourceType = typeof(Resources))]
        public double? RepeatEvery
        {
            get { return _repeatEvery; }
            set { SetProperty(value, ref _repeatEvery); }
        }

        /// <summary>
        /// The absolute value up to that the StripLine repeats.
        /// </summary>
        [Display(Name = "SfChartStripLineInfo_RepeatUntil", ResourceType = typeof(Resources))]
        public double? RepeatUntil
        {
            get { return _repeatUnitl; }
            set { SetProperty(value, ref _repeatUnitl); }
        }

        /// <summary>
        /// The border thickness of the StripLine.
        /// </summary>
        [Display(Name = "_General_BorderSize", ResourceType = typeof(Resources))]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [DisplayName("Border Thickness")]
        public double? BorderThickness
        {
            get { return _borderThickness; }
            set { SetProperty(value, ref _borderThickness); }
        }

        /// <summary>
        /// The border colour of the StripLine.
        /// </summary>
        [Display(Name = "_General_BorderColor", ResourceType = typeof(Resources))]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ProjectColor]
        public string BorderBrush
        {
            get { return _borderBrush; }
            set { SetProperty(value, ref _borderBrush); }
        }

        /// <summary>
        /// The name shown for the StripLine.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            // Every stripline returns the same fixed text, whatever its values.
            get { return "Definition"; }
        }

        /// <summary>
        /// Initializes a new instance of the SfChartStripLineInfo class.
        /// </summary>
        public SfChartStripLineInfo()
        {
            // The defaults give a new stripline a LightGray band with a centred label.
            // SetUnchanged runs after them, so that the state it records includes these values.
            Background = "LightGray";
            LabelVerticalAlignment = LocalizedVerticalAlignment.Center;
            LabelHorizontalAlignment = LocalizedHorizontalAlignment.Center;
            SetUnchanged();
        }

        /// <summary>
        /// Performs the actual cloning.
        /// </summary>
        /// <returns>A clone of the instance.</returns>
        protected override object CloneOverride()
        {
            // Only the blank instance is made here. Its constructor defaults are overwritten when
            // CloneProperties copies the source's values.
            return new SfChartStripLineInfo();
        }

        /// <summary>
        /// Performs the property cloning.
        /// </summary>
        /// <param name="clone">The clone.</param>
        protected override object CloneProperties(object clone)
        {
            // Each property is copied through its public setter. Any of the eleven properties not
            // listed here would keep the constructor default on the clone.
            return base.CloneProperties(clone.As<SfChartStripLineInfo>(c => 
            {
                c.Start = Start;
                c.Width = Width;
                c.Background = Background;
                c.Label = Label;
                c.LabelAngle = LabelAngle;
                c.LabelVerticalAlignment = LabelVerticalAlignment;
                c.LabelHorizontalAlignment = LabelHorizontalAlignment;
                c.RepeatEvery = RepeatEvery;
                c.RepeatUntil = RepeatUntil;
                c.BorderThickness = BorderThickness;
                c.BorderBrush = BorderBrush;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            // No rule of its own is added; only the base checks apply.
            base.Validate(messages);
        }

        public virtual System.Collections.IList GetPropertiesForGrid(bool isDragging = false)
        {
            // The strings must match the property names exactly, since they are given as names
            // rather than references. A renamed property must be renamed here too.
            return new List<string>() { "Start", "Width", "Background", "Label", "LabelAngle",
            "LabelVerticalAlignment", "LabelHorizontalAlignment", "RepeatEvery", "RepeatUntil",
            "BorderThickness","BorderBrush"};
        }

        public virtual System.Collections.IList GetPropertiesForGridInMultipleSelection()
        {
            // A new empty list is returned on each call.
            return new List<string>();
        }

        public virtual void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("SfChart:ChartStripLine");
            // Start and Width are always written with the invariant culture, so 2.5 becomes "2.5"
            // even under a culture that uses a decimal comma.
            writer.WriteAttributeString("Start", Start.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Width", Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Optional text and nullable values are written only when present. A fresh instance
            // writes just Start="0", Width="0", Background="LightGray" and both alignments as
            // "Center".
            if (!Background.IsNullOrEmpty())
            {
                writer.WriteAttributeString("Background", Background);
            }
            if (!Label.IsNullOrEmpty())
            {
                writer.WriteAttributeString("Label", Label);
            }
            if (LabelAngle.HasValue)
            {
                writer.WriteAttributeString("LabelAngle", LabelAngle.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            // The alignments are written as their enum member names.
            writer.WriteAttributeString("LabelVerticalAlignment", LabelVerticalAlignment.ToString());
            writer.WriteAttributeString("LabelHorizontalAlignment", LabelHorizontalAlignment.ToString());
            if (RepeatEvery.HasValue)
            {
                writer.WriteAttributeString("RepeatEvery", RepeatEvery.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            if (RepeatUntil.HasValue)
            {
                writer.WriteAttributeString("RepeatUntil", RepeatUntil.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            if (BorderThickness.HasValue)
            {
                writer.WriteAttributeString("BorderThickness", BorderThickness.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            if (!BorderBrush.IsNullOrEmpty())
            {
                writer.WriteAttributeString("BorderBrush", BorderBrush);
            }
            writer.WriteEndElement();

        }
    }
}
