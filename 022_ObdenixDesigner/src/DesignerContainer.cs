using System.Collections.ObjectModel;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    /// <summary>
    /// Holds the screen designer in the main window, with the components toolbar beside it: the
    /// toolbar lists the component definitions of the open package.
    /// </summary>
    public class DesignerContainer : ContentControl
    {
        /// <summary>
        /// The components the toolbar offers, in the package's order.
        /// </summary>
        public ObservableCollection<ComponentDefinitionInfo> Components { get; } = new();

        /// <summary>
        /// Reads the component definitions of the open package again, after one was created,
        /// renamed, deleted or restored by undo.
        /// </summary>
        public void RefreshComponentsToolbar()
        {
            Components.Clear();
            var definitions = ObdenixProject.Package?.ComponentDefinitions;
            if (definitions == null)
            {
                return;
            }

            foreach (ComponentDefinitionInfo definition in definitions)
            {
                Components.Add(definition);
            }
        }
    }
}
