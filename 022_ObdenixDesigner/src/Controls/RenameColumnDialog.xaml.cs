/*
 * A modal dialog for entering a new column name, prefilled with the current one. DialogText holds
 * the edited value. The OK handler accepts it only after three checks pass in order, and it
 * reports the first failure in an error box.
 */
using System.ComponentModel;
using System.Windows;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    public partial class RenameColumnDialog : ObdenixWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// The new keyword hides an inherited PropertyChanged member. This event is the one that
        /// OnPropertyChanged raises for DialogText.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        private string _originalName;
        private string _dialogText;

        public string DialogText
        {
            get { return _dialogText; }
            set
            {
                _dialogText = value;
                OnPropertyChanged(nameof(DialogText));
            }
        }

        public RenameColumnDialog(string currentName)
        {
            InitializeComponent();
            _originalName = currentName;
            DialogText = currentName;
        }

        /// <summary>
        /// The checks run in a fixed order: empty first, then unchanged, then name validity. The
        /// unchanged check is an exact, case-sensitive match against the name passed to the
        /// constructor. Each failure returns before DialogResult is set.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            if (DialogText.IsNullOrEmpty())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("TextChangeDialog_CannotBeEmptyMessage"));
                return;
            }

            if (DialogText.Equals(_originalName))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("TextChangeDialog_NoChangesMessage"));
                return;
            }

            if (!DialogText.IsValidName())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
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
