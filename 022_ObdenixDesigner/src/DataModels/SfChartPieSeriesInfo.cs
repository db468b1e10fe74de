/*
 * Holds the settings of a pie series and writes an optional PieCoefficient attribute after the
 * base attributes of its start element.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Pie Series")]
    [AssociatedChartIcon("pb_chart_pie")]
    [PbChartEditor(typeof(SfChartPieSeriesEditor))]
    class SfChartPieSeriesInfo : SfChartCircularSeriesInfo, ISfChartCircularSeriesType
    {
        #region Constructor

        public SfChartPieSeriesInfo()
        {
            SetUnchanged();
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartPieSeriesInfo();
        }

        #endregion

        #region Internal Methods

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);
            // A null Coefficient writes nothing. Otherwise the value passes through
            // SfChartHelper.AdjustCoefficientValue, and the adjusted number, not the stored one,
            // is written in the invariant culture.
            if (Coefficient != null)
            {
                var modifierValue = SfChartHelper.AdjustCoefficientValue((double)Coefficient);
                writer.WriteAttributeString("PieCoefficient", modifierValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        #endregion
    }
}
