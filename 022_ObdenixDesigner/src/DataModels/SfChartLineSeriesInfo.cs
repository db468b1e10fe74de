/*
 * Holds the settings of a line series. The constructor sets a stroke thickness of 5 and applies
 * the line color through SfChartHelper, the same color is applied again once the object is
 * deserialized, and the Stroke entry is removed from the property grid.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Collections;
using System.Runtime.Serialization;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Line Series")]
    [AssociatedChartIcon("pb_chart_line")]
    [PbChartEditor(typeof(SfChartLineSeriesEditor))]
    class SfChartLineSeriesInfo : SfChartXyDataSeriesInfo, ISfChartDateTimeCategorySupport
    {
        #region Constructor

        public SfChartLineSeriesInfo()
        {
            StrokeThickness = 5;
            SfChartHelper.SetLineColor(this);
            SetUnchanged();
        }

        #endregion

        #region InternalMethods

        /// <summary>
        /// Runs after deserialization has filled the object, so series loaded from a stream get the
        /// helper's line color again.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            SfChartHelper.SetLineColor(this);
        }

        #endregion

        #region Public APIs

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList properties = base.GetPropertiesForGrid(isDragging);

            properties.Remove("Stroke");

            return properties;
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartLineSeriesInfo();
        }

        #endregion
    }
}
