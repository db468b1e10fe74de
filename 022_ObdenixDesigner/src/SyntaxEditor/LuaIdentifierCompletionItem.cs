#region Using Directives

using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

#endregion

namespace Obdenix.Designer.SyntaxEditor
{
    /// <summary>
    /// Completion item for Lua identifiers that passes text, image, description and auto-complete
    /// text to CompletionItem. The parameterless constructor leaves these to be set through
    /// properties.
    /// </summary>
    public class LuaIdentifierCompletionItem : CompletionItem
    {
        /// Initializes a new instance of the LuaIdentifierCompletionItem class.
        public LuaIdentifierCompletionItem()
        {
        }


        /// Initializes a new instance of the LuaIdentifierCompletionItem class.
        public LuaIdentifierCompletionItem(string text, IImageSourceProvider imageProvider, IContentProvider descriptionProvider)
            : base(text, imageProvider, descriptionProvider)
        {
        }


        /// Initializes a new instance of the LuaIdentifierCompletionItem class.
        public LuaIdentifierCompletionItem(string text, IImageSourceProvider imageProvider, IContentProvider descriptionProvider,
            string autoCompletePreText, string autoCompletePostText)
            : base(text, imageProvider, descriptionProvider, autoCompletePreText, autoCompletePostText)
        {
        }
    }
}
