using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using Obdenix.Designer.SyntaxEditor;
using Obdenix.Designer.SyntaxEditor.Debugger;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// The script debugger's breakpoints: a script's text set in the editor's document runs the Designer's parser, and
/// a breakpoint can be set on a line of code and not on a blank line (the Lua language's WPF colours stay out).
/// </summary>
public class BreakpointTests
{
    [Fact]
    public void Text_set_in_the_editor_is_parsed_and_takes_breakpoints_on_code_lines_only()
    {
        var language = new SyntaxLanguage("Lua");
        language.RegisterParser(new SimpleParser());
        var document = new EditorDocument { Language = language };

        document.SetText("x = 1\n\ny = 2\n");

        Assert.IsAssignableFrom<ILLParseData>(document.ParseData);
        Assert.True(DebuggerSyntaxEditorHelper.CanToggleBreakpoint(new TextSnapshotOffset(document.CurrentSnapshot, 0)));
        Assert.False(DebuggerSyntaxEditorHelper.CanToggleBreakpoint(new TextSnapshotOffset(document.CurrentSnapshot, document.CurrentSnapshot.Lines[1].StartOffset)));
    }
}
