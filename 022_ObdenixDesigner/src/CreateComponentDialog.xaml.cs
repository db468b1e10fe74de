/*
 * Shows a modal dialog that asks for a component name and colour and exposes both as properties
 * that raise change notifications. The dialog closes with a true result only when the trimmed name
 * is non-empty and not already taken. The constructor lowercases the existing names once, so the
 * OK handler can check for duplicates without regard to case. It presets a fixed default colour,
 * then focuses the name box with its text selected so typing replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    public partial class CreateComponentDialog : ObdenixWindow, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly List<string> _existingNames;
        private string _componentName;
        private Color? _selectedColor;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string ComponentName
        {
            get => _componentName;
            set { _componentName = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ComponentName))); }
        }

        public Color? SelectedColor
        {
            get => _selectedColor;
            set { _selectedColor = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(SelectedColor))); }
        }

        /// <summary>
        /// Falls back to the same hex value as the constructor's default when no colour is set;
        /// Color.ToString gives the #AARRGGBB form.
        /// </summary>
        public string SelectedColorHex => SelectedColor?.ToString() ?? "#FF2196F3";

        public CreateComponentDialog(string defaultName, IEnumerable<string> existingComponentNames, bool isEdit = false)
        {
            InitializeComponent();

            // In edit mode only the title changes and the duplicate check still runs, so a caller
            // that leaves the edited component's own name in existingComponentNames gets an
            // unchanged name rejected.
            if (isEdit)
            {
                Title = ResourcesHelper.GetValue("EditComponentDialog_Title");
            }

            // Lowercasing with the invariant culture makes "Motor" and "motor" collide in the OK
            // check; a null list becomes empty, so then any non-empty name passes.
            _existingNames = existingComponentNames?.Select(n => n.ToLowerInvariant()).ToList() ?? [];
            ComponentName = defaultName ?? "Component";
            SelectedColor = (Color)ColorConverter.ConvertFromString("#FF2196F3");
            NameTextBox.Focus();
            NameTextBox.SelectAll();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Trimming makes "   " count as empty, and " Pump " is checked and stored as
                // "Pump".
                var name = ComponentName?.Trim();

                if (name.IsNullOrEmpty())
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("CreateComponentDialog_NameRequired"));
                    NameTextBox.Focus();
                    return;
                }

                if (_existingNames.Contains(name.ToLowerInvariant()))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("CreateComponentDialog_NameExists"));
                    NameTextBox.Focus();
                    return;
                }

                // Writes the trimmed name back so the caller reads the cleaned value from
                // ComponentName after a true result.
                ComponentName = name;
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
