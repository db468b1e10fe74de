using System.Collections.ObjectModel;
using System.Windows;
using Obdenix.Designer.Scripting;

namespace Obdenix.Designer
{
    /// <summary>
    /// The script editor as its script box and snippet list see it: the window it is shown in,
    /// whether the blocks editor is active, and the code snippets it offers.
    /// </summary>
    internal interface IScriptEditorControl
    {
        Window OwnerWindow { get; }

        bool IsBlocksEditorActivated { get; }

        ObservableCollection<SnippetNodeItem> GetCodeSnippetsCollection();

        void SetCodeSnippetsCollection(ObservableCollection<SnippetNodeItem> codeSnippetsCollection);
    }
}
