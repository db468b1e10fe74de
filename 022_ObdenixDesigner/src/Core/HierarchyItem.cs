/*
 * The base tree node: a parent group and an untyped payload. Subclasses narrow the payload by
 * hiding Object with a typed property over the same storage.
 */
using System.Diagnostics;

namespace Obdenix.Designer.Core
{
    [DebuggerDisplay("Item {"+ nameof(Object) + "}")]
    public class HierarchyItem
    {
        #region Public Properties

        public HierarchyGroupItem Parent { get; set; }

        public object Object { get; set; }

        #endregion
    }
}
