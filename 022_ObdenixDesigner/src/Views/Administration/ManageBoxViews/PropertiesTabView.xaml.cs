/*
 * Shows a device's stored properties as an editable list, checks edits, and writes them back to
 * the device. LoadDataAsync reads the property JSON and the user's device role in parallel. The
 * BoxID and License entries are held back from the editable list, and SaveDataAsync appends them
 * again before writing. SetUIPermissions enables the grid from the current role;
 * OnDeviceStateChanged disables it while the device is stopped and reloads once it runs again.
 * _cts is replaced on tab activation and on restart, and it is cancelled on stop or unload.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageBox;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    /// <summary>
    /// Interaction logic for PropertiesTabView.xaml
    /// </summary>
    public partial class PropertiesTabView : BoxSettingsTabView
    {
        internal PropertiesTabView()
        {
            // Use the generated InitializeComponent method to parse the XAML file corresponding to this class and create the UI components
            InitializeComponent();

            // Unloading cancels whatever token _cts holds at that moment.
            Unloaded += TabView_Unloaded;

            // Instantiate and Set the viewmodel for the data context of the responsible control. The viewmodel is used for data binding.
            this.ViewModel = new PropertiesTabViewModel();

            // Set objectContext
            this.DataContext = this.ViewModel;

            // Get User Device Role
            this._currentBoxUserRole = new Role();

            // Set Permissions
            this.SetUIPermissions();
        }

        private CancellationTokenSource _cts;

        /// <inheritdoc/>
        public override bool IsSavableTab => true;

        /// <inheritdoc/>
        internal new PropertiesTabViewModel ViewModel { get; }

        /// <inheritdoc/>
        public override async Task LoadDataAsync()
        {
            // Both loads run concurrently inside TaskRunner under a loading message; failures come
            // back in the result and are passed to Handle on the UI thread.
            var deviceDataResult = await TaskRunner.RunAsync(this.ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"), async (progress, cancellationToken) =>
            {
                var propertyTask = LoadProperitesAsync(cancellationToken);
                var userRoleTask = LoadDeviceUserRoleAsync(cancellationToken);
                // ConfigureAwait(false) lets the loads finish off the UI thread, which is why
                // LoadDeviceUserRoleAsync marshals its UI update through the Dispatcher.
                await Task.WhenAll(propertyTask, userRoleTask).ConfigureAwait(continueOnCapturedContext: false);
            }).ConfigureAwait(continueOnCapturedContext: true);

            deviceDataResult.Handle();
        }

        private async Task LoadProperitesAsync(CancellationToken cancellationToken)
        {
            var properties = new PropertyInfoCollection();
            // The device returns its properties as JSON text; only a top-level JSON object is
            // read, so any other shape leaves the list empty.
            var jObject = JsonConvert.DeserializeObject(await DeviceHelper
                .ReadPropertiesFromEnvironmentVariableAsync(this.Device, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false));
            if (jObject is JObject obj)
            {
                foreach (var token in obj)
                {
                    var key = token.Key;
                    // Only scalar values become rows; nested objects and arrays are skipped. For
                    // example, {"Name":"x","Opts":{}} yields only Name.
                    if (!(token.Value is JValue jValue))
                        continue;
                    // Reserved names are hidden here, and SaveDataAsync rejects them in runtime or
                    // preview mode.
                    if (RuntimeConstants.IgnoredPropertyNames.Contains(key, StringComparison.OrdinalIgnoreCase))
                        continue;
                    properties.Add(new PropertyInfo
                    {
                        Name = key,
                        Value = Convert.ToString(jValue.Value, CultureInfo.InvariantCulture) ?? string.Empty
                    });
                }
            }

            // Iterates a copy because entries are removed from the collection inside the loop.
            // BoxID and License are matched case-insensitively and kept aside, so users cannot
            // edit them but SaveDataAsync still writes them.
            foreach (var property in properties.ToList())
            {
                if (string.Equals(property.Name, "BoxID", StringComparison.OrdinalIgnoreCase))
                {
                    this._boxIdProperty = property;
                    properties.Remove(this._boxIdProperty);
                }
                else if (string.Equals(property.Name, "License", StringComparison.OrdinalIgnoreCase))
                {
                    this._licProperty = property;
                    properties.Remove(this._licProperty);
                }
            }

            this.ViewModel.BoxProperties = properties;
            // Deep copies form a separate snapshot that edits to BoxProperties do not touch;
            // SaveDataAsync refreshes it after a successful write.
            this.ViewModel.OldBoxProperties = properties.Select(c => (PropertyInfo)c.Clone()).Cast<PropertyInfo>().ToList();
        }

        private async Task LoadDeviceUserRoleAsync(CancellationToken cancellationToken)
        {
            var userRole = await DeviceHelper.GetDeviceUserRoleAsync(this.Device, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
            this._currentBoxUserRole = userRole;
            // Runs on a pool thread after ConfigureAwait(false), so the grid must be updated
            // through the Dispatcher.
            this.Dispatcher.Invoke(SetUIPermissions);
        }

        /// <inheritdoc/>
        public override bool HasChanges()
        {
            return ViewModel.HasChanges();
        }

        /// <inheritdoc/>
        public override void OnTabActivated()
        {
            _cts = new CancellationTokenSource();
        }

        private Role _currentBoxUserRole;
        private PropertyInfo _licProperty;
        private PropertyInfo _boxIdProperty;

        /// <inheritdoc/>
        public override async void OnDeviceStateChanged(bool isRunning)
        {
            if (!isRunning)
            {
                // The grid is disabled and pending work cancelled whenever the device stops. A
                // later running notification therefore finds the grid disabled and takes the
                // reload branch, while repeated running notifications do nothing.
                this.MainGrid.IsEnabled = false;

                if (_cts != null)
                {
                    _cts.Cancel();
                    _cts = null;
                }
            }
            else if (!this.MainGrid.IsEnabled)
            {
                // Fresh token source, because the old one was cancelled and discarded when the
                // device stopped.
                _cts = new CancellationTokenSource();
                this.MainGrid.IsEnabled = true;
                // Reload after restart, since the device's properties may have changed while it
                // was stopped.
                await LoadDataAsync().ConfigureAwait(false);
            }
        }

        private void SetUIPermissions()
        {
            this.MainGrid.IsEnabled = _currentBoxUserRole.CanSetProperties;
        }

        /// <inheritdoc/>
        public async override Task<bool> SaveDataAsync()
        {
            // Reserved names are only forbidden when either context flag is set.
            var handlingAsRuntimeProperties = ObjectContext.Get<bool>("HandleAsRuntimeProperties");
            var handlingAsPreviewProperties = ObjectContext.Get<bool>("HandleAsPreviewProperties");
            using (var enumerator = this.ViewModel.BoxProperties.GetEnumerator())
            {
                // Validation stops at the first bad row and shows one error; nothing is written
                // unless every row passes.
                while (enumerator.MoveNext())
                {
                    var property = enumerator.Current;
                    if (property.Name.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("_General_ThePropertyNameIsMissing_"));
                        return false;
                    }

                    if (!property.Name.IsValidName())
                    {
                        MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("_General_ThePropertyNameIsInvalid_"));
                        return false;
                    }

                    if ((handlingAsRuntimeProperties || handlingAsPreviewProperties) &&
                        RuntimeConstants.IgnoredPropertyNames.Contains(property.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("_General_ThePropertyNameIsAReservedNameAndCannotBeUsed_"));
                        return false;
                    }

                    // Duplicate check is case-insensitive, so "Port" and "port" give a count of 2
                    // and block the save.
                    if (this.ViewModel.BoxProperties.Count(p => p.Name != null && p.Name.Equals(property.Name, StringComparison.OrdinalIgnoreCase)) > 1)
                    {
                        MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("_General_ThePropertyNameIsAlreadyDefined_"));
                        return false;
                    }
                }
            }

            // The held-back License and BoxID entries go after the user's rows, so the saved set
            // contains them again.
            var propertiesToSave = new PropertyInfoCollection();
            propertiesToSave.AddRange(this.ViewModel.BoxProperties.ToList());
            if (this._licProperty != null)
                propertiesToSave.Add(this._licProperty);
            if (this._boxIdProperty != null)
                propertiesToSave.Add(this._boxIdProperty);
            
            var result = await TaskRunner.RunAsync(this.ParentWindow, ResourcesHelper.GetValue("_General_UpdatingProperties_"), async cancellationToken =>
            {
                await DeviceHelper.SavePropertiesAsEnvironmentVariableAsync(this.Device, propertiesToSave, cancellationToken, false).ConfigureAwait(continueOnCapturedContext: false);
                // Snapshot is refreshed only after the write completes; if it fails, the old
                // snapshot stays in place.
                this.ViewModel.OldBoxProperties = this.ViewModel.BoxProperties.Select((Func<PropertyInfo, PropertyInfo>)(c => (PropertyInfo) c.Clone())).Cast<PropertyInfo>().ToList();
            }).ConfigureAwait(continueOnCapturedContext: true);

            return result.Handle();
        }

        private void TabView_Unloaded(object sender, RoutedEventArgs e)
        {
            ParentWindow.TryRun(() =>
            {
                this._cts?.Cancel();
            });
        }

        private void PropertiesGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                // The wheel is forwarded to the outer scroll viewer one line per event whatever
                // the delta, and marked handled so the grid does not scroll itself.
                ScrollBar.LineUpCommand.Execute(null, DialogScrollViewer);
            }
            else
            {
                ScrollBar.LineDownCommand.Execute(null, DialogScrollViewer);
            }

            e.Handled = true;
        }

        private void OnDeletePropertiesButtonClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked element's DataContext identifies the row. An index of -1 means the
                // row is not in the collection yet, which is how the pending add-new row is
                // detected.
                var propertyInfo = (e.OriginalSource as FrameworkElement)?.DataContext as PropertyInfo;
                var index = this.ViewModel.BoxProperties.IndexOf(propertyInfo);
                if (index == -1)
                {
                    if (this.propertiesGrid.View.IsAddingNew)
                    {
                        if (this.propertiesGrid.SelectionController.CurrentCellManager.CurrentCell.IsEditing)
                        {
                            // Any open cell edit is committed before the pending new row is
                            // cancelled.
                            this.propertiesGrid.SelectionController.CurrentCellManager
                                .EndEdit(commitEdit: true);
                        }

                        this.propertiesGrid.GetAddNewRowController().CancelAddNew();
                    }
                }
                else
                {
                    this.ViewModel.BoxProperties.RemoveAt(index);
                    // Selects the row above the removed one, clamped at the top: deleting index 3
                    // selects 2, and deleting index 0 selects 0.
                    this.propertiesGrid.SelectedIndex = Math.Max(0, index - 1);
                    this.propertiesGrid.Focus();
                }
            }
            catch
            {
                // Any exception during removal or selection is reported to the user rather than
                // propagated.
                MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("_General_DeletingCurrentPropertyFailed_"));
            }
        }

        private void AddPropertyButton_Click(object sender, RoutedEventArgs e)
        {
            this.ParentWindow.TryRun(() =>
            {
                // Starts with no name; SaveDataAsync rejects it until a valid name is entered.
                var property = new PropertyInfo();
                this.ViewModel.BoxProperties.Add(property);
            });
        }
    }
}
