// Stand-in for Syncfusion.Edit.WPF (Syncfusion's code edit control; paid licence, not served): a
// plain text box with the members the code and XAML use - lines, caret line and column, language
// settings. It highlights nothing. No licence logic.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Edit")]

namespace Syncfusion.Windows.Edit
{
    public enum Languages { Text, C, CSharp, VisualBasic, JScript, XML, XAML, HTML, SQL, PowerShell, Java, Custom }
    public enum EnterKeyBehavior { Space, MaintainIndent, Indent }

    /// <summary>A language definition for the custom language of an edit control.</summary>
    public class ProgrammingLanguage
    {
        public ProgrammingLanguage(EditControl control)
        {
        }

        public string Name { get; set; }
        public bool CaseSensitive { get; set; }
    }

    /// <summary>One line of an edit control; setting Text replaces that line in the control.</summary>
    public class EditLine(EditControl owner, int index)
    {
        public string Text
        {
            get => owner.GetLineText(index);
            set => owner.SetLineText(index, value);
        }
    }

    public class EditControl : TextBox
    {
        public Languages DocumentLanguage { get; set; }
        public ProgrammingLanguage CustomLanguage { get; set; }
        public EnterKeyBehavior EnterKeyBehavior { get; set; }
        public bool ShowLineNumber { get; set; }

        public IReadOnlyList<EditLine> Lines => Enumerable.Range(0, SplitLines().Length).Select(i => new EditLine(this, i)).ToList();

        /// <summary>1-based line of the caret.</summary>
        public int LineNumber => Text.Substring(0, Math.Min(CaretIndex, Text.Length)).Count(c => c == '\n') + 1;

        /// <summary>Column of the caret within its line.</summary>
        public int CursorIndex
        {
            get
            {
                var before = Text.Substring(0, Math.Min(CaretIndex, Text.Length));
                return before.Length - (before.LastIndexOf('\n') + 1);
            }
        }

        /// <summary>Selects from a column of one 1-based line to a column of another.</summary>
        public void SelectLines(int startLine, int endLine, int startColumn, int endColumn)
        {
            var start = LineStart(startLine - 1) + startColumn;
            var end = LineStart(endLine - 1) + endColumn;
            Select(Math.Clamp(start, 0, Text.Length), Math.Clamp(end - start, 0, Text.Length - Math.Clamp(start, 0, Text.Length)));
        }

        private string[] SplitLines() => (Text ?? string.Empty).Split('\n');

        private int LineStart(int index) => SplitLines().Take(Math.Max(0, index)).Sum(l => l.Length + 1);

        internal string GetLineText(int index) => SplitLines()[index].TrimEnd('\r');

        internal void SetLineText(int index, string value)
        {
            var lines = SplitLines();
            lines[index] = value + (lines[index].EndsWith('\r') ? "\r" : string.Empty);
            Text = string.Join("\n", lines);
        }
    }
}
