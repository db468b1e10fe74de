using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Legt die Eigenschaften fest, die zum Definieren einer Reihe für einen baumklumischen Diagrammtyp mit dem <xref:Obdenix.Designer.DataModels.SfChartInfo"/>.
    /// </summary>
    internal abstract class SfChartCircularSeriesInfo : SfChartAccumulationSeriesInfo
    {
        private double? _coefficient;
        private double? _startAngle;
        private double? _endAngle;
        private double? _explodeRadius;
        private bool _enableSmartLabels;
        private SfChartCircularSeriesInfoConnectorModes _connectorType;
        private SfChartCircularSeriesInfoLabelPositions _labelPosition;

        /// <summary>
        /// Das Koeffizientenmerkmal bestimmt die Breite des kreisförmigen Diagrammsegments.
        /// </summary>
        [CategoryAttribute("Gen")]
        [Display(Name = "SfChartCircularSeriesInfo_BarWidth", GroupName = "_General_General", ResourceType = typeof(Resources))]
        [Editor(typeof(OneToTenDoubleUpDownEditor), typeof(OneToTenDoubleUpDownEditor))]
        public double? Coefficient
        {
            get { return _coefficient; }
            set { SetProperty(value, ref _coefficient, "Coefficient"); }
        }

        /// <summary>
        /// Ruft den Winkelbetrag das kartesische oder polare Koordinatensystem Starting dreht ab. Der Wert der <xref:Obdenix.Designer.DataModels.SfChartCircularSeriesInfo.StartAngle *"/> Eigenschaft ist im Gradmaß definiert und erstreckt sich von 0 bis 360 was eine tatsächliche Drehung von ---- bedeutet. Standardmäßig ist dieses Mitglied legt fest, -90 und die Drehung es auf 45 Grad kann durch 135 eingestellt werden.
        /// </summary>
        [CategoryAttribute("Gen")]
        [Display(Name = "SfChartCircularSeriesInfo_StartAngle", GroupName = "_General_General", Order = 31, ResourceType = typeof(Resources))]
        [ShowInGrid(false)]
        public double? StartAngle
        {
            get { return _startAngle; }
            set { SetProperty(value, ref _startAngle, "StartAngle"); }
        }

        /// <summary>
        /// Ruft den Winkelbetrag das kartesische oder polare Koordinatensystem enden abdreht. Der Wert der <xref:Obdenix.Designer.DataModels.SfChartCircularSeriesInfo.EndAngle *"/> Eigenschaft ist im Gradmaß definiert und erstreckt sich von 0 bis 360 was eine tatsächliche Drehung von 0 bedeutet. Standardmäßig ist dieses Mitglied legt fest, 270 und die Drehung es auf 0 Grad kann durch 90 eingestellt werden.
        /// </summary>
        [CategoryAttribute("Gen")]
        [Display(Name = "SfChartCircularSeriesInfo_EndAngle", GroupName = "_General_General", Order = 32, ResourceType = typeof(Resources))]
        [ShowInGrid(false)]
        public double? EndAngle
        {
            get { return _endAngle; }
            set { SetProperty(value, ref _endAngle, "EndAngle"); }
        }

        /// <summary>
        /// Ruft den Radius des herausgezogenen Segments als Prozentsatz der Größe der Darstellungsfläche des Diagramms ab.
        /// </summary>
        [CategoryAttribute("Gen")]
        [Display(Name = "SfChartCircularSeriesInfo_ExplodeRadius", GroupName = "_General_General", Order = 2, ResourceType = typeof(Resources))]
        public double? ExplodeRadius
        {
            get { return _explodeRadius; }
            set { SetProperty(value, ref _explodeRadius, "ExplodeRadius"); }
        }

        /// <summary>
        /// Ruft ein Wert ab, ob Smartbeschriftungen Datenbeschriftungen in einem kreisförmigen Diagramm vermeiden.
        /// </summary>
        [CategoryAttribute("App")]
        [Display(Name = "SfChartCircularSeriesInfo_EnableSmartLabels", GroupName = "_General_Appearance", Order = 0, ResourceType = typeof(Resources))]
        [ShowInGrid(false)]
        public bool EnableSmartLabels
        {
            get { return _enableSmartLabels; }
            set { SetProperty(value, ref _enableSmartLabels, "EnableSmartLabels"); }
        }

        /// <summary>
        /// Ruft der Typ des Connectors, der für Bezeichnungspositionen von <xref:Obdenix.Designer.Enums.PbSfChartShapes.Circle>, <xref:Obdenix.Designer.Enums.PbSfChartShapes.Cone>, <xref:Obdenix.Designer.Enums.PbSfChartDiagramTypes.Pyramid>, und <xref:Obdenix.Designer.Enums.PbSfChartShapes.Funnel> gezeichnet werden ab.
        /// </summary>
        [CategoryAttribute("App")]
        [Display(Name = "SfChartCircularSeriesInfo_ConnectorMode", GroupName = "_General_Appearance", Order = 1, ResourceType = typeof(Resources))]
        [ShowInGrid(false)]
        public SfChartCircularSeriesInfoConnectorModes ConnectorType
        {
            get { return _connectorType; }
            set { SetProperty(value, ref _connectorType, "ConnectorType"); }
        }

        /// <summary>
        /// Ruft der Positionstyp von den Dateneinheitenbezeichnungen von einem <xref:Obdenix.Designer.Enums.PbSfChartShapes.Circle>, <xref:Obdenix.Designer.Enums.PbSfChartDiagramTypes.Pyramid> oder ein <xref:Obdenix.Designer.Enums.PbSfChartShapes.Funnel> abgeschrägtes Diagramm ab.
        /// </summary>
        [CategoryAttribute("App")]
        [Display(Name = "_General_LabelPosition", GroupName = "_General_Appearance", Order = 2, ResourceType = typeof(Resources))]
        public SfChartCircularSeriesInfoLabelPositions LabelPosition
        {
            get { return _labelPosition; }
            set { SetProperty(value, ref _labelPosition, "LabelPosition"); }
        }

        /// <summary>
        /// Initialisiert einer neue Instanz der <xref:Obdenix.Designer.DataModels.SfChartCircularSeriesInfo"/> Klasse.
        /// </summary>
        public SfChartCircularSeriesInfo()
        {
            EnableSmartLabels = true;
            ConnectorType = SfChartCircularSeriesInfoConnectorModes.Line;
            LabelPosition = SfChartCircularSeriesInfoLabelPositions.Outside;
            Coefficient = 8;
            StartAngle = -90;
            EndAngle = 270;
        }

        /// <summary>
        /// Runs before the stored values are read, so the checks below see the values present at
        /// that moment, not the ones coming from the saved project.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            // The two angles are reset only as a pair; if either one has a value, both are left as
            // they are.
            if (!StartAngle.HasValue && !EndAngle.HasValue)
            {
                StartAngle = -90;
                EndAngle = 270;
            }

            // A stored coefficient is converted to the current scale through the helper; a missing
            // one gets the same default of 8 as the constructor.
            if (Coefficient.HasValue)
            {
                //older versions always have Coefficient value = 7
                Coefficient = SfChartHelper.AdjustCoefficientValueToNewValue(Coefficient.Value);
            }
            else
            {
                Coefficient = 8;
            }

            //older versions didn't have neither a proper value assigned to those properties 
            //parse from XML nor Smart Layout lable positions set
            //those properties have to be assigned certain values
            if (!EnableSmartLabels)
            {
                EnableSmartLabels = true;
            }
            if (ConnectorType != SfChartCircularSeriesInfoConnectorModes.Line)
            {
                ConnectorType = SfChartCircularSeriesInfoConnectorModes.Line;
            }
        }

        /// <summary>
        /// Copies every circular setting onto the clone before handing it to the base class, which
        /// copies the inherited settings; a property added to this class must also be added here or
        /// clones will lose it.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfChartCircularSeriesInfo>(c =>
               {
                   c.Coefficient = Coefficient;
                   c.StartAngle = StartAngle;
                   c.EndAngle = EndAngle;
                   c.ExplodeRadius = ExplodeRadius;
                   c.EnableSmartLabels = EnableSmartLabels;
                   c.ConnectorType = ConnectorType;
                   c.LabelPosition = LabelPosition;
               }));
        }

        /// <summary>
        /// Validierung der Instanz in der Überschreibung aufrufen.
        /// </summary>
        /// <param name="messages">Lookup-Liste für Sammeln der gültigen Prüfinformation.</param>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
        }

        /// <summary>
        /// Ruft eine Liste von Eigenschaftsnamen, markiert für das Rendern an der Eigenschaft Grid ab.
        /// </summary>
        /// <param name="isDragging">Das Diagramm für die Entwurfszeit Design.</param>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var list = base.GetPropertiesForGrid(isDragging);

            // Label and LegendIcon are hidden for circular series while the remaining inherited
            // grid entries stay.
            list.Remove("Label");
            list.Remove("LegendIcon");

            // The order of these names is the order added to the grid list; StartAngle, EndAngle,
            // EnableSmartLabels and ConnectorType are also marked ShowInGrid(false).
            list.Add("Coefficient");
            list.Add("StartAngle");
            list.Add("EndAngle");
            list.Add("ExplodeRadius");
            list.Add("EnableSmartLabels");
            list.Add("ConnectorType");
            list.Add("LabelPosition");

            return list;
        }

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            // The base attributes are written first, so these follow them on the same start
            // element.
            base.WriteXmlAttributesForStartElement(writer);

            /// <summary>
            /// Ruft ein Wert ab, ob Smartbeschriftungen Datenbeschriftungen in einem kreisförmigen Diagramm vermeiden.
            /// </summary>
            writer.WriteAttributeString("EnableSmartLabels", EnableSmartLabels.ToString());
            /// <summary>
            /// Ruft der Typ des Connectors, der für Bezeichnungspositionen von <xref:Obdenix.Designer.Enums.PbSfChartShapes.Circle>, <xref:Obdenix.Designer.Enums.PbSfChartShapes.Cone>, <xref:Obdenix.Designer.Enums.PbSfChartDiagramTypes.Pyramid>, und <xref:Obdenix.Designer.Enums.PbSfChartShapes.Funnel> gezeichnet werden ab.
            /// </summary>
            writer.WriteAttributeString("ConnectorType", this.ConnectorType.ToString());
            /// <summary>
            /// Ruft der Positionstyp von den Dateneinheitenbezeichnungen von einem <xref:Obdenix.Designer.Enums.PbSfChartShapes.Circle>, <xref:Obdenix.Designer.Enums.PbSfChartDiagramTypes.Pyramid> oder ein <xref:Obdenix.Designer.Enums.PbSfChartShapes.Funnel> abgeschrägtes Diagramm ab.
            /// </summary>
            writer.WriteAttributeString("LabelPosition", this.LabelPosition.ToString());

            // Numeric values use the invariant culture, so a decimal such as 2.5 is written with a
            // dot whatever the user's locale; a null angle or radius writes no attribute, leaving
            // the chart default in place.
            if (StartAngle.HasValue)
                /// <summary>
                /// Ruft den Winkelbetrag das kartesische oder polare Koordinatensystem Starting dreht ab. Der Wert der <xref:Obdenix.Designer.DataModels.SfChartCircularSeriesInfo.StartAngle *"/> Eigenschaft ist im Gradmaß definiert und erstreckt sich von 0 bis 360 was eine tatsächliche Drehung von ---- bedeutet. Standardmäßig ist dieses Mitglied legt fest, -90 und die Drehung es auf 45 Grad kann durch 135 eingestellt werden.
                /// </summary>
                writer.WriteAttributeString("StartAngle", StartAngle.Value.ToString(CultureInfo.InvariantCulture));
            if (EndAngle.HasValue)
                /// <summary>
                /// Ruft den Winkelbetrag das kartesische oder polare Koordinatensystem enden abdreht. Der Wert der <xref:Obdenix.Designer.DataModels.SfChartCircularSeriesInfo.EndAngle *"/> Eigenschaft ist im Gradmaß definiert und erstreckt sich von 0 bis 360 was eine tatsächliche Drehung von 0 bedeutet. Standardmäßig ist dieses Mitglied legt fest, 270 und die Drehung es auf 0 Grad kann durch 90 eingestellt werden.
                /// </summary>
                writer.WriteAttributeString("EndAngle", EndAngle.Value.ToString(CultureInfo.InvariantCulture));
            if (ExplodeRadius.HasValue)
                /// <summary>
                /// Ruft den Radius des herausgezogenen Segments als Prozentsatz der Größe der Darstellungsfläche des Diagramms ab.
                /// </summary>
                writer.WriteAttributeString("ExplodeRadius", ExplodeRadius.Value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
