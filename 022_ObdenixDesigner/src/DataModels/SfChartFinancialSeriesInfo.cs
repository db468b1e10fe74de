using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Repräsentiert die Eigenschaften einer finanziellen Diagrammreihe.
    /// </summary>
    internal abstract class SfChartFinancialSeriesInfo : SfChartCartesianSeriesInfo
    {
        private string _openBindingPath;
        private string _highBindingPath;
        private string _lowBindingPath;
        private string _closeBindingPath;
        private string _bullFillColor;
        private string _bearFillColor;
        private SfChartFinancialSeriesInfoComparisonModes _comparisonMode;

        /// <summary>
        /// Ruft den Datenbindungsmerkmalsnamen für das Elementarpunkt eine<xref:Obdenix.Designer.Enums.PbSfChartShapes.Technical Indicator von <xref:Obdenix.Designer.Enums.PbSfChartShapes.Accumulation/Distribution ab.
        /// </summary>
        [CategoryAttribute("Gen")]
        [Display(Name = "SfChartFinancialSeriesInfo_OpenBindingPath", GroupName = "_General_General", Order = 2, ResourceType = typeof(Resources))]
        [Editor(typeof(ChartsYAxisListSourceEditor), typeof(ChartsYAxisListSourceEditor))]
        public string OpenBindingPath
        {
            get { return _openBindingPath; }
            set { SetProperty(value, ref _openBindingPath, "OpenBindingPath"); }
        }

        /// <summary>
        /// Ruft des Datenbindungsmerkmalsnamen für das Elementarpunkt vom hohen Wert von einem <xref:Obdenix.Designer.Enums.PbSfChartShapes.Technical Indicator von <xref:Obdenix.Designer.Enums.PbSfChartShapes.Accumulation/Distribution ab.
        /// </summary>
        [CategoryAttribute("Gen")]
        [Display(Name = "_General_HighBindingColumn", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
        [Editor(typeof(ChartsYAxisListSourceEditor), typeof(ChartsYAxisListSourceEditor))]
        public string HighBindingPath
        {
            get { return _highBindingPath; }
            set { SetProperty(value, ref _highBindingPath, "HighBindingPath"); }
        }

        /// <summary>
        /// Ruft der Datenbindungsmerkmalsnamen für das Elementarpunkt vom niedrigen Wert von einem <xref:Obdenix.Designer.Enums.PbSfChartShapes.Technical Indicator von <xref:Obdenix.Designer.Enums.PbSfChartShapes.Accumulation/Distribution ab.
        /// </summary>
        [CategoryAttribute("Gen")]
        [Display(Name = "_General_LowBindingColumn", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
        [Editor(typeof(ChartsYAxisListSourceEditor), typeof(ChartsYAxisListSourceEditor))]
        public string LowBindingPath
        {
            get { return _lowBindingPath; }
            set { SetProperty(value, ref _lowBindingPath, "LowBindingPath"); }
        }

        /// <summary>
        /// Ruft der Datenbindungsmerkmalsnamen für das Elementarpunkt vom schließende Wert von einem <xref:Obdenix.Designer.Enums.PbSfChartShapes.Technical Indicator von <xref:Obdenix.Designer.Enums.PbSfChartShapes.Accumulation/Distribution ab.
        /// </summary>
        [CategoryAttribute("Gen")]
        [Display(Name = "SfChartFinancialSeriesInfo_CloseBindingColumn", GroupName = "_General_General", Order = 5, ResourceType = typeof(Resources))]
        [Editor(typeof(ChartsYAxisListSourceEditor), typeof(ChartsYAxisListSourceEditor))]
        public string CloseBindingPath
        {
            get { return _closeBindingPath; }
            set { SetProperty(value, ref _closeBindingPath, "CloseBindingPath"); }
        }

        /// <summary>
        /// Ruft die Zeichenkette das Bündel Farbe für einen aggregierten Punkt abhängig von ihrer Wertentwicklung (positiv) ab.
        /// </summary>
        [CategoryAttribute("App")]
        [Display(Name = "SfChartFinancialSeriesInfo_BullFillColor", GroupName = "_General_Appearance", Order = 3, ResourceType = typeof(Resources))]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ProjectColor]
        public string BullFillColor
        {
            get { return _bullFillColor; }
            set { SetProperty(value, ref _bullFillColor, "BullFillColor"); }
        }

        /// <summary>
        /// Ruft die Zeichenkette das Bären Farbe für einen aggregierten Punkt abhängig von ihrer Wertentwicklung (negativ) ab.
        /// </summary>
        [CategoryAttribute("App")]
        [Display(Name = "SfChartFinancialSeriesInfo_BearFillColor", GroupName = "_General_Appearance", Order = 4, ResourceType = typeof(Resources))]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ProjectColor]
        public string BearFillColor
        {
            get { return _bearFillColor; }
            set { SetProperty(value, ref _bearFillColor, "BearFillColor"); }
        }

        /// <summary>
        /// Ruft der Vergleich Modus, der für <xref:Obdenix.Designer.Enums.PbSfChartShapes.OHLC Diagrammpunkte verwendet wird ab.
        /// </summary>
        [CategoryAttribute("App")]
        [Display(Name = "SfChartFinancialSeriesInfo_ComparisonMode", GroupName = "_General_Appearance", Order = 7, ResourceType = typeof(Resources))]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<SfChartFinancialSeriesInfoComparisonModes>))]
        public SfChartFinancialSeriesInfoComparisonModes ComparisonMode
        {
            get { return _comparisonMode; }
            set { SetProperty(value, ref _comparisonMode, "ComparisonMode"); }
        }

        /// <summary>
        /// Initialisiert einer neue Instanz der <xref:Obdenix.Designer.DataModels.SfChartFinancialSeriesInfo"/> Klasse.
        /// </summary>
        public SfChartFinancialSeriesInfo()
        {
            // ComparisonMode starts at None; binding paths and colors start as null until the user
            // picks them.
            ComparisonMode = SfChartFinancialSeriesInfoComparisonModes.None;
        }


        /// <summary>
        /// Copies all four binding paths, both colors and the comparison mode before the base
        /// copies the Cartesian settings; new properties must be added here to reach clones.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfChartFinancialSeriesInfo>(c =>
                {
                    c.OpenBindingPath = OpenBindingPath;
                    c.HighBindingPath = HighBindingPath;
                    c.LowBindingPath = LowBindingPath;
                    c.CloseBindingPath = CloseBindingPath;
                    c.BullFillColor = BullFillColor;
                    c.BearFillColor = BearFillColor;
                    c.ComparisonMode = ComparisonMode;
                }));
        }

        /// <summary>
        /// Validierung der Instanz in der Überschreibung aufrufen.
        /// </summary>
        /// <param name="messages">Lookup-Liste für Sammeln der gültigen Prüfinformation.</param>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Series index and display name come from the object context and are only used to fill
            // the placeholders of the error texts.
            var seriesIndex = ObjectContext.Get<int>("SeriesIndex");
            var displayName = ObjectContext.Get<string>("SeriesDisplayName");

            // Each of the four open/high/low/close columns is required; each empty or null path
            // adds its own error, so a series with none set reports four errors.
            if (OpenBindingPath.IsNullOrEmpty())
            {
                messages.AddError(ResourcesHelper.GetValue("SfChartFinancialSeriesInfo_OpenBindingColumnPropertyOfThe_0_Series_1_IsNotValid_",
                    seriesIndex, displayName));
            }

            if (HighBindingPath.IsNullOrEmpty())
            {
                messages.AddError(ResourcesHelper.GetValue("_General_HighBindingColumnPropertyOfThe_0_Series_1_IsNotValid_",
                   seriesIndex, displayName));
            }

            if (LowBindingPath.IsNullOrEmpty())
            {
                messages.AddError(ResourcesHelper.GetValue("_General_LowBindingColumnPropertyOfThe_0_Series_1_IsNotValid_",
                   seriesIndex, displayName));
            }

            if (CloseBindingPath.IsNullOrEmpty())
            {
                messages.AddError(ResourcesHelper.GetValue("SfChartFinancialSeriesInfo_CloseBindingColumnPropertyOfThe_0_Series_1_IsNotValid_",
                   seriesIndex, displayName));
            }
        }

        /// <summary>
        /// Ruft eine Liste von Eigenschaftsnamen, markiert für das Rendern an der Eigenschaft Grid ab.
        /// </summary>
        /// <param name="isDragging">Das Diagramm für die Entwurfszeit Design.</param>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var list = base.GetPropertiesForGrid(isDragging);

            //remove some less meaningful properties
            list.Remove("Label");
            list.Remove("LegendIcon");
            list.Remove("Stroke");

            list.Add("OpenBindingPath");
            list.Add("HighBindingPath");
            list.Add("LowBindingPath");
            list.Add("CloseBindingPath");
            list.Add("BullFillColor");
            list.Add("BearFillColor");
            list.Add("ComparisonMode");

            return list;

        }

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);

            // The four binding paths are written without a null check, unlike the colors; Validate
            // reports empty ones as errors.
            writer.WriteAttributeString("Open", OpenBindingPath);
            writer.WriteAttributeString("High", HighBindingPath);
            writer.WriteAttributeString("Low", LowBindingPath);
            writer.WriteAttributeString("Close", CloseBindingPath);
            // Empty colors write no attribute, so the chart falls back to its own bull and bear
            // colors.
            if (!BullFillColor.IsNullOrEmpty()) writer.WriteAttributeString("BullFillColor", BullFillColor);
            if (!BearFillColor.IsNullOrEmpty()) writer.WriteAttributeString("BearFillColor", BearFillColor);
            writer.WriteAttributeString("ComparisonMode", ComparisonMode.ToString());
        }
    }
}
