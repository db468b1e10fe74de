namespace Obdenix.Designer.Controls
{
    using System;
    using System.Windows;

    using Obdenix.Designer.DataModels;
    using Obdenix.Designer.Helpers;
    using Obdenix.Designer.Views;

    using Syncfusion.Windows.Tools.Controls;

    /// <summary>
    /// Interaction logic for WebViewJavaScriptInjectionPropertyEditor.xaml
    /// </summary>
    public partial class WebViewJavaScriptInjectionPropertyEditor
    {
        private string _injectionScript;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewJavaScriptInjectionPropertyEditor" /> class.
        /// </summary>
        public WebViewJavaScriptInjectionPropertyEditor()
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
            ObdenixWindow.GetWindow(this).TryRunWithDispatcher(() =>
            {
                // A value that is not a string counts as no script.
                this._injectionScript = this.Value as string;
                this.ShowInjectionState();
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
            this._injectionScript = this.Value as string;
            this.ShowInjectionState();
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
                // Opening is limited to ControlInfo targets, the same as in the authentication
                // editor.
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
        private void ShowInjectionState()
        {
            // Null and empty both count as no script injected; whitespace alone counts as a
            // script.
            if (string.IsNullOrEmpty(this._injectionScript))
            {
                this.InjectionStatusTextBlock.Text = ResourcesHelper.GetValue("WebViewJavaScriptInjectionPropertyEditor_NoScriptInjected");
            }
            else
            {
                this.InjectionStatusTextBlock.Text = ResourcesHelper.GetValue("WebViewJavaScriptInjectionPropertyEditor_ScriptInjected");
            }
        }
    }
}
