/*
 * Holds a chart's striplines. It clones each one into a new collection, validates each with its
 * 1-based position in ObjectContext under "StripLineIndex", and writes each one's XAML element in
 * order.
 */
using Obdenix.Designer.Core;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents a collection of objects derived from <see cref="SfChartStripLineInfo"/>.
    /// </summary>
    internal class SfChartStripLineInfoCollection : InfoObjectCollection<SfChartStripLineInfo>
    {
        /// <summary>
        /// Performs the actual cloning.
        /// </summary>
        /// <returns>A clone of the instance.</returns>
        protected override object CloneOverride()
        {
            var clone = new SfChartStripLineInfoCollection();
            foreach (var item in this)
            {
                clone.Add(item.Clone() as SfChartStripLineInfo);
            }
            return clone;
        }

        public override void Validate(ValidationResultCollection messages)
        {
            // The index is set before each item validates, so messages can name the stripline's
            // position. The scope ends with the using block.
            using (ObjectContext.BeginScope(false))
            {
                int stripLineIndex = 1;
                foreach (var item in this)
                {
                    ObjectContext.Set("StripLineIndex", stripLineIndex++);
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
                    // An empty collection writes no elements.
                    item.ToXaml(writer);
                }
            }
        }
    }
}
