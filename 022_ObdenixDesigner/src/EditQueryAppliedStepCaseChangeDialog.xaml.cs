/*
 * Edits the case-change step of a query. On load it fills the columns combo box, where only
 * string-typed columns are offered. OK validates that choice, copies SelectedCase into the model
 * and closes with a true result. Cancel closes with a false result. The constructor seeds
 * SelectedCase from the model's CaseType, and its setter raises PropertyChanged so bound controls
 * follow later changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Core;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;

namespace Obdenix.Designer
{
    internal partial class EditQueryAppliedStepCaseChangeDialog : AppliedStepDialog<QueryListElementAppliedStepCaseChangeInfo>, INotifyPropertyChanged
    {
        #region Event handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The predicate admits only columns whose DataType is String, so columns of other
                // types never appear in the combo box.
                InitializeColumnsComboBox(ColumnsComboBox, OkButton, CancelButton, true,
                                            (c) => c.DataType == DataElementInfoTypes.String);
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // validate dialog

                if (!TryValidateColumnsComboBox(ColumnsComboBox))
                {
                    // Returning without setting DialogResult leaves the window open so the user
                    // can correct the selection.
                    return;
                }

                // CaseType is written only after validation succeeds, so a failed attempt leaves
                // the model's case untouched.
                Model.CaseType = SelectedCase;

                // all inputs are valid -> close this window with a true result

                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // close this window with a false result

                DialogResult = false;
            });
        }

        #endregion // Event handlers

        #region Constructor

        public EditQueryAppliedStepCaseChangeDialog(QueryListElementAppliedStepCaseChangeInfo model, QueryListElementInfo query)
            : base(model, query)
        {
            InitializeComponent();

            // Runs after InitializeComponent, so the property change is raised once the window's
            // content has been created.
            SelectedCase = model.CaseType;
        }

        #endregion Constructor

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private TextCaseTypes _selectedCase;
        public TextCaseTypes SelectedCase
        {
            get { return _selectedCase; }
            set
            {
                _selectedCase = value;
                // The string must match the property name exactly, or bindings on SelectedCase
                // will not refresh.
                OnPropertyChanged("SelectedCase");
            }
        }

        #endregion
    }
}
