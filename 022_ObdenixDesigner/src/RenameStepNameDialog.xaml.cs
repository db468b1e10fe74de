/*
 * Asks for a new step name and exposes it as NewStepName with change notification, so the text box
 * binding and the caller share one value. OK refuses an empty name and returns focus to the text
 * box.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    public partial class RenameStepNameDialog : INotifyPropertyChanged
    {
        private string _newStepName;

        public string NewStepName
        {
            get => _newStepName;
            set
            {
                _newStepName = value;
                OnPropertyChanged(nameof(NewStepName));
            }
        }

        public RenameStepNameDialog()
        {
            InitializeComponent();
        }

        internal RenameStepNameDialog(string stepName) : this()
        {
            // Goes through the property rather than the field so that the change is announced to
            // bindings.
            NewStepName = stepName;
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Stays open on a missing name; the caller reads NewStepName only after a true
                // DialogResult.
                if (NewStepName.IsNullOrEmpty())
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("RenameStepNameDialog_StepNameCannotBeNull"));
                    NameTextBox.Focus();
                    return;
                }

                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() => { DialogResult = false; });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
