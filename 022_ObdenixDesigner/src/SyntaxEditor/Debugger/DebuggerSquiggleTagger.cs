/*
 * Supplies the editor's squiggle tags during a debug run. While DebuggerContext reports a runtime
 * exception, a single squiggle marks that exception's character span on its line. The span is
 * built once and cached in a field until the context's exception is cleared. A static constructor
 * registers highlighting styles for warnings and for enabled breakpoints.
 */
namespace Obdenix.Designer.SyntaxEditor.Debugger;

using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

public class DebuggerSquiggleTagger : TaggerBase<ISquiggleTag>
{
    /// <summary>
    /// Holds the exception squiggle, built against the snapshot current at creation time and reused
    /// for later requests until the context's exception becomes null.
    /// </summary>
    private TagSnapshotRange<ISquiggleTag> _exceptionTagSnapshotRange;

    static DebuggerSquiggleTagger()
    {
        // Runs once for the type, so these ambient style registrations are in place before the
        // first tagger is constructed.
        AmbientHighlightingStyleRegistry.Instance.Register(ClassificationTypes.Warning, new HighlightingStyle(Brushes.Red.Color));
        ClassificationType BreakpointEnabledType = new ClassificationType("BreakpointEnabled");
        HighlightingStyle DatapointBreakpointEnabledStyle = new HighlightingStyle();
        DatapointBreakpointEnabledStyle.Background = ((SolidColorBrush)new BrushConverter().ConvertFrom("#5394BF")).Color;
        AmbientHighlightingStyleRegistry.Instance.Register(BreakpointEnabledType, DatapointBreakpointEnabledStyle);
    }

    public DebuggerSquiggleTagger(ICodeDocument document) : base("ActiproPatternBasedSquiggle", null, document, true)
    {
    }

    public override IEnumerable<TagSnapshotRange<ISquiggleTag>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
    {
        // Outside a debug run, no tags are produced at all.
        if (DebuggerContext.Current.IsDebugProcess == false)
            return null;

        if (DebuggerContext.Current.RuntimeException == null)
            _exceptionTagSnapshotRange = null;

        // Exception-Markierung
        if (_exceptionTagSnapshotRange == null && DebuggerContext.Current.RuntimeException != null)
        {
            DebuggerScriptRuntimeExceptionAction exceptionAction = DebuggerContext.Current.RuntimeException;
            // LineIndex selects the line, and FromChar and ToChar are offsets from that line's
            // start. For example, a line starting at offset 120 with FromChar 4 and ToChar 9 gives
            // the range 124–129.
            TextSnapshotRange exceptionTargetLine = Document.CurrentSnapshot.Lines[exceptionAction.LineIndex].SnapshotRange;
            TextSnapshotRange exceptionTargetRange = new(exceptionTargetLine.Snapshot, exceptionTargetLine.StartOffset + exceptionAction.FromChar, exceptionTargetLine.StartOffset + exceptionAction.ToChar);
            _exceptionTagSnapshotRange = new TagSnapshotRange<ISquiggleTag>(exceptionTargetRange, new SquiggleTag() { ClassificationType = ClassificationTypes.SyntaxError });
            return new List<TagSnapshotRange<ISquiggleTag>> { _exceptionTagSnapshotRange };
        }
        else
        {
            // Once cached, the same single tag is returned for every request, regardless of which
            // ranges were asked for.
            if (_exceptionTagSnapshotRange != null)
                return new List<TagSnapshotRange<ISquiggleTag>> { _exceptionTagSnapshotRange };
            else
                return new List<TagSnapshotRange<ISquiggleTag>> { };
        }
    }
}
