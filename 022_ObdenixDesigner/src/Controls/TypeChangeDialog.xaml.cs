/*
 * A modal dialog for picking a new column type, prefilled with the current one. The OK handler
 * accepts only a value that differs from the starting type. Otherwise it shows an error and
 * returns without setting DialogResult.
 */
using System.ComponentModel;
using System.Windows;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    public partial class TypeChangeDialog : ObdenixWindow, INotifyPropertyChanged
    {
        public new event PropertyChangedEventHandler PropertyChanged;

        private string _originalType;
        private string _dialogType;

        public string DialogType
        {
            get { return _dialogType; }
            set
            {
                _dialogType = value;
                OnPropertyChanged(nameof(DialogType));
            }
        }

        public TypeChangeDialog(string currentType)
        {
            InitializeComponent();

            // "Double" is mapped to "Number" before it is stored as both the original and the
            // shown value. So for a Double column, choosing Number counts as no change.
            if (currentType == "Double")
            {
                currentType = "Number";
            }

            _originalType = currentType;
            DialogType = currentType;
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            if (DialogType.Equals(_originalType))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("TypeChangeDialog_NoChangesMessage"));
                return;
            }

            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
