/*
 * Dialog that lists name/value properties and lets the user add, edit or delete them. The
 * constructor reads two mode flags from the ambient ObjectContext and wraps the given collection
 * in a view model that the grid binds to. Add and edit open an EditPropertyDialog inside a fresh
 * ObjectContext scope that carries the collection and flags for its name checks. In runtime mode,
 * OK also saves the properties to the device before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Localization;

namespace Obdenix.Designer;

public partial class EditPropertiesDialog
{
    #region Fields

    /// <summary>
    /// Read once in the constructor and forwarded to child dialogs; runtime mode also makes OK
    /// write to the device.
    /// </summary>
    private bool _handleAsRuntimeProperties;
    private bool _handleAsPreviewProperties;

    #endregion

    #region Constructor

    internal EditPropertiesDialog(PropertyInfoCollection properties)
    {
        this.TryRun(() =>
        {
            InitializeComponent();
            // These come from values the caller placed in ObjectContext, not from constructor
            // arguments.
            _handleAsRuntimeProperties = ObjectContext.Get<bool>("HandleAsRuntimeProperties");
            _handleAsPreviewProperties = ObjectContext.Get<bool>("HandleAsPreviewProperties");
            // Runtime mode wins if both flags are set; only preview mode also retitles the window,
            // and with neither the default texts stay.
            if (_handleAsRuntimeProperties)
            {
                DescriptionBox
                        .Property(TextBlock.TextProperty)
                        .SetResourceValue("_General_UseProperties_ToDefineObdenixBox_wideValues_TheseCanBeAcce");
            }
            else if (_handleAsPreviewProperties)
            {
                this.Property(TitleProperty).SetResourceValue("EditPropertiesDialog_EditPreviewProperties");
                DescriptionBox
                    .Property(TextBlock.TextProperty)
                    .SetResourceValue("EditPropertiesDialog_UsePropertiesToSetName_valuePairsForThePreview_");
            }

            DataContext = new EditPropertiesDialogViewModel(properties);
        });
    }

    #endregion

    #region Properties

    internal EditPropertiesDialogViewModel ViewModel => (EditPropertiesDialogViewModel)DataContext;

    #endregion

    #region Events

    private void OnNewButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // Values set here are what EditPropertyDialog reads through ObjectContext.Get during
            // its name checks; the using block limits them to this one dialog.
            using (ObjectContext.BeginScope())
            {
                ObjectContext.Set(ViewModel.Properties);
                ObjectContext.Set("HandleAsRuntimeProperties", _handleAsRuntimeProperties);
                ObjectContext.Set("HandleAsPreviewProperties", _handleAsPreviewProperties);

                var dialog = new EditPropertyDialog
                {
                    Owner = this
                };

                if (dialog.ShowDialog() == true)
                {
                    ViewModel.Properties.Add(dialog.Property);
                    // Selects the appended row: with four items after the add, index 3.
                    PropertiesGrid.SelectedIndex = ViewModel.Properties.Count - 1;
                }
            }
        });
    }

    private void OnEditButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            var selectedIndex = PropertiesGrid.SelectedIndex;
            if (selectedIndex > -1)
            {
                using (ObjectContext.BeginScope())
                {
                    ObjectContext.Set(ViewModel.Properties);
                    ObjectContext.Set("HandleAsRuntimeProperties", _handleAsRuntimeProperties);

                    // The child dialog edits a clone of the selected item, so the grid row only
                    // changes through UpdateProperty below.
                    var dialog = new EditPropertyDialog(PropertiesGrid.SelectedItem as PropertyInfo)
                    {
                        Owner = this
                    };

                    if (dialog.ShowDialog() == true)
                    {
                        ViewModel.UpdateProperty(selectedIndex, dialog.Property);
                        PropertiesGrid.SelectedIndex = selectedIndex;
                        PropertiesGrid.Focus();
                    }
                }
            }
        });
    }

    private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            var selectedIndex = PropertiesGrid.SelectedIndex;
            if (selectedIndex > -1)
            {
                ViewModel.DeleteProperty(selectedIndex);
                // Selects the row before the deleted one, clamped to 0: deleting index 3 selects
                // 2, deleting index 0 selects the new first row.
                PropertiesGrid.SelectedIndex = Math.Max(0, selectedIndex - 1);
                PropertiesGrid.Focus();
            }
        });
    }

    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(async () =>
        {
            var showDialog = true;
            var result = new ValidationResultCollection();
            ViewModel.Properties.Validate(result);
            // Any warning or error shows MessagesDialog, and the dialog goes on only if that
            // returns true; a collection with no issues goes straight on.
            if (result.Warnings.Count > 0 || result.Errors.Count > 0)
            {
                showDialog = new MessagesDialog(result) { Owner = this }.ShowDialog() == true;
            }

            if (!showDialog)
            {
                return;
            }

            if (_handleAsRuntimeProperties)
            {
                var device = ObjectContext.Get<ObdenixDevice>("Device");
                // The save runs through TaskRunner under a progress caption; ConfigureAwait(true)
                // resumes on the UI thread, where the Handle callback sets DialogResult.
                var properties = ViewModel.Properties;
                (await TaskRunner.RunAsync(
                    this,
                    ResourcesHelper.GetValue("_General_UpdatingProperties_"),
                    async cancellationToken =>
                        await DeviceHelper.SavePropertiesAsEnvironmentVariableAsync(device, properties, cancellationToken).ConfigureAwait(false)).ConfigureAwait(true)).Handle(() => DialogResult = true);
            }
            else
            {
                // Outside runtime mode the dialog closes without writing anything; the edited
                // collection stays in ViewModel.
                DialogResult = true;
            }
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    #endregion
}
