namespace Obdenix.Designer.Controls
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Windows;

    using Obdenix.Designer.DataModels;
    using Obdenix.Designer.Helpers;
    using Obdenix.Designer.Views;

    using Syncfusion.Windows.Tools.Controls;

    /// <summary>
    /// Interaction logic for WebViewAuthenticationPropertyEditor.xaml
    /// </summary>
    public partial class WebViewAuthenticationPropertyEditor
    {
        private WebViewAuthentication _authentication;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewAuthenticationPropertyEditor" /> class.
        /// </summary>
        public WebViewAuthenticationPropertyEditor()
        {
            this.InitializeComponent();
            this.Loaded += this.OnLoaded;
            this.ValueChanged += this.OnValueChanged;
        }

        /// <summary>
        /// Called when loaded.
        /// </summary>
        /// <param name="sender">
        /// Sender object
        /// </param>
        /// <param name="e">
        /// Arguments
        /// </param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The value is read through the window dispatcher after loading, so the status shows
            // the value bound at that point.
            ObdenixWindow.GetWindow(this).TryRunWithDispatcher(() =>
            {
                this._authentication = this.Value as WebViewAuthentication;
                this.ShowAuthorizationState();
            });
        }

        /// <summary>
        /// Called when the value was changed.
        /// </summary>
        /// <param name="sender">
        /// Sending object.
        /// </param>
        /// <param name="args">
        /// The event args.
        /// </param>
        private void OnValueChanged(object sender, EventArgs args)
        {
            // Any value that is not a WebViewAuthentication is treated like null and shown as no
            // authentication.
            this._authentication = this.Value as WebViewAuthentication;
            this.ShowAuthorizationState();
        }

        /// <summary>
        /// Called when edit button pressed.
        /// </summary>
        /// <param name="sender">
        /// The sending object.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            ObdenixWindow.GetWindow(this).TryRunWithDispatcher(() =>
            {
                // The dialog is only opened for a ControlInfo target; for any other bound object
                // the button does nothing.
                if (this.BoundedObject is ControlInfo controlInfo)
                {
                    var dialog = new ControlPropertiesDialog(controlInfo, this.EditorPropertyName)
                    {
                        Owner = MainWindow.Current
                    };
                    dialog.ShowDialog();
                }
            });
        }

        /// <summary>
        /// Updates the state of the user interface.
        /// </summary>
        private void ShowAuthorizationState()
        {
            // A Type without a DisplayAttribute makes the lookup throw, and that case is shown as
            // a faulty authentication instead of failing.
            try
            {
                if (this._authentication != null)
                {
                    this.AuthenticationStatusTextBlock.Text = ResourcesHelper.GetValue(this._authentication.Type.GetAttributeOfType<DisplayAttribute>().Name);
                }
                else
                {
                    this.AuthenticationStatusTextBlock.Text = ResourcesHelper.GetValue("_General_NoAuthentication");
                }
            }
            catch
            {
                this.AuthenticationStatusTextBlock.Text = ResourcesHelper.GetValue("WebViewAuthenticationPropertyEditor_AuthenticationFaulty");
            }
        }
    }
}
