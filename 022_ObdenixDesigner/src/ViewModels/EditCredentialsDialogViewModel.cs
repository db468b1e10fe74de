/*
 * Edits a user name and password pair for a credentials dialog. It decrypts the stored password
 * for display, encrypts it again on request, and checks that both fields are filled or both are
 * left blank.
 */
namespace Obdenix.Designer.ViewModels
{
    using Obdenix.Common;
    using Obdenix.Designer.Core;

    /// <summary>
    /// A view model implementing the <see cref="EditCredentialsDialog"/> interface.
    /// </summary>
    internal class EditCredentialsDialogViewModel : ViewModelBase
    {
        #region Fields

        private string _userName;
        private string _password;

        #endregion

        #region Properties

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(value, ref _userName, "UserName"); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(value, ref _password, "Password"); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Create a instance of the credentials view model.
        /// </summary>
        public EditCredentialsDialogViewModel(string userName, string password)
        {
            UserName = userName ?? string.Empty;
            Password = CryptoBase.DecryptText(password ?? string.Empty); // Passwort ist verschlüsselt. Entschlüsseln für Darstellung.
        }

        public bool Validate(out string message)
        {
            message = null;

            // Fails when exactly one field is blank or whitespace: "admin" with an empty password
            // fails, while both empty or both filled pass.
            if ((UserName.IsNullOrWhiteSpace() && !Password.IsNullOrWhiteSpace()) || (!UserName.IsNullOrWhiteSpace() && Password.IsNullOrWhiteSpace()))
            {
                message = ResourcesHelper.GetValue("EditCredentialsDialogViewModel_UserNameAndPassword_");
            }

            return message == null;
        }

        public void EncryptPassword()
        {
            // Replaces the shown text with its encrypted form, so a second call would encrypt the
            // already encrypted text.
            Password = CryptoBase.EncryptText(_password);
        }
        #endregion
    }
}
