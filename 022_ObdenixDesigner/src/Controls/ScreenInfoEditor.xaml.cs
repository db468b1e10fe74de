/*
 * Editor panel for a ScreenInfo model. On Loaded it takes the DataContext as the model and derives
 * IsBackgroundStretched from the model's stretch mode. Setting that flag writes Fill or None back
 * to the model. The panel also opens a schedule dialog over the screen's schedule JSON, but
 * refuses when the package has no TimeElementInfo. It keeps the reload Duration consistent with
 * the chosen reload state. The stretch setter and the schedule dialog both use the model captured
 * on Loaded.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Common.DataReload;
using System.ComponentModel;
using System;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ScreenInfoView.xaml
    /// </summary>
    public partial class ScreenInfoEditor : ControlEditorBase, INotifyPropertyChanged
    {                
        /// <summary>
        /// Backing field for IsBackgroundStretched, read from the model on Loaded.
        /// </summary>
        private bool _isBackgroundStretched;
        /// <summary>
        /// The ScreenInfo captured from DataContext on Loaded; it stays null until then.
        /// </summary>
        private Obdenix.Designer.DataModels.ScreenInfo _controlInfo;

        /// <summary>
        /// Set once in the constructor; OwnerWindow exposes the same window.
        /// </summary>
        public Window _ownerWindow { get; private set; }
        public Window OwnerWindow => _ownerWindow;
        /// <summary>
        /// Records whether the last confirmed schedule dialog produced different JSON.
        /// </summary>
        private bool _timerScheduleChanged = false;
        public bool IsBackgroundStretched
        {
            get => _isBackgroundStretched;
            // The setter writes the matching stretch mode to the captured model before it raises
            // the notification.
            set
            {
                _isBackgroundStretched = value;
                if (value)
                {
                    _controlInfo.BackgroundImageStretch = BackgroundImageStretches.Fill;
                }
                else
                {
                    _controlInfo.BackgroundImageStretch = BackgroundImageStretches.None;
                }
                OnPropertyChanged(nameof(IsBackgroundStretched));
            }
        }


        public ScreenInfoEditor()
        {
            InitializeComponent();

            // The main window owns the warning box and the schedule dialog that this panel opens.
            _ownerWindow = Application.Current.MainWindow;
        }

        private void ScreenInfoEditor_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is Obdenix.Designer.DataModels.ScreenInfo screenInfo)
            {
                _controlInfo = screenInfo;
                // A stretch mode other than None or Fill leaves the flag as it was.
                _isBackgroundStretched = _controlInfo.BackgroundImageStretch switch
                {
                    BackgroundImageStretches.None => false,
                    BackgroundImageStretches.Fill => true,
                    _ => _isBackgroundStretched
                };
                // Setting the backing field bypasses the setter, which would write the mode back
                // to the model, so the change is raised here for bindings to refresh.
                OnPropertyChanged(nameof(IsBackgroundStretched));
            }
        }

        private void OpenScheduleSettings(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Looks for any TimeElementInfo among the package elements; without one the dialog
                // is not shown.
                var timeElements = MainWindow.Current.ViewModel.Package.Data.Elements.Any(a => a is TimeElementInfo);

                if (!timeElements)
                {
                    Helpers.MessageBoxHelper.ShowWarning(this.OwnerWindow, ResourcesHelper.GetValue("_General_YouNeedToAddAtLeastOneTimeDataSource_"));
                    return;
                }

                // The dialog starts from the model's current schedule JSON.
                var editTimerScriptScheduleSettingsDialog = new EditTimerScriptScheduleSettingsDialog(_controlInfo.ScheduleDataJson) { Owner = OwnerWindow };
                // Only a true dialog result is applied; cancelling leaves the JSON and the change
                // flag as they were.
                if (editTimerScriptScheduleSettingsDialog.ShowDialog() == true)
                {
                    // Compared with invariant-culture rules; identical JSON resets the flag to
                    // false.
                    if (!editTimerScriptScheduleSettingsDialog.ScheduleDataJson.Equals(_controlInfo.ScheduleDataJson, StringComparison.InvariantCulture))
                    {
                        _timerScheduleChanged = true;
                    }
                    else
                    {
                        _timerScheduleChanged = false;
                    }
                    // The returned JSON is stored even when it matches the old value.
                    _controlInfo.ScheduleDataJson = editTimerScriptScheduleSettingsDialog.ScheduleDataJson;
                }
                return;
            });
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged on the panel itself so bindings to its own properties refresh.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ScreenReloadState_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is ComboBox control)) return;
            // Selection changes that come before Loaded has captured the model are ignored.
            if (_controlInfo == null) return;

            //SelectedValue is also null is SelectedItem is not null... don't ask why.
            var state = control.SelectedValue as ScreenReloadState?;
            // Any state other than Enabled, including a null selection, sets a positive Duration
            // to 0.
            if (state != ScreenReloadState.Enabled)
            {
                if (_controlInfo.Duration > 0)
                {
                    _controlInfo.Duration = 0;
                }
            }
            // Enabled with Duration 0 gets a default of 5, while an existing non-zero Duration is
            // kept; for example, Enabled at 0 becomes 5, and a non-Enabled state at 5 becomes 0.
            if (state == ScreenReloadState.Enabled && _controlInfo.Duration == 0)
            {
                _controlInfo.Duration = 5;
            }
        }

    }
}
