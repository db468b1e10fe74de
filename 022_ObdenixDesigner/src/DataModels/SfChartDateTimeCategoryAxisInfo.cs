using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using Obdenix.Designer.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Definiert die Eigenschaften einer Kategorieachse für <xref:Obdenix.Designer.DataModels.SfChartInfo.DiagramByDateTimeCategoryAxis>.
    /// </summary>
    [DebuggerDisplay("Date/Time Category Axis")]
    [PbChartEditor(typeof(DateTimeCategoryAxisInfoEditor))]
    internal class SfChartDateTimeCategoryAxisInfo : SfChartCategoryAxisInfo
    {
        private bool _timeAxis;
        private string _inputFormat;
        private SfChartDateTimeCategoryAxisInfoUnitTypes _timeAxisUnit;
        private double _timeAxisInterval;

        /// <summary>
        /// Ruft einen Wert ab, das die Zeit-Ausrichtung bestimmt.
        /// </summary>
        [Display(Name = "_General_TimeAxis", Order = 0, ResourceType = typeof(Resources))]
        [Editor(typeof(TimeAxisPropertyEditor), typeof(TimeAxisPropertyEditor))]
        public bool TimeAxis
        {
            get { return _timeAxis; }
            set { SetProperty(value, ref _timeAxis, "TimeAxis"); }
        }

        /// <summary>
        /// Ruft die Zeichenfolge im Format wenn Sie die eingegebenen Punkte von einem <xref:Obdenix.Designer.DataModels.SfChartDateTimeCategoryAxisInfo.DiagramByDateTimeCategoryAxis> Diagramm analysieren ab.
        /// </summary>
        [Display(Name = "_General_InputFormat", Order = 1, ResourceType = typeof(Resources))]
        public string InputFormat
        {
            get { return _inputFormat; }
            set { SetProperty(value, ref _inputFormat, "InputFormat"); }
        }

        /// <summary>
        /// Ruft der Einheitentyp der <xref:Obdenix.Designer.Enums.PbSfChartDateTimeIntervals> für das Beschreiben der Intervalle zwischen zwei Punkten ab.
        /// </summary>
        [Display(Name = "_General_TimeAxisUnit", Order = 1, ResourceType = typeof(Resources))]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<SfChartDateTimeCategoryAxisInfoUnitTypes>))]
        public SfChartDateTimeCategoryAxisInfoUnitTypes TimeAxisUnit
        {
            get { return _timeAxisUnit; }
            set { SetProperty(value, ref _timeAxisUnit, "TimeAxisUnit"); }
        }

        /// <summary>
        /// Ruft die Schrittweite zwischen der <xref:Obdenix.Designer.Enums.PbSfChartDateTimeIntervals> Einheiten zwischen zwei um Datenpunkte ab.
        /// </summary>
        [Display(Name = "_General_TimeAxisInterval", Order = 1, ResourceType = typeof(Resources))]
        public double TimeAxisInterval
        {
            get { return _timeAxisInterval; }
            set { SetProperty(value, ref _timeAxisInterval, "TimeAxisInterval"); }
        }

        /// <summary>
        /// Initialisiert einer neue Instanz der <xref:Obdenix.Designer.DataModels.SfChartDateTimeCategoryAxisInfo"/> Klasse.
        /// </summary>
        public SfChartDateTimeCategoryAxisInfo()
        {
            // SetUnchanged at the end of the constructor marks these defaults as the unchanged
            // starting state.
            TimeAxis = false;
            InputFormat = "dd.MM.yyyy HH:mm";
            TimeAxisUnit = SfChartDateTimeCategoryAxisInfoUnitTypes.Auto;

            SetUnchanged();
        }

        /// <summary>
        /// Gibt eine leere Zeichenfolge zurück.
        /// </summary>
        public override string ToString() { return string.Empty; }

        /// <summary>
        /// Erstellt eine neue Instanz einer <xref:Obdenix.Designer.DataModels.SfChartDateTimeCategoryAxisInfo"/> die ohne Instanz-Vervielfältigung kopiert wurde.
        /// </summary>
        /// <remarks>
        ///   <para>
        /// Der zurückgegebenen Wert ist ein angeglichenes Exemplar der ursprünglichen. Sie kann bei Bedarf von der Kopiermethode aufgerufen werden, die wiederum den folgenden Aufruf an die <xref:Obdenix.Designer.DataModels.SfChartDateTimeCategoryAxisInfo.CloneOverride*"/> Methode leitet.
        ///   </para>
        /// </remarks>
        protected override object CloneOverride()
        {
            return new SfChartDateTimeCategoryAxisInfo();
        }

        /// <summary>
        /// Copies the four date/time settings, then lets the category-axis base copy the shared
        /// ones.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfChartDateTimeCategoryAxisInfo>(c =>
                {
                    c.TimeAxis = TimeAxis;
                    c.InputFormat = InputFormat;
                    c.TimeAxisUnit = TimeAxisUnit;
                    c.TimeAxisInterval = TimeAxisInterval;
                }));
        }

        protected override void WriteXmlAttributesForStartElement(System.Xml.XmlTextWriter writer)
        {
            // Interval attributes are written only for a time axis with an explicit unit; with
            // Auto, or when TimeAxis is off, the chart picks the spacing itself.
            base.WriteXmlAttributesForStartElement(writer);

            if (TimeAxis && TimeAxisUnit != SfChartDateTimeCategoryAxisInfoUnitTypes.Auto)
            {
                /// <summary>
                /// Ruft der Einheitentyp der <xref:Obdenix.Designer.Enums.PbSfChartDateTimeIntervals> für das Beschreiben der Intervalle zwischen zwei Punkten ab.
                /// </summary>
                writer.WriteAttributeString("IntervalType", TimeAxisUnit.ToString());

                /// <summary>
                /// Ruft die Schrittweite zwischen der <xref:Obdenix.Designer.Enums.PbSfChartDateTimeIntervals> Einheiten zwischen zwei um Datenpunkte ab.
                /// </summary>
                if (TimeAxisInterval > 0)
                    writer.WriteAttributeString("Interval", TimeAxisInterval.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The element name follows TimeAxis, so toggling it switches the markup between
        /// "SfChart:DateTimeAxis" and "SfChart:CategoryAxis".
        /// </summary>
        protected override string GetAxisElementName()
        {
            return "SfChart:" + GetAxisTypeName();
        }

        protected override string GetAxisTypeName()
        {
            return TimeAxis ? "DateTimeAxis" : "CategoryAxis";
        }
    }
}
