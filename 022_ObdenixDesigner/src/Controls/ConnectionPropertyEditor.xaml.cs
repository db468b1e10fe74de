/*
 * Edits a connection reference held as a string, with a popup to choose a connection, a delete
 * button that clears it, and an update button that re-sends the current value. When built with a
 * font popup type it also shows the font selection controls. The update button is visible only
 * while the bounded object is a text block whose Text parses as a designer binding.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Obdenix.Designer.DataModels;
using DesignerBinding = Obdenix.Designer.Controls.DesignerBinding;

namespace Obdenix.Designer.Controls
{
    public partial class ConnectionPropertyEditor : StringPropertyEditor
    {
        public static readonly DependencyProperty AllowedConnectionTypesProperty = DependencyProperty.Register(nameof(AllowedConnectionTypes), typeof(IList<Type>), typeof(ConnectionPropertyEditor), new PropertyMetadata(new List<Type>()));

        public IList<Type> AllowedConnectionTypes { get => (IList<Type>)GetValue(AllowedConnectionTypesProperty); set => SetValue(AllowedConnectionTypesProperty, value); }

        public ConnectionPropertyEditor() : this(null)
        { }

        public ConnectionPropertyEditor(FontSelectionPopupType? fontSelectionPopupType)
        {
            this.InitializeComponent();

            if (fontSelectionPopupType.HasValue)
            {
                // The Default popup type hides the delete button, and any other type shows it.
                this.BtnDelete.Visibility = fontSelectionPopupType == FontSelectionPopupType.Default ? Visibility.Collapsed : Visibility.Visible;
                this.FontSelectionToggleButton.Visibility = Visibility.Visible;
                this.FontSelectionPopup.Visibility = Visibility.Visible;
                this.FontSelectionPopup.FontSelectionPopupType = fontSelectionPopupType.Value;
            }

            if (this.AllowedConnectionTypes == null)
            {
                this.AllowedConnectionTypes = new List<Type>();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.UpdateBindingPathIcon();
            // From load onward, each value change re-evaluates whether the update button should
            // show.
            this.ValueChanged += this.OnValueChanged;
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() => this.Value = string.Empty);
        }

        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() => this.ConnectionSelectorPopup.TogglePopup((ControlInfo)BoundedObject, this.EditorPropertyName));
        }

        private void OnUpdateValueButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                // Setting an empty value and then the same value again raises two change
                // notifications, so listeners re-apply the value even though it ends up unchanged.
                var value = this.Value;
                this.Value = string.Empty;
                this.Value = value;
            });
        }

        private void OnValueChanged(object sender, EventArgs args)
        {
            this.UpdateBindingPathIcon();
        }

        private void UpdateBindingPathIcon()
        {
            // Checks the text block's Text, not this editor's Value.
            this.UpdateBindingPathIconButton.Visibility = this.BoundedObject is TextBlockInfo textBlockInfo && DesignerBinding.TryParse(textBlockInfo.Text, out _)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
