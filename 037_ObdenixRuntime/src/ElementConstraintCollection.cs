/*
 * Allowed-string list for a string constraint; GetConstraintValues copies each entry's Value into
 * a new list, in order.
 */
using System.Collections.Generic;

namespace Obdenix.Runtime
{
    public class ElementConstraintCollection : DataCollection<StringConstraintValue>, ConstraintValue
    {
        public List<string> GetConstraintValues()
        {
            var list = new List<string>();

            foreach (var value in this)
            {
                list.Add(value.Value);
            }

            return list;
        }
    }
}
