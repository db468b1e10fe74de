/*
 * Stops code snippet shortcuts from being offered when the caret is at a token whose Id is in a
 * fixed list. In every other case it returns the range found by the base provider.
 */
#region Using Directives

using System.Collections.Generic;
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

#endregion

namespace Obdenix.Designer.SyntaxEditor
{
    public class CustomCodeSnippetProvider : CodeSnippetProvider
    {
        /// <summary>
        /// These token Ids are checked against reader.Token.Id. What each Id means is set by the
        /// language's token set.
        /// </summary>
        private readonly List<int> _forbiddenTokens;

        public CustomCodeSnippetProvider()
        {
            _forbiddenTokens = new List<int>()
            {
                67,
                66,
                65,
                64,
                63,
                62,
                2
            };
        }

        protected override TextSnapshotRange GetPossibleShortcutSnapshotRange(TextSnapshotOffset snapshotOffset)
        {
            TextSnapshotRange range = base.GetPossibleShortcutSnapshotRange(snapshotOffset);
            if (range.IsZeroLength == false)
            {
                ITextSnapshotReader reader = range.Snapshot.GetReader(snapshotOffset.Offset);
                // When the token at the offset has no key, the reader steps back so that the token
                // before it is checked.
                if (reader.Token.Key == null)
                {
                    reader.GoToPreviousToken();
                }

                if (_forbiddenTokens.Contains(reader.Token.Id))
                {
                    // Deleted is returned in place of a real range, so no shortcut text is matched
                    // at this position.
                    return TextSnapshotRange.Deleted;
                }
            }

            // The base provider is called a second time with the same offset instead of returning
            // range.
            return base.GetPossibleShortcutSnapshotRange(snapshotOffset);
        }
    }
}
