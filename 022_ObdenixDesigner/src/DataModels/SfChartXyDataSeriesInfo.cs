/*
 * Adds a Y value binding path to cartesian series whose points come from X and Y values. The path
 * is required: validation reports an error when it is empty. The check reads the series' position
 * and name from ObjectContext, which the series collection sets before each series validates.
 * Setting the path also sets Label, so cloning and grid edits keep the two the same.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents the definition of a series whose points are placed on the 
    /// cartesian axes according to their X and Y values.
    /// </summary>
    public abstract class SfChartXyDataSeriesInfo : SfChartCartesianSeriesInfo
    {
        private string _yBindingPath;

        /// <summary>
        /// Binding path of the YValue.
        /// </summary>
        [Display(Name = "_General_YAxis", GroupName = "_General_General", Order = 2, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [Editor(typeof(ChartsYAxisListSourceEditor), typeof(ChartsYAxisListSourceEditor))]
        public string YBindingPath
        {
            get { return _yBindingPath; }
            set
            {
                // Label is overwritten with the same value on every assignment, including the one
                // made while cloning. A Label set before YBindingPath is lost.
                SetProperty(value, ref _yBindingPath);
                Label = value;
            }
        }

        /// <summary>
        /// Performs the property cloning.
        /// </summary>
        /// <param name="clone">The clone.</param>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfChartXyDataSeriesInfo>(c =>
            {
                c.YBindingPath = YBindingPath;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
            // These keys are set by SfChartSeriesInfoCollection.Validate just before it calls this
            // method. They fill the two placeholders of the error message, for example position 2
            // with that series' display name.
            var seriesIndex = ObjectContext.Get<int>("SeriesIndex");
            var seriesDisplayName = ObjectContext.Get<string>("SeriesDisplayName");
            if (YBindingPath.IsNullOrEmpty())
            {
                messages.AddError(ResourcesHelper.GetValue("SfChartXyDataSeriesInfo_YAxis_0_OfTheSeries_1_IsNotValid_", seriesIndex, seriesDisplayName));
            }
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var list = base.GetPropertiesForGrid(isDragging);
            // YBindingPath is appended after the base properties, so it shows after them in the
            // list.
            list.Add("YBindingPath");
            return list;
        }

        protected override void WriteXmlAttributesForStartElement(System.Xml.XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);
            // Unlike the optional attributes in the other series types, YBindingPath is written on
            // every call, after the base attributes.
            writer.WriteAttributeString("YBindingPath", YBindingPath);
        }
    }
}
