using System;
using System.Windows;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    /// <summary>
    /// Asks for a new name. OK accepts only a name that the <see cref="ValidateName"/> handlers
    /// let pass; the accepted name is in <see cref="Value"/>.
    /// </summary>
    public partial class EditNameDialog
    {
        /// <summary>
        /// Carries the entered name; a handler sets <see cref="Valid"/> to false to refuse it.
        /// </summary>
        public class ValidateNameEventArgs : EventArgs
        {
            public ValidateNameEventArgs(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public bool Valid { get; set; } = true;
        }

        /// <summary>
        /// Raised on OK with the entered name.
        /// </summary>
        public event EventHandler<ValidateNameEventArgs> ValidateName;

        /// <summary>
        /// The name entered; the name passed in until OK is pressed.
        /// </summary>
        public string Value { get; private set; }

        public EditNameDialog(string name)
        {
            InitializeComponent();

            Title = ResourcesHelper.GetValue("_General_EditName");
            NameLabel.Text = ResourcesHelper.GetValue("_General_Name");
            OkButton.Content = ResourcesHelper.GetValue("_General_OK");
            CancelButton.Content = ResourcesHelper.GetValue("_General_Cancel");

            Value = name;
            NameTextBox.Text = name;
            NameTextBox.SelectAll();
            NameTextBox.Focus();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var name = NameTextBox.Text.Trim();
                var args = new ValidateNameEventArgs(name);
                ValidateName?.Invoke(this, args);
                if (name.Length == 0 || !args.Valid)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                    return;
                }

                Value = name;
                DialogResult = true;
            });
        }
    }
}
