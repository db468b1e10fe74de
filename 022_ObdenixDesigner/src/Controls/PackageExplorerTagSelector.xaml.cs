/*
 * A WPF user control that offers a fixed set of colored tag choices, bound to itself, and reports
 * changes through OnTagChanged. The code-behind exposes the choices and a toggle command for the
 * markup to bind to. Each toggle raises the event with the whole collection, and ClearSelection
 * resets every choice.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for PackageExplorerTagSelector.xaml
    /// </summary>
    public partial class PackageExplorerTagSelector
    {
        public ObservableCollection<TagColorChoice> TagColorChoices { get; set; }

        public delegate void OnTagChangedHandler(ObservableCollection<TagColorChoice> tagColorChoices);
        public event OnTagChangedHandler OnTagChanged;

        public ICommand ToggleCommand { get; private set; }

        public PackageExplorerTagSelector()
        {
            InitializeComponent();
            // Each control instance gets its own fresh collection with every choice unselected, so
            // selection state is never shared between selectors.
            TagColorChoices = TagColorChoiceHelper.GetTagColorChoices();
            ToggleCommand = new Core.RelayCommand(ExecuteToggleCommand);
            // The control is its own data context, so markup bindings to TagColorChoices and
            // ToggleCommand resolve against this instance.
            DataContext = this;
        }

        /// <summary>
        /// Only clears the flags; each setter raises its own change notifications so fills turn
        /// transparent, but OnTagChanged is not raised.
        /// </summary>
        public void ClearSelection()
        {
            foreach (var tagColorChoice in TagColorChoices)
            {
                tagColorChoice.IsSelected = false;
            }
        }

        private void ExecuteToggleCommand(object parameter)
        {
            // The command parameter is ignored and subscribers receive the full collection, so
            // they must read IsSelected on each choice to learn the current state.
            OnTagChanged?.Invoke(TagColorChoices);
        }
    }
}
