using System;
using System.Collections.Generic;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// A list of pairs that takes the two values of a pair directly.
    /// </summary>
    public class TupleList<T1, T2> : List<Tuple<T1, T2>>
    {
        public void Add(T1 item1, T2 item2)
        {
            Add(new Tuple<T1, T2>(item1, item2));
        }
    }
}
