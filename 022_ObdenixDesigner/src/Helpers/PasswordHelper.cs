/*
 * Lets a WPF PasswordBox take part in data binding through attached properties, and checks a
 * password against shared rules. Attach subscribes to PasswordChanged, which copies the box's text
 * into the Password attached property while IsUpdating is set. Changes to Password that arrive
 * from a binding are pushed into the box unless IsUpdating shows they came from the box itself.
 * ValidateBoxPassword maps validation error codes to localized messages.
 */
using Obdenix.Common.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Helpers
{
    public static class PasswordHelper
    {
        /// <summary>
        /// No BindsTwoWayByDefault flag is given, so a binding must request two-way mode for typed
        /// passwords to reach its source.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password", typeof(string),
            typeof(PasswordHelper),
            new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        // Fügen Sie die Angehängte Eigenschaft hinzu
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(bool), typeof(PasswordHelper), new PropertyMetadata(false, Attach));

        /// <summary>
        /// Per-box guard flag, false by default, that breaks the echo between the property and the
        /// box.
        /// </summary>
        public static readonly DependencyProperty IsUpdatingProperty = DependencyProperty.RegisterAttached(
            "IsUpdating", typeof(bool), typeof(PasswordHelper));

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            // Unsubscribing first stops the assignment below from raising PasswordChanged back
            // into this helper. Resubscribing afterwards keeps exactly one subscription and also
            // attaches the handler on any Password change, even without Attach.
            passwordBox.PasswordChanged -= PasswordChanged;

            // Skipped when the change came from typing, so the box is not rewritten with its own
            // value.
            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }
            passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not PasswordBox passwordBox)
                return;

            // Nur den Handler einmal anhängen/entfernen, je nach Wert
            if ((bool)e.OldValue)
                passwordBox.PasswordChanged -= PasswordChanged;
            // OldValue and NewValue decide removal and addition, so switching Attach from true to
            // false detaches the handler and switching from false to true attaches it once.
            if ((bool)e.NewValue)
                passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            // Während wir die Eigenschaft setzen, wird das Passwort nicht zurückgeschrieben
            SetIsUpdating(passwordBox, true);
            // SetPassword raises OnPasswordPropertyChanged synchronously when the value differs,
            // and that callback sees IsUpdating as true and leaves the box alone.
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }

        public static bool ValidateBoxPassword(string password, Window window = null, bool isWindowsAdminUser = false, bool showErrorMessage = true)
        {
            // Windows-Admin: Konfigurationsdatei wird bei der Authentifizierung ohnehin nicht verwendet.
            // Kein Passwort-Check erforderlich.
            if (isWindowsAdminUser)
                return true;

            var result = Obdenix.HUB.Common.Helpers.PasswordHelper.ValidatePassword(password);
            if (!result.IsValid)
            {
                // Unknown error codes fall through to the character-mix message; for example,
                // PASSWORD_TOO_SHORT picks the minimum-length key.
                var resourceKey = result.ErrorCode switch
                {
                    "PASSWORD_EMPTY"     => "SetDevicePasswordDialog_NewPasswordIsNotDefined_",
                    "PASSWORD_TOO_SHORT" => "SetDevicePasswordDialog_PasswordMustBeAtLeast12Characters",
                    _                    => "SetDevicePasswordDialog_PasswordMustContainTwoOfTheFollowingUpperCaseLowerCaseNumbersSpecialCharacters"
                };
                // With showErrorMessage false, the method only reports validity, which suits
                // silent checks.
                if (showErrorMessage)
                    MessageBoxHelper.ShowError(window, ResourcesHelper.GetValue(resourceKey));
                return false;
            }
            return true;
        }
    }
}
