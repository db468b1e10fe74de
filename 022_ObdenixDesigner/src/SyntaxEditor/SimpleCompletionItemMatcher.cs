#region Using Directives

using System.Text.RegularExpressions;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

#endregion

namespace Obdenix.Designer.SyntaxEditor
{

    /// Implements a custom completion item matcher
    public class SimpleCompletionItemMatcher : RegexCompletionItemMatcherBase
    {
        /// <summary>
        /// Name that identifies this matcher.
        /// </summary>
        public override string Key
        {
            get { return "Custom"; }
        }
        /// Returns the regular expression used by the matcher to edit text in the completion item list.
        /// <param name="text">The text for which to get the regular expression.</param>
        /// <param name="captureMatches">Whether or not the regular express should include RegEx captures for the matched positions.</param>
        /// <returns>A regular expression.</returns>
        protected override Regex GetRegex(string text, bool captureMatches)
        {
            // Typed text must come right after a '.' or '_', ignoring case, so "col" matches
            // "text.color" or "bg_color" but not a leading "color". Escape makes the typed text
            // match literally.
            return new Regex(@"[\._](" + Regex.Escape(text) + ")", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
