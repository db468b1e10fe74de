using System.Windows;
using System.Windows.Interop;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    /// <summary>
    /// Asks, before the open package is closed, whether its changes are saved: Save, Don't save or
    /// Cancel. The choice is in <see cref="DialogState"/>; the dialog result is true for Save and
    /// Don't save.
    /// </summary>
    public partial class CloseApplicationDialog
    {
        public enum State
        {
            Cancel,
            Save,
            DontSave
        }

        /// <summary>
        /// The user's choice; Cancel until a button is pressed, so closing the window cancels.
        /// </summary>
        public State DialogState { get; private set; } = State.Cancel;

        public CloseApplicationDialog()
        {
            InitializeComponent();

            Title = ResourcesHelper.GetValue("_General_ObdenixDesigner");
            MessageTextBlock.Text = ResourcesHelper.GetValue("_General_DoYouWantToSaveYourChanges_");
            SaveButton.Content = ResourcesHelper.GetValue("_General_Save");
            DontSaveButton.Content = ResourcesHelper.GetValue("_General_Don_tSave");
            CancelButton.Content = ResourcesHelper.GetValue("_General_Cancel");
        }

        private void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            Close(State.Save, true);
        }

        private void OnDontSaveButtonClick(object sender, RoutedEventArgs e)
        {
            Close(State.DontSave, true);
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close(State.Cancel, false);
        }

        private void Close(State state, bool result)
        {
            DialogState = state;
            // A dialog opened with Show (not ShowDialog) takes no DialogResult and is only closed.
            if (ComponentDispatcher.IsThreadModal)
            {
                DialogResult = result;
            }
            else
            {
                Close();
            }
        }
    }
}
