/*
 * Keeps the chart's series in order, checks that they can be shown together, and writes their
 * XAML. Cloning makes a new collection that holds a clone of each series. Validation does two
 * things. First it checks that all series share one orientation. Then it validates each series in
 * turn inside an ObjectContext scope that carries the series' 1-based position and display name,
 * which series validators such as SfChartXyDataSeriesInfo read back.
 */
using Obdenix.Designer.Core;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents a collection of objects derived from <see cref="SfChartSeriesInfo"/>.
    /// </summary>
    internal class SfChartSeriesInfoCollection : InfoObjectCollection<SfChartSeriesInfo>
    {
        /// <summary>
        /// Performs the actual cloning.
        /// </summary>
        /// <returns>A clone of the instance.</returns>
        protected override object CloneOverride()
        {
            var clone = new SfChartSeriesInfoCollection();
            foreach (var item in this)
            {
                clone.Add(item.Clone() as SfChartSeriesInfo);
            }
            return clone;
        }

        public override void Validate(ValidationResultCollection messages)
        {
            if (Count > 1)
            {
                // A series that implements ISfChartInitialTransposedType counts with its
                // IsTransposed flag inverted, an SfChartXyDataSeriesInfo counts with its flag as
                // it is, and any other series counts as false. For example, a first XY series with
                // IsTransposed false gives false, while a later interface series with IsTransposed
                // false gives true, so the two are reported as incompatible.
                var isFirstSeriesInitialTransposed = this[0] is ISfChartInitialTransposedType
                    ? !(this[0] as ISfChartInitialTransposedType).IsTransposed
                    : this[0] is SfChartXyDataSeriesInfo
                        ? (this[0] as SfChartXyDataSeriesInfo).IsTransposed
                        : false;
                // The check only runs with two or more series, so a single series never gets this
                // error. The loop stops at the first mismatch, so at most one error is added.
                var areIncompatible = false;
                foreach (var item in this)
                {
                    var isTransposed = item is ISfChartInitialTransposedType
                        ? !(item as ISfChartInitialTransposedType).IsTransposed
                        : item is SfChartXyDataSeriesInfo
                            ? (item as SfChartXyDataSeriesInfo).IsTransposed
                            : false;
                    // The first series is compared against itself as well, so it must come out
                    // equal to its own orientation for a mismatch to mean a later series.
                    if (isFirstSeriesInitialTransposed != isTransposed)
                    {
                        areIncompatible = true;
                        break;
                    }
                }
                if (areIncompatible)
                {
                    messages.AddError(ResourcesHelper.GetValue("SfChartSeriesInfoCollection_NotAllOfTheDefinedSeriesAreCompatibleWithEachOther_Especiall"));
                }
            }
            using (ObjectContext.BeginScope(false))
            {
                // The index is 1-based and set before each series validates, so error messages can
                // name the series' position, for example 2 for the second series.
                int seriesIndex = 1;
                foreach (var series in this)
                {
                    ObjectContext.Set("SeriesIndex", seriesIndex++);
                    ObjectContext.Set("SeriesDisplayName", series.GetDisplayName());
                    series.Validate(messages);
                }
            }
        }

        public void ToXaml(XmlTextWriter writer)
        {
            if (this.Count > 0)
            {
                // Each series writes its own element, in collection order. An empty collection
                // writes nothing.
                foreach (var item in this)
                {
                    item.ToXaml(writer);
                }
            }
        }
    }
}
