using System.Collections.Generic;

namespace Obdenix.Runtime
{
    /// <summary>
    /// A text whose script blocks were compiled ahead: FuncNames holds, in block order, the
    /// function that yields each block's value. With no functions the text is used as it is.
    /// </summary>
    public class PreparedText
    {
        public PreparedText(string text, List<string> funcNames = null)
        {
            Text = text;
            FuncNames = funcNames ?? new List<string>();
        }

        public string Text { get; }

        public List<string> FuncNames { get; }
    }
}
