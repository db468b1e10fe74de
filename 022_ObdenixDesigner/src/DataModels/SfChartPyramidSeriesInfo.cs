/*
 * Holds the settings of a pyramid series. It adds a mode, starting at Surface, to the triangular
 * series settings, lists the mode in the property grid, copies it on clone, and always writes it
 * as the PyramidMode attribute of the series' start element.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Pyramid Series")]
    [AssociatedChartIcon("pb_chart_pyramid")]
    [PbChartEditor(typeof(SfChartPyramidSeriesEditor))]
    class SfChartPyramidSeriesInfo : SfChartTriangularSeriesInfo
    {
        #region Fields

        private SfChartPyramidSeriesInfoModes _mode;

        #endregion

        #region Public Properties

        /// <summary>
        /// ItemsSource has the Xceed property grid fill the mode choices from
        /// ControlInfoEnumItemsSource for SfChartPyramidSeriesInfoModes.
        /// </summary>
        [Display(
           Name = "_General_Mode",
           GroupName = "_General_General",
           ResourceType = typeof(Resources)
           )]
        [Category("Gen")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<SfChartPyramidSeriesInfoModes>))]
        public SfChartPyramidSeriesInfoModes Mode
        {
            get => _mode;
            set => SetProperty(value, ref _mode, "Mode");
        }

        #endregion

        #region Constructor

        public SfChartPyramidSeriesInfo()
        {
            // Surface is the starting mode, and it is assigned before SetUnchanged runs.
            Mode = SfChartPyramidSeriesInfoModes.Surface;
            SetUnchanged();
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartPyramidSeriesInfo();
        }

        /// <summary>
        /// Mode is set on the clone inside the lambda, and the base call then copies the inherited
        /// values.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfChartPyramidSeriesInfo>
                (
                    c =>
                    {
                        c.Mode = Mode;
                    }
                ));
        }

        #endregion

        #region Public APIs

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList properties = base.GetPropertiesForGrid(isDragging);

            properties.Add("Mode");

            return properties;
        }

        #endregion

        #region Internal Methods

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);
            // Written on every save, as the enum name, so a new series writes
            // PyramidMode="Surface".
            writer.WriteAttributeString("PyramidMode", Mode.ToString());
        }

        #endregion
    }
}
