/*
 * Groups the items found at one coordinate value, keeping the raw value and its scaled form next
 * to a list of typed bounds. Contains and GetItems filter those items by one or more
 * BaselineItemTypes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Obdenix.Designer.UserControls
{
    [DebuggerDisplay("Value: {Value} - Items: {Items.Count}")]
    internal class Baseline
    {
        /// <summary>
        /// ScaledValue is fixed at construction; BaselineCollection.GetOrAdd passes value times
        /// contentScale.
        /// </summary>
        public double Value { get; }
        public double ScaledValue { get; }
        public List<BaselineItem> Items { get; }

        public Baseline(double value, double scaledValue)
        {
            this.Value = value;
            this.ScaledValue = scaledValue;
            this.Items = new List<BaselineItem>();
        }

        public void Add(Bounds bounds, BaselineItemTypes type)
        {
            this.Items.Add(new BaselineItem(bounds, type));
        }

        public bool Contains(params BaselineItemTypes[] types)
        {
            return this.GetItems(types).Length > 0;
        }

        public BaselineItem[] GetItems(params BaselineItemTypes[] types)
        {
            // A call with no types yields an empty array, so Contains() with no arguments is
            // always false.
            if (types.Length == 0)
            {
                return new BaselineItem[0];
            }
            return this.Items.Where(i => types.Contains(i.Type)).ToArray();
        }
    }
}
