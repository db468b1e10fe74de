/*
 * Shows the product name and version and lets the user view and change several designer settings
 * stored through SettingsHelper. The constructor reads each stored value into its checkbox. Error
 * feedback, empty-password users and touchpad optimisation are saved as soon as their checkbox is
 * clicked, and each is then read back so the checkbox shows what was stored. Debug functions and
 * runtime debug mode are written only when OK is pressed, so closing the dialog any other way
 * leaves them as they were.
 */
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Versioning = Obdenix.Designer.Core.Versioning;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaktionslogik für AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : ObdenixWindow
    {
        public AboutDialog()
        {
            InitializeComponent();
            ProductName.Text = ResourcesHelper.GetValue("_General_ObdenixDesigner");
            VersionNumber.Text = ResourcesHelper.GetValue("_General_Version") + " " + Versioning.CurrentVersion.Version.ToReleaseString();
            // IsCurrentDebug is nullable and null counts as false, so the branch name and debug
            // build count are appended in parentheses only for a debug build that is also a branch
            // build.
            if (Versioning.CurrentVersion.IsCurrentDebug.GetValueOrDefault() && Versioning.CurrentVersion.IsBranchBuild)
            {
                VersionNumber.Text += " (" + Versioning.CurrentVersion.BranchName + " " + Versioning.CurrentVersion.DebugBuildCount + ")";
            }
            DebugFunctions.IsChecked = SettingsHelper.ReadShowDebugFunctions();
            RuntimeDebugMode.IsChecked = SettingsHelper.ReadEnableRuntimeDebugMode();
            TouchpadOptimizedCheckBox.IsChecked = SettingsHelper.ReadTouchpadOptmized();
            if (Versioning.CurrentVersion.IsCurrentDebug.GetValueOrDefault())
            {
                DebugFunctions.Visibility = Visibility.Visible;
                AllowEmptyPasswordsCheckBox.Visibility = Visibility.Visible;
            }
            // This line runs after the debug-build block, so the visibility of the empty-passwords
            // checkbox ends up decided by the stored show-debug-functions setting alone.
            AllowEmptyPasswordsCheckBox.Visibility = SettingsHelper.ReadShowDebugFunctions() ? Visibility.Visible : Visibility.Collapsed;
            ErrorFeedbackCheckBox.IsChecked = SettingsHelper.ReadErrorFeedbackFlag();
            AllowEmptyPasswordsCheckBox.IsChecked = SettingsHelper.ReadAllowEmptyPasswordUsers();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // The checkbox states are persisted here instead of in their click handlers. Setting
            // DialogResult then closes the dialog.
            SettingsHelper.SaveShowDebugFunctions(DebugFunctions.IsChecked.Value);
            SettingsHelper.SaveEnableRuntimeDebugMode(RuntimeDebugMode.IsChecked.Value);
            DialogResult = true;

        }

        private void OnLinkButtonClick(object sender, RoutedEventArgs e)
        {
            // The URL comes from a resource string and is opened through ProcessHelper inside the
            // window's dispatcher helper.
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                Common.Helpers.ProcessHelper.OpenPath(ResourcesHelper.GetValue("_General_Https_obdenix_com_en_"));
            });
        }

        private void OnVersionHistoryButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                Common.Helpers.ProcessHelper.OpenPath(ResourcesHelper.GetValue("AboutDialog_Https_help_obdenix_com_misc_06_en_version_history_html"));
            });
        }

        /// <summary>
        /// This handler only asks for a restart. It saves nothing itself.
        /// </summary>
        private void UseW10Boxes_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxHelper.Show(MainWindow.Current, ResourcesHelper.GetValue("_General_PleaseRestartTheObdenixDesignerForTheChangesToTakeEffect_"));
        }

        private void DebugFunctions_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxHelper.Show(MainWindow.Current, ResourcesHelper.GetValue("_General_PleaseRestartTheObdenixDesignerForTheChangesToTakeEffect_"));
        }

        private void RuntimeDebugMode_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation is asked only when the mode is switched on. Switching it off needs no
            // prompt.
            if (RuntimeDebugMode.IsChecked.Value)
            {
                var selection = MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouReallyWantToSwitchToDebugMode_DatasourcesWillUseCachedD"),
                     new()
                     {
                        { ResourcesHelper.GetValue("_General_Yes"), 1 },
                        { ResourcesHelper.GetValue("_General_Cancel"), 0 },
                     });

                // Yes maps to 1 and Cancel to 0, so Cancel, or any other result of zero or less,
                // unchecks the box again. The setting itself is saved only by OK.
                if (selection <= 0)
                {
                    RuntimeDebugMode.IsChecked = false;
                    return;
                }
            }


        }


        private void OnErrorFeedbackCheckBoxClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                SettingsHelper.SaveErrorFeedbackFlag(ErrorFeedbackCheckBox.IsChecked.GetValueOrDefault());
                ErrorFeedbackCheckBox.IsChecked = SettingsHelper.ReadErrorFeedbackFlag();
            });
        }

        private void OnAllowEmptyPasswordsCheckBoxClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                var selected = AllowEmptyPasswordsCheckBox.IsChecked.GetValueOrDefault();
                // Only enabling needs confirmation. If the user declines, the checkbox goes back
                // to the stored value and nothing is saved.
                if (selected && !MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("AboutDialog_AllowingEmptyPasswordsForUsersExposesSecurityRisksAreYouSureToContinue")))
                {
                    AllowEmptyPasswordsCheckBox.IsChecked = SettingsHelper.ReadAllowEmptyPasswordUsers();
                    return;
                }
                SettingsHelper.SaveAllowEmptyPasswordUsers(selected);
                AllowEmptyPasswordsCheckBox.IsChecked = SettingsHelper.ReadAllowEmptyPasswordUsers();
            });
        }

        private void TouchpadOptimizedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                SettingsHelper.SaveTouchpadOptimized(TouchpadOptimizedCheckBox.IsChecked.GetValueOrDefault());
                TouchpadOptimizedCheckBox.IsChecked = SettingsHelper.ReadTouchpadOptmized();
            });
        }
    }
}
