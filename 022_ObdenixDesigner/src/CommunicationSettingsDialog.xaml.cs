/*
 * Loads the stored proxy credential and four on/off communication flags from SettingsHelper into
 * the dialog's controls when it is built. The proxy settings are checked and saved only when OK is
 * pressed. After saving, the shared HttpClientSingleton is rebuilt from the settings just saved.
 * The three other checkbox handlers write their flag to SettingsHelper as soon as they run, so
 * those values are kept whether the dialog then closes through OK or Cancel.
 */
namespace Obdenix.Designer
{
	using System.Windows;
	using System.Windows.Controls;
	using Obdenix.Designer.Controls;
	using Obdenix.Designer.Helpers;
	using Obdenix.Common.Network.Http;

	/// <summary>
	/// Interaction logic for CommunicationSettingsDialog.xaml
	/// </summary>
	public partial class CommunicationSettingsDialog
	{
        internal CommunicationSettingsDialog()
		{
			this.InitializeComponent();

			// The credential may be null when none is stored, and the text boxes then keep their
			// XAML defaults.
			var proxyAuthorization = SettingsHelper.ReadProxyAuthorizationAsCredential();
			if (proxyAuthorization != null)
			{
				this.ProxyUsernameTextBox.Text = proxyAuthorization.UserName ?? string.Empty;
				this.ProxyPasswordTextBox.Password = proxyAuthorization.Password ?? string.Empty;
			}

			// This flag is read separately from the credential, so a stored username and password
			// can be shown while authorization is off.
			this.UseProxyAuthorizationCheckbox.IsChecked = SettingsHelper.ReadUseProxyAuthorization();
			this.FullyDeny40404Checkbox.IsChecked = SettingsHelper.ReadFullyDeny40404();
			this.UseDeviceHostnamesCheckbox.IsChecked = SettingsHelper.ReadUseHostnames();
			this.PreferCloudConnectionCheckbox.IsChecked = SettingsHelper.ReadPreferCloudConnection();
		}

		private void OnProxyAuthorizationCheckboxUnChecked(object sender, RoutedEventArgs e)
		{
			// One chained assignment enables or disables both proxy fields together, following
			// whatever state the checkbox now has.
			this.ProxyPasswordTextBox.IsEnabled = this.ProxyUsernameTextBox.IsEnabled =
				this.UseProxyAuthorizationCheckbox.IsChecked.Value;
		}

		private async void OnOKButtonClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// Both fields must be non-blank only while authorization is on. On a blank field
				// the method returns before anything is saved, and the dialog stays open with
				// focus on that field.
				if (this.UseProxyAuthorizationCheckbox.IsChecked.Value)
				{
					if (StringExtensions.IsNullOrWhiteSpace(this.ProxyUsernameTextBox.Text))
					{
						MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_SpecifyProxyUsername_"));
						this.ProxyUsernameTextBox.Focus();

						return;
					}

					if (StringExtensions.IsNullOrWhiteSpace(this.ProxyPasswordTextBox.Password))
					{
						MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_SpecifyProxyPassword_"));
						this.ProxyPasswordTextBox.Focus();

						return;
					}
				}

				SettingsHelper.SaveUseProxyAuthorization(this.UseProxyAuthorizationCheckbox.IsChecked.Value);

				// With authorization off, an empty username and password replace any earlier
				// stored credential.
				var username = this.UseProxyAuthorizationCheckbox.IsChecked.Value ? this.ProxyUsernameTextBox.Text : string.Empty;
				var password = this.UseProxyAuthorizationCheckbox.IsChecked.Value ? this.ProxyPasswordTextBox.Password : string.Empty;
				SettingsHelper.SaveProxyAuthorization(new Core.DeviceCredential(username, password));

				// Init must come after the saves, because it reads the HTTP client settings back
				// from SettingsHelper.
				HttpClientSingleton.Instance.Init(SettingsHelper.ReadHttpClientSettings());

				// This point is reached only if every step succeeded. On an exception the catch
				// shows a fixed message and leaves the dialog open, while any save already made
				// stays stored.
				this.DialogResult = true;
			}
			catch
			{
				MessageBoxHelper.ShowError(this, "Saving proxy settings failed.");
			}
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		/// <summary>
		/// Invoked when the value of state property changed.
		/// </summary>
		/// <param name="sender">The CheckBox.</param>
		/// <param name="e">RoutedEventArgs</param>
		private void FullyDeny40404Checkbox_Checked(object sender, RoutedEventArgs e)
		{
			// The cast assumes IsChecked holds a value.
			SettingsHelper.SaveFullyDeny40404((bool)this.FullyDeny40404Checkbox.IsChecked);
		}

		/// <summary>
		/// Invoked when the value of state property changed.
		/// </summary>
		/// <param name="sender">The CheckBox.</param>
		/// <param name="e">RoutedEventArgs</param>
		private void UseDeviceHostnamesCheckbox_Checked(object sender, RoutedEventArgs e)
		{
			SettingsHelper.SaveUseHostnames((bool)this.UseDeviceHostnamesCheckbox.IsChecked);
		}

		/// <summary>
		/// Invoked when the value of state property changed.
		/// </summary>
		/// <param name="sender">The CheckBox.</param>
		/// <param name="e">RoutedEventArgs</param>
		private void PreferCloudConnectionCheckbox_Checked(object sender, RoutedEventArgs e)
		{
			SettingsHelper.SavePreferCloudConnection((bool)this.PreferCloudConnectionCheckbox.IsChecked);
		}
	}
}
