using System.Windows;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Only the root page is built; the string returned holds the runtime variable definition used
    /// for late rendering.
    /// </summary>
    internal interface Page
    {
        // build (only root) page
        // return runtime variable definition for late rendering (gsd)
        string Build(RuntimePage rtPage);
    }
}
