namespace Obdenix.Designer.SyntaxEditor.Debugger;

using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

/// <summary>
/// Provides the tooltip of a breakpoint indicator set by the debugger: whether the breakpoint
/// is enabled.
/// </summary>
public class DebuggerBreakpointIndicatorTagContentProvider : IContentProvider
{
    private readonly TagVersionRange<BreakpointIndicatorTag> _tagVersionRange;

    public DebuggerBreakpointIndicatorTagContentProvider(TagVersionRange<BreakpointIndicatorTag> tagVersionRange)
    {
        _tagVersionRange = tagVersionRange;
    }

    public object GetContent()
    {
        return _tagVersionRange.Tag.IsEnabled ? "Breakpoint" : "Breakpoint (disabled)";
    }
}
