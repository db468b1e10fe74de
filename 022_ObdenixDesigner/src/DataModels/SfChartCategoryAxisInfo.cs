using System.Diagnostics;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Definiert die Eigenschaften einer Kategorieachse für <xref:Obdenix.Designer.DataModels.SfChartInfo"/>.
    /// </summary>
    [DebuggerDisplay("Category Axis")]
    [PbChartEditor(typeof(CategoryAxisInfoEditor))]
    internal class SfChartCategoryAxisInfo : SfChartAxisInfo
    {
        /// <summary>
        /// Initialisiert einer neue Instanz der <xref:Obdenix.Designer.DataModels.SfChartCategoryAxisInfo"/> Klasse.
        /// </summary>
        public SfChartCategoryAxisInfo() { SetUnchanged(); }

        /// <summary>
        /// Gibt eine leere Zeichenfolge zurück.
        /// </summary>
        public override string ToString() { return string.Empty; }

        /// <summary>
        /// Erstellt eine neue Instanz einer <xref:Obdenix.Designer.DataModels.SfChartCategoryAxisInfo"/> die ohne Instanz-Vervielfältigung kopiert wurde.
        /// </summary>
        /// <remarks>
        ///   <para>
        /// Der zurückgegebenen Wert ist ein angeglichenes Exemplar der ursprünglichen. Sie kann bei Bedarf von der Kopiermethode aufgerufen werden, die wiederum den folgenden Aufruf an die <xref:Obdenix.Designer.DataModels.SfChartCategoryAxisInfo.CloneOverride*"/> Methode leitet.
        ///   </para>
        /// </remarks>
        protected override object CloneOverride()
        {
            // Returns a bare instance; the base clone flow is expected to copy the settings onto
            // it through CloneProperties, so no values are set here.
            return new SfChartCategoryAxisInfo();
        }

        /// <summary>
        /// Konvertiert diese <xref:Obdenix.Designer.DataModels.SfChartCategoryAxisInfo"/> eine <xref:Obdenix.Designer.DataModels.SfChartDateTimeCategoryAxisInfo"/> Objekt.
        /// </summary>
        /// <returns>
        /// Das resultierende <xref:Obdenix.Designer.DataModels.SfChartDateTimeCategoryAxisInfo"/> Objekt.
        /// </returns>
        public SfChartDateTimeCategoryAxisInfo CloneToDateTimeCategoryAxis()
        {
            // Copies the shared category-axis settings onto a new date/time axis, so the
            // date/time-only settings keep their constructor defaults (TimeAxis off, input format
            // "dd.MM.yyyy HH:mm", unit Auto).
            return CloneProperties(new SfChartDateTimeCategoryAxisInfo()) as SfChartDateTimeCategoryAxisInfo;
        }
    }
}
