/*
 * Edits a union step by choosing the name of another list to combine with the query. On load, an
 * empty column set disables OK. If InitializeDataSourceNamesComboBox reports no fitting list, a
 * message is shown and the dialog closes. OK accepts the choice only when an item is selected and
 * the project element with that name is a ListElementInfo, then stores the name in UnionSource.
 * The nested JoinColumnBinding types hold left and right key column names, together with the
 * arrays of names to choose them from.
 */
using Obdenix.Common.Core;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Properties;
using Obdenix.Designer.Views;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer;

/// <summary>
/// Interaction logic for EditQueryAppliedStepUnionDialog.xaml
/// </summary>
internal partial class EditQueryAppliedStepUnionDialog : AppliedStepDialog<QueryListElementAppliedStepUnionInfo>
{
    /// <summary>
    /// Set through DisposableSwitch for the scope of the load body in OnLoaded.
    /// </summary>
    protected bool Initializing { get; set; }

    public EditQueryAppliedStepUnionDialog(QueryListElementAppliedStepUnionInfo model, QueryListElementInfo query) 
        : base(model, query)
    {
        this.InitializeComponent();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.TryRun(async () =>
        {
            using var initializing = DisposableSwitch.Set(value => this.Initializing = value);

            // Without query columns no union can be set up, so OK is disabled and only Cancel
            // remains useful.
            if (this.Columns == null ||
                this.Columns.Count == 0)
            {
                this.OkButton.IsEnabled = false;
                this.CancelButton.Focus();
                return;
            }

            // The combo box is filled with the stored UnionSource passed in; false means no list
            // fits.
            if (!this.InitializeDataSourceNamesComboBox(this.DataSourceNamesComboBox, this.Model.UnionSource))
            {
                // The message is posted through the dispatcher and awaited, so Close runs only
                // after that operation has finished.
                await this.Dispatcher.BeginInvoke(() =>
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditQueryAppliedStepUnionDialog_NoFittingListAvailable_"));
                });

                this.Close();
            }
        });
    }

    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // SelectedIndex below zero means no list was chosen.
            if (this.DataSourceNamesComboBox.SelectedIndex < 0)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepUnionDialog_OtherListIsMissing_"));
                this.DataSourceNamesComboBox.Focus();
                return;
            }

            var dataSource = this.DataSourceNamesComboBox.SelectedItem as string;

            // Looks the chosen name up among the project's data elements and rejects it unless
            // that element is a ListElementInfo.
            if (ObdenixProject.Package.Data.Elements[dataSource] is not ListElementInfo)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepUnionDialog_OtherListIsNotValid_"));
                this.DataSourceNamesComboBox.Focus();
                return;
            }

            this.Model.UnionSource = dataSource;
            this.DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            this.DialogResult = false;
        });
    }

    public class JoinColumnBindingCollection : ObservableCollection<JoinColumnBinding>;
    [DebuggerDisplay("{Name}")]
    public class JoinColumnBinding: ViewModelBase
    {
        private string _leftKeyColumnName;

        public string LeftKeyColumnName
        {
            get => this._leftKeyColumnName;
            set
            {
                this.SetProperty(value, ref this._leftKeyColumnName);
            }
        }

        private string _rightKeyColumnName;

        public string RightKeyColumnName
        {
            get => this._rightKeyColumnName;
            set
            {
                this.SetProperty(value, ref this._rightKeyColumnName);
            }
        }

        public string[] LeftColumnNames
        {
            get;
        }

        public string[] RightColumnNames
        {
            get;
        }

        /// <summary>
        /// The arrays are kept as given and exposed read-only; only the two key names can change
        /// and raise notifications.
        /// </summary>
        public JoinColumnBinding(string[] leftColumnNames, string[] rightColumnNames)
        {
            this.LeftColumnNames = leftColumnNames;
            this.RightColumnNames = rightColumnNames;
        }
    }
}
