/*
 * Header control that turns a click on its settings button into an OpenSettingsRequested event,
 * sent with itself as sender and empty event arguments; nothing happens when no handler is
 * subscribed.
 */
using Obdenix.Designer.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    internal partial class FunctionScriptHeaderControl : UserControl
    {
        public FunctionScriptHeaderControl()
        {
            this.InitializeComponent();
        }

        public event EventHandler OpenSettingsRequested;

        private void OnSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            this.OpenSettingsRequested?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
