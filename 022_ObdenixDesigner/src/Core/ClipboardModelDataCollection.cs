using System.Collections.ObjectModel;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Ordered set of clipboard entries copied together.
    /// </summary>
    internal class ClipboardModelDataCollection : Collection<ClipboardModelData>
    {
    }
}
