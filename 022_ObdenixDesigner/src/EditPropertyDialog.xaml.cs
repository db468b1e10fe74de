/*
 * Dialog that edits one property's name and value, or creates a new property when given null. It
 * works on a clone, keeping the passed object as OriginalProperty, and writes the text boxes back
 * to the clone only after OK passes every check. The checks read the mode flags and the sibling
 * collection from ObjectContext, which the calling dialog sets in a scope around ShowDialog.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;

namespace Obdenix.Designer;

public partial class EditPropertyDialog
{
    #region Constructor

    internal EditPropertyDialog() : this(null)
    {
    }

    internal EditPropertyDialog(PropertyInfo property)
    {
        this.TryRun(() =>
        {
            InitializeComponent();

            // No property means a new entry: a fresh PropertyInfo, a new-property title and no
            // OriginalProperty.
            if (property == null)
            {
                LocalizationManager.Property(this, TitleProperty).SetResourceValue("_General_NewProperty");
                Property = new();
            }
            else
            {
                // Cloning keeps the caller's item unchanged if the dialog is cancelled.
                Property = property.Clone() as PropertyInfo;
                OriginalProperty = property;
            }

            NameTextBox.Text = Property.Name;
            ValueTextBox.Text = Property.Value;
            NameTextBox.Focus();
        });
    }

    #endregion

    #region Properties

    internal PropertyInfo Property { get; set; }

    internal PropertyInfo OriginalProperty { get; set; }

    #endregion

    #region Events

    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            if (NameTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ThePropertyNameIsMissing_"));
                NameTextBox.Focus();
                return;
            }

            if (!NameTextBox.Text.IsValidName())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ThePropertyNameIsInvalid_"));
                NameTextBox.Focus();
                return;
            }

            // Reserved names are only rejected in runtime or preview mode, compared without regard
            // to case.
            if (ObjectContext.Get<bool>("HandleAsRuntimeProperties") || ObjectContext.Get<bool>("HandleAsPreviewProperties"))
            {
                if (RuntimeConstants.IgnoredPropertyNames.Contains(NameTextBox.Text, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ThePropertyNameIsAReservedNameAndCannotBeUsed_"));
                    NameTextBox.Focus();
                    return;
                }
            }

            var properties = ObjectContext.Get<PropertyInfoCollection>();
            if (properties != null && properties.Count > 0)
            {
                // A name clashes if any entry matches it case-insensitively, except the entry's
                // own original name, so renaming "Speed" to "speed" passes; for a new property the
                // excused name is empty.
                if (properties.Any(p => p.Name.Equals(NameTextBox.Text, StringComparison.OrdinalIgnoreCase) && !p.Name.Equals(OriginalProperty?.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ThePropertyNameIsAlreadyDefined_"));
                    NameTextBox.Focus();
                    return;
                }
            }

            // Reached only after all four checks pass; the caller reads the result from Property.
            Property.Name = NameTextBox.Text;
            Property.Value = ValueTextBox.Text;

            DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            DialogResult = false;
        });
    }

    #endregion
}
