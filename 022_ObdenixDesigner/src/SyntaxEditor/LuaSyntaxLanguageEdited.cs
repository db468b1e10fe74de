/*
 * Extends the Lua language with several services: parse-error tagging with squiggle quick info, a
 * parser for outlining, a threaded parse dispatcher, "--" line commenting and highlighting of the
 * selected word.
 */
#region Using Directives

using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.Implementation;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Obdenix.Designer.SyntaxEditor.Generated;

#endregion

namespace Obdenix.Designer.SyntaxEditor
{
    public class LuaSyntaxLanguageEdited : LuaSyntaxLanguage
    {
        public LuaSyntaxLanguageEdited()
        {
            RegisterService(
                new CodeDocumentTaggerProvider<ParseErrorTagger>(typeof(ParseErrorTagger)));

            //Create improved one (with divider)
            RegisterService(new SquiggleTagQuickInfoProvider());

            //Register parser to support outlining
            this.RegisterParser(new SimpleParser());

            // Dispatcher is a static property, so this shared dispatcher now serves parsing for
            // all documents. Each new instance replaces the dispatcher set before it.
            AmbientParseRequestDispatcherProvider.Dispatcher = new ThreadedParseRequestDispatcher();

            //Register lua line commentter
            this.RegisterLineCommenter(new LineBasedLineCommenter()
            {
                StartDelimiter = "--"
            });

            //Register tagger for selected words highlighting
            RegisterService(new TextViewTaggerProvider<SelectedWordHighlightTagger>(typeof(SelectedWordHighlightTagger)));
        }
    }
}
