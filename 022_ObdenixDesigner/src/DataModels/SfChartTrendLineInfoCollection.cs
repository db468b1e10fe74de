/*
 * Holds a chart's trend lines. Cloning is deep, one Clone per item. Validation sets a 1-based
 * "TrendLineIndex" in ObjectContext before each item validates. ToXaml writes each item's element
 * in order.
 */
using Obdenix.Designer.Core;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents a collection of objects derived from <see cref="SfChartTrendLineInfo"/>.
    /// </summary>
    public class SfChartTrendLineInfoCollection : InfoObjectCollection<SfChartTrendLineInfo>
    {
        /// <summary>
        /// Performs the actual cloning.
        /// </summary>
        /// <returns>A clone of the instance.</returns>
        protected override object CloneOverride()
        {
            var clone = new SfChartTrendLineInfoCollection();
            foreach (var item in this)
            {
                clone.Add(item.Clone() as SfChartTrendLineInfo);
            }
            return clone;
        }

        public override void Validate(ValidationResultCollection messages)
        {
            using (ObjectContext.BeginScope(false))
            {
                // Numbering starts at 1 and goes up by one per item, in collection order, inside
                // the scope opened above.
                int trendLineIndex = 1;
                foreach (var item in this)
                {
                    ObjectContext.Set("TrendLineIndex", trendLineIndex++);
                    item.Validate(messages);
                }
            }
        }

        public void ToXaml(XmlTextWriter writer)
        {
            if (this.Count > 0)
            {
                foreach (var item in this)
                {
                    // Nothing is written when the collection is empty.
                    item.ToXaml(writer);
                }
            }
        }
    }
}
