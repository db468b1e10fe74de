/*
 * A list of Baseline entries looked up by exact Value equality; GetOrAdd creates missing entries,
 * so values added through it appear once.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.UserControls
{
    internal class BaselineCollection : List<Baseline>
    {
        /// <summary>
        /// Returns null when no entry has exactly this value.
        /// </summary>
        public Baseline this[double value] => this.FirstOrDefault(i => i.Value == value);

        public BaselineCollection(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// contentScale is used only when a new Baseline is created: value 10 with scale 2 stores
        /// 20, and a later call with scale 3 still returns that entry with 20.
        /// </summary>
        public Baseline GetOrAdd(double value, double contentScale)
        {
            var result = this.FirstOrDefault(i => i.Value == value);
            if (result == null)
            {
                this.Add(result = new Baseline(value, value * contentScale));
            }
            return result;
        }

        /// <summary>
        /// Leaves baseline unchanged when no entry matches.
        /// </summary>
        public void SetIfContains(double value, ref Baseline baseline)
        {
            var result = this.FirstOrDefault(i => i.Value == value);
            if (result != null)
            {
                baseline = result;
            }
        }
    }
}
