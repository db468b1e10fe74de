/*
 * Border subtype that adds no members or behavior beyond Border itself.
 */
using System.Windows.Controls;

namespace Obdenix.Controls.DataDebugger;

public class DataDebuggerTreeViewBackgroundBorder : Border
{
    public DataDebuggerTreeViewBackgroundBorder()
    {
    }
}
