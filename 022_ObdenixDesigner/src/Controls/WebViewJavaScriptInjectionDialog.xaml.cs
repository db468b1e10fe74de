namespace Obdenix.Designer.Controls
{
    using System;
    using System.Windows;

    using Syncfusion.Windows.Edit;
    using Syncfusion.Windows.Tools.Controls;

    public partial class WebViewJavaScriptInjectionDialog : ControlValueBindingEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewJavaScriptInjectionDialog" /> class.
        /// </summary>
        public WebViewJavaScriptInjectionDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Called when loaded.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="args"> Unused event args. </param>
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            this.UpdateViewFromModel();
        }

        /// <summary>
        /// Called on text changed event.
        /// </summary>
        /// <param name="sender"> The sending object. </param>
        /// <param name="args"> Event args. </param>
        private void OnTextChanged(object sender, EventArgs args)
        {
            // The whole script is copied back into Value on each change.
            this.Value = this.SyntaxEditor.GetText();
        }

        /// <summary>
        /// This method updates the view based on the model.
        /// </summary>
        private void UpdateViewFromModel()
        {
            // A null or non-string value is replaced with an empty string, so the editor always
            // shows text and Value is always a string afterwards.
            if (!(this.Value is string))
            {
                this.Value = string.Empty;
            }

            this.SyntaxEditor.SetText((string)this.Value);
        }
    }
}
