/*
 * Lets the user choose the base data source for a query. On load it lists the names of the tabular
 * data elements, sorted, leaving out any element whose name equals QName, and it preselects the
 * saved source or the first entry. On OK, replacing a source that was already set needs the user's
 * confirmation; after that, Model.Source and Query.Path are both set to the chosen name.
 */
using System;
using System.Linq;
using System.Windows;

using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditQueryAppliedStepAddSourceDialog.xaml
    /// </summary>
    internal partial class EditQueryAppliedStepAddSourceDialog : Obdenix.Designer.Views.AppliedStepDialog<QueryListElementAppliedStepAddSourceInfo>
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="EditQueryAppliedStepAddSourceDialog"/> class.
        /// </summary>
        /// <param name="model">The applied step that should be manipulated in the dialog.</param>
        /// <param name="query">The query with its metadata.</param>
        public EditQueryAppliedStepAddSourceDialog(QueryListElementAppliedStepAddSourceInfo model, QueryListElementInfo query)
            : base(model, query)
        {
            InitializeComponent();
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Perform all loaded logic.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // Get data sources
                var dataSources = ObdenixProject.Package.Data.Elements
                    .Where(i => !i.Name.Equals(this.QName) && i.GetElementCategory() == Obdenix.Designer.DataModels.DataElementInfoCategories.Tabular)
                    .ToArray()
                    .Select(i => i.Name)
                    .OrderBy(i => i)
                    .ToArray();

                // With nothing to choose, the combo box and OK are disabled and the focus moves to
                // Cancel, which is the only way out.
                if (dataSources.Length == 0)
                {
                    ListDataSourcesComboBox.IsEnabled = false;
                    OkButton.IsEnabled = false;
                    CancelButton.Focus();
                    return;
                }

                ListDataSourcesComboBox.ItemsSource = dataSources;
                if (Model.Source.IsNullOrEmpty())
                {
                    ListDataSourcesComboBox.SelectedIndex = 0;
                }
                else
                {
                    // If the saved name is no longer in the list, the selection stays negative and
                    // the check below falls back to the first entry.
                    ListDataSourcesComboBox.SelectedItem = Model.Source;
                }
                if (ListDataSourcesComboBox.SelectedIndex < 0)
                {
                    ListDataSourcesComboBox.SelectedIndex = 0;
                }
                ListDataSourcesComboBox.Focus();
            });
        }

        /// <summary>
        /// Perform OK button click logic.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                var dataSourceName = this.ListDataSourcesComboBox.SelectedItem as string;
                // The item is read first; the index check decides whether a selection exists at
                // all.
                if (this.ListDataSourcesComboBox.SelectedIndex < 0)
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAddSourceDialog_PleaseFirstSelectADataSourceFromTheListAsBaseListForTheDataf"));
                    return;
                }

                // Setting a source for the first time needs no prompt; only a change from an
                // existing, different source asks for confirmation.
                if (!Model.Source.IsNullOrEmpty())
                {
                    // A null selection is compared as an empty string, so the call cannot fail on
                    // null.
                    if (!Model.Source.Equals(dataSourceName ?? string.Empty)
                        && !Obdenix.Designer.Helpers.MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditQueryAppliedStepAddSourceDialog_TheBaseDataSourceOfThisDataflowWillBeChanged_ThisMayCauseErr", "\n\n")))
                    {
                        return;
                    }
                }

                // The step's source and the query's path are updated together so that both name
                // the same data source.
                Model.Source = dataSourceName;
                Query.Path = dataSourceName;
                this.DialogResult = true;
            });
        }

        /// <summary>
        /// Perform Cancel button click logic.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // False tells the caller to discard the edit, and neither Model.Source nor
                // Query.Path has been changed.
                this.DialogResult = false;
            });
        }

        #endregion
    }
}
