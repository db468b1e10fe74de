/*
 * A dialog edits a join step: the user picks a right-hand list from the package, pairs left and
 * right key columns, picks a join type and can optionally choose which of the new columns to keep.
 * OnLoaded restores these choices from the model. CreateMatchingJoinColumnList rebuilds the key
 * pairs when the right list changes. JoinSources validates through BeforeJoinCheck, runs the
 * JoinHelper join and lists the columns it adds. OnOKButtonClick writes everything back to the
 * model as comma-separated name strings. The Initializing flag, JoinColumnBindings and
 * ChangeJoinedColumnsVisibility are shared state, and edits to the key pairs clear that flag once
 * loading is done.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Obdenix.Common.Core;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;

namespace Obdenix.Designer
{

    internal partial class EditQueryAppliedStepJoinDialog : AppliedStepDialog<QueryListElementAppliedStepJoinInfo>, INotifyPropertyChanged
    {

        #region Members

        /// <summary>
        /// Columns produced by the join that the left source lacks, with a per-column selection
        /// flag.
        /// </summary>
        private ObservableCollection<ColumnBinding> _joinedColumns;
        /// <summary>
        /// Backing field of the option that lets the user choose joined columns; key-pair edits
        /// after loading reset it to false.
        /// </summary>
        private bool _changeJoinedColumnsVisibility;
        /// <summary>
        /// Key column pairs; their list order gives the position of each name in the stored comma
        /// lists.
        /// </summary>
        private JoinColumnBindingCollection _joinColumnBindings;

        #endregion


        #region Events

        /// <summary>
        /// Raised by OnPropertyChanged from the three notifying properties below.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        #region Constructors

        /// <summary>
        /// All loading happens in OnLoaded rather than here, so the controls created by
        /// InitializeComponent exist first.
        /// </summary>
        public EditQueryAppliedStepJoinDialog(QueryListElementAppliedStepJoinInfo model,
            QueryListElementInfo query) : base(model, query)
        {
            InitializeComponent();
        }

        #endregion


        #region Methods

        #region Event Handlers

        /// <summary>
        /// Restores the dialog from the model; it returns early and disables OK when the query has
        /// no columns, and closes when no usable right list is offered.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(async () =>
            {
                // Initializing stays set while this block runs, which stops the combo selection
                // handler and ResetJoinedColumns from reacting to the setup changes below.
                using (DisposableSwitch.Set(value => Initializing = value))
                {
                    this.JoinColumnBindings = new JoinColumnBindingCollection();
                    // Any change to the key pairs after loading clears the joined-columns option,
                    // because the joined columns it relied on may no longer apply.
                    this.JoinColumnBindings.ListChanged += (o, args) =>
                    {
                        this.ResetJoinedColumns();
                    };
                    this.JoinedColumns = new ObservableCollection<ColumnBinding>();

                    // With no left columns no key pair can be formed, so only Cancel is left
                    // usable.
                    if (this.Columns is not { Count: > 0 })
                    {
                        this.LeftColumnNames = [];
                        this.OkButton.IsEnabled = false;
                        this.CancelButton.Focus();
                        return;
                    }

                    // The helper's return value decides whether any list exists to join with;
                    // false means there is nothing to edit.
                    if (!this.InitializeDataSourceNamesComboBox(this.DataSourceNamesComboBox, this.Model.RightSource))
                    {
                        await this.Dispatcher.BeginInvoke(() =>
                        {
                            MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditQueryAppliedStepJoinDialog_NoListAvailableThatMightBeUsedForTheJoinStep_"));
                        });
                        this.Close();
                        return;
                    }

                    // Left names come from the current query columns, not from the model, so stale
                    // stored names are filtered out below.
                    this.LeftColumnNames = this.Columns.Select(c => c.Name).ToArray();
                    this.JoinTypesComboBox.ItemsSource = Enum.GetValues(typeof(QueryListElementAppliedStepJoinInfoJoinTypes));
                    this.JoinTypesComboBox.SelectedItem = this.Model.JoinType;
                    // Falls back to the first enum value when the stored join type is not among
                    // the items.
                    if (this.JoinTypesComboBox.SelectedIndex < 0)
                    {
                        this.JoinTypesComboBox.SelectedIndex = 0;
                    }

                    var rightSource = this.DataSourceNamesComboBox.SelectedItem as string;
                    // Stored key pairs only make sense for the same right list; otherwise pairs
                    // are rebuilt by matching names.
                    if (rightSource.Equals(this.Model.RightSource))
                    {
                        var leftKeyColumnNames = this.Model.LeftKeyColumnNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        var rightKeyColumnNames = this.Model.RightKeyColumnNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        // Stored lists are parallel: "Id,Code" with "Id,Ref" gives pairs Id=Id and
                        // Code=Ref. Unequal lengths mean they cannot be paired, so name matching
                        // is used instead.
                        if (leftKeyColumnNames.Length == rightKeyColumnNames.Length && leftKeyColumnNames.Length <= this.LeftColumnNames.Length)
                        {
                            // false keeps name matching from adding pairs, so only the stored
                            // pairs are restored.
                            this.CreateMatchingJoinColumnList(rightSource, false);
                            for (var i = 0; i < leftKeyColumnNames.Length; i++)
                            {
                                var leftKeyColumnName = leftKeyColumnNames[i];
                                var rightKeyColumnName = rightKeyColumnNames[i];
                                // A stored pair whose name no longer exists on either side is
                                // dropped rather than shown with an invalid name.
                                if (this.LeftColumnNames.Contains(leftKeyColumnName) && this.RightColumnNames.Contains(rightKeyColumnName))
                                {
                                    this.JoinColumnBindings.Add(new JoinColumnBinding(this.LeftColumnNames, this.RightColumnNames) { LeftKeyColumnName = leftKeyColumnName, RightKeyColumnName = rightKeyColumnName });
                                }
                            }
                        }
                        else
                        {
                            this.CreateMatchingJoinColumnList(rightSource);
                        }
                    }
                    else
                    {
                        this.CreateMatchingJoinColumnList(rightSource);
                    }

                    // Set after the pairs are restored, so the ListChanged handler does not clear
                    // it; Initializing is still set at this point in any case.
                    this.ChangeJoinedColumnsVisibility = this.Model.ChangeJoinedColumnsVisibility;

                    // Computes the joined columns once so the stored column selection can be
                    // shown.
                    if (this.JoinColumnBindings.Count > 0 && this.JoinedColumns.Count <= 0)
                    {
                        this.JoinSources();
                    }
                }
            });
        }

        /// <summary>
        /// Rebuilds key pairs by matching names whenever the user picks another right list, but not
        /// while loading.
        /// </summary>
        private void OnDataSourceNamesComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (!this.Initializing && this.DataSourceNamesComboBox.SelectedIndex > -1)
                {
                    this.CreateMatchingJoinColumnList(this.DataSourceNamesComboBox.SelectedItem as string);
                }
            });
        }

        /// <summary>
        /// Removes the key pair shown in the row that holds the clicked button, found through its
        /// ListViewItem parent.
        /// </summary>
        private void OnJoinColumnsListBoxDeleteButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if ((sender as System.Windows.Controls.Button).GetParent<ListViewItem>().Content is JoinColumnBinding selectedItem)
                {
                    this.JoinColumnBindings.Remove(selectedItem);
                }
            });
        }

        /// <summary>
        /// Adds a pair of the first left and first right column for the user to adjust; nothing is
        /// added while either side has no columns.
        /// </summary>
        private void OnJoinColumnsListBoxAddButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (this.LeftColumnNames.Length != 0 && this.RightColumnNames.Length != 0)
                {
                    this.JoinColumnBindings.Add(new JoinColumnBinding(this.LeftColumnNames, this.RightColumnNames) { LeftKeyColumnName = this.LeftColumnNames[0], RightKeyColumnName = this.RightColumnNames[0] });
                }
            });
        }

        /// <summary>
        /// Resolves names against the query columns, skipping blank, unknown and duplicate ones;
        /// returns whether at least one column was found.
        /// </summary>
        private bool TryGetRelevantColumns(List<string> columnNames, out List<ListElementColumnInfo> columns)
        {
            columns = [];
            if (columnNames?.Count > 0)
            {
                foreach (var n in columnNames.Where(n => !n.IsNullOrWhiteSpace()))
                {
                    // The null check below handles names that the indexer does not resolve.
                    var c = this.Columns[n];
                    if (c != null && !columns.Contains(c))
                    {
                        columns.Add(c);
                    }
                }
            }
            // An empty or null name list yields false, so JoinSources adds no joined columns.
            return columns.Count > 0;
        }

        /// <summary>
        /// Gathers the current choices from the controls and key pairs, runs the join, then
        /// reselects the joined columns named in the model's stored selection.
        /// </summary>
        private void JoinSources()
        {
            var joinType = (QueryListElementAppliedStepJoinInfoJoinTypes)this.JoinTypesComboBox.SelectedItem;
            var leftKeyColumnNames = this.JoinColumnBindings.Select(c => c.LeftKeyColumnName).ToList();
            var rightSource = this.DataSourceNamesComboBox.SelectedItem as string;
            var rightKeyColumnNames = this.JoinColumnBindings.Select(c => c.RightKeyColumnName).ToList();
            this.JoinSources(joinType, rightSource, leftKeyColumnNames, rightKeyColumnNames);
            // The stored string also holds left column names; those find no match among
            // JoinedColumns and are ignored.
            if (this.Model.SelectedColumnsNames.IsNotNullOrEmpty())
            {
                var selectedColumnsNames = this.Model.SelectedColumnsNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < selectedColumnsNames.Length; i++)
                {
                    var colName = selectedColumnsNames[i];
                    var c = this.JoinedColumns.FirstOrDefault(c => c.Name == colName);
                    if (c != null)
                    {
                        c.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds JoinedColumns from a preview join; on failed validation it also clears the
        /// joined-columns option.
        /// </summary>
        private void JoinSources(QueryListElementAppliedStepJoinInfoJoinTypes joinType, string rightSource,
                                 List<string> leftKeyColumnNames, List<string> rightKeyColumnNames)
        {
            // Cleared first, so every early return leaves an empty list rather than stale columns.
            this.JoinedColumns.Clear();
            if (!this.BeforeJoinCheck())
            {
                this.ResetJoinedColumns();
                return;
            }

            var right = ObdenixProject.Package.Data.Elements.FirstOrDefault(n => n.Name == rightSource);
            if (right == null)
            {
                return;
            }

            // An empty collection is passed to each join helper as the preview argument for the
            // right list.
            var pinnedRightListForPreview = new ObjectElementInfoCollection();

            // Only the left key names are checked here; the right key names are checked in
            // BeforeJoinCheck.
            if (this.TryGetRelevantColumns(leftKeyColumnNames, out var columns))
            {
                ListElementInfo joinedList = null;
                if (joinType == QueryListElementAppliedStepJoinInfoJoinTypes.InnerJoin)
                {
                    joinedList = JoinHelper.InnerJoin(this.Columns, pinnedRightListForPreview, right as ListElementInfo, leftKeyColumnNames.ToArray(), rightKeyColumnNames.ToArray());
                }
                else if (joinType == QueryListElementAppliedStepJoinInfoJoinTypes.FullJoin)
                {
                    joinedList = JoinHelper.FullJoin(this.Columns, pinnedRightListForPreview, right as ListElementInfo, leftKeyColumnNames.ToArray(), rightKeyColumnNames.ToArray());
                }
                else if (joinType == QueryListElementAppliedStepJoinInfoJoinTypes.LeftJoin)
                {
                    joinedList = JoinHelper.LeftJoin(this.Columns, pinnedRightListForPreview, right as ListElementInfo, leftKeyColumnNames.ToArray(), rightKeyColumnNames.ToArray());
                }
                else if (joinType == QueryListElementAppliedStepJoinInfoJoinTypes.RightJoin)
                {
                    joinedList = JoinHelper.RightJoin(this.Columns, pinnedRightListForPreview, right as ListElementInfo, leftKeyColumnNames.ToArray(), rightKeyColumnNames.ToArray());
                }
                else
                {
                    // Reached only by an enum value not handled by the four branches above.
                    throw new InvalidOperationException($"The join type '{joinType}' is currently not supported.");
                }
                if (joinedList == null)
                {
                    return;
                }

                // Keeps only columns that the left source does not already have, e.g. left A,B
                // joined with right B,C gives A,B,C and lists just C.
                foreach (var column in joinedList.Columns)
                {
                    if (!this.Columns.Any(c => c.Name == column.Name))
                    {
                        this.JoinedColumns.Add(new ColumnBinding { Name = column.Name, IsSelected = false });
                    }
                }
            }
        }

        /// <summary>
        /// Shows an error and focuses the control at fault on the first failed rule: right list
        /// chosen, 1 to 5 key pairs, right element is a list, and matching key data types.
        /// </summary>
        private bool BeforeJoinCheck()
        {
            if (this.DataSourceNamesComboBox.SelectedIndex < 0)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepJoinDialog_SpecifyJoinList_"));
                this.DataSourceNamesComboBox.Focus();
                return false;
            }

            if (this.JoinColumnBindings.Count == 0)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepJoinDialog_SpecifyJoinColumn_"));
                this.JoinColumnsListBox.Focus();
                return false;
            }

            // Five pairs pass; a sixth fails.
            if (this.JoinColumnBindings.Count > 5)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepJoinDialog_SpecifyAMaximumOf5JoinColumns_"));
                this.JoinColumnsListBox.Focus();
                return false;
            }

            var rightSource = this.DataSourceNamesComboBox.SelectedItem as string;
            var rightList = ObdenixProject.Package.Data.Elements[rightSource] as ListElementInfo;
            if (rightList == null)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepJoinDialog_SelectedJoinListIsNotValid_"));
                this.DataSourceNamesComboBox.Focus();
                return false;
            }

            // Compares the data type of each left key column with its right partner; one mismatch
            // rejects the whole join.
            foreach (var condition in this.JoinColumnBindings)
            {
                var leftKeyColumn = this.Columns[condition.LeftKeyColumnName];
                var rightKeyColumn = rightList.Columns[condition.RightKeyColumnName];
                if (leftKeyColumn.DataType != rightKeyColumn.DataType)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepJoinDialog_AtLeastForOneJoinColumnTheKeyDataTypesAreNotMatching_"));
                    this.DataSourceNamesComboBox.Focus();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Target of the ListChanged handler; it does nothing during loading so restored settings
        /// survive.
        /// </summary>
        private void ResetJoinedColumns()
        {
            this.TryRun(() =>
            {
                if (!this.Initializing)
                {
                    this.ChangeJoinedColumnsVisibility = false;
                }
            });
        }

        /// <summary>
        /// Works on a copy of the collection; only IsSelected changes, so each row updates through
        /// its own notification.
        /// </summary>
        private void OnSelectAllButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.JoinedColumns.ToList().ForEach(c => c.IsSelected = true);
                this.JoinedColumnsListView.Focus();
            });
        }

        private void OnDeselectAllButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.JoinedColumns.ToList().ForEach(c => c.IsSelected = false);
                this.JoinedColumnsListView.Focus();
            });
        }

        /// <summary>
        /// Shows the joined-column table at twice its row share and the selection buttons only if
        /// the option is still set after JoinSources, which may clear it on failed validation.
        /// </summary>
        private void OnJoinSourcesCheck(object sender, System.Windows.RoutedEventArgs e)
        {
            this.JoinSources();
            if (this.ChangeJoinedColumnsVisibility)
            {
                this.ColumnsTableRow.Height = new System.Windows.GridLength(2.0, System.Windows.GridUnitType.Star);
                this.SelectionButtonsPanel.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Hiding the choice means keeping every joined column, so all are marked selected.
        /// </summary>
        private void OnJoinSourcesUncheck(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ColumnsTableRow.Height = new System.Windows.GridLength(0.0);
            this.SelectionButtonsPanel.Visibility = System.Windows.Visibility.Hidden;
            foreach (var c in this.JoinedColumns)
            {
                c.IsSelected = true;
            }
        }

        /// <summary>
        /// Validates first, so a failed check leaves the model unchanged and the dialog open.
        /// </summary>
        private void OnOKButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (!this.BeforeJoinCheck())
                {
                    return;
                }

                this.Model.JoinType = (QueryListElementAppliedStepJoinInfoJoinTypes)this.JoinTypesComboBox.SelectedItem;
                this.Model.LeftKeyColumnNames = string.Join(",", this.JoinColumnBindings.Select(c => c.LeftKeyColumnName));
                this.Model.RightSource = this.DataSourceNamesComboBox.SelectedItem as string;
                this.Model.RightKeyColumnNames = string.Join(",", this.JoinColumnBindings.Select(c => c.RightKeyColumnName));
                this.Model.ChangeJoinedColumnsVisibility = this.ChangeJoinedColumnsVisibility;
                // Without the option, the joined columns are recomputed so every one of them is
                // saved as selected.
                if (!this.ChangeJoinedColumnsVisibility)
                {
                    this.JoinSources();
                    foreach (var c in this.JoinedColumns)
                    {
                        c.IsSelected = true;
                    }
                }

                // The saved selection is the left column names, a comma, then the selected joined
                // names; e.g. A,B with C selected gives "A,B,C", and with none selected gives
                // "A,B,", whose empty last part is dropped by RemoveEmptyEntries when read back.
                var relevantColumnNames = string.Join(",", this.Columns.ForEach(c => c.Name));
                var seletedColumnNames = string.Join(",", this.JoinedColumns.Where(c => c.IsSelected).ForEach(c => c.Name));
                this.Model.SelectedColumnsNames = relevantColumnNames + "," + seletedColumnNames;
                this.DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.DialogResult = false;
            });
        }

        #endregion

        /// <summary>
        /// Clears the key pairs, loads the right list's column names and, if addJoinColumns is
        /// true, pairs every left name that also exists on the right.
        /// </summary>
        private void CreateMatchingJoinColumnList(string rightSource, bool addJoinColumns = true)
        {
            // Clearing raises ListChanged, so after loading the joined-columns option is also
            // cleared.
            this.JoinColumnBindings.Clear();

            // A null source is looked up as an empty name; if the element is not a list,
            // RightColumnNames keeps its previous value.
            var selectedRightList = ObdenixProject.Package.Data.Elements[rightSource ?? string.Empty] as ListElementInfo;
            if (selectedRightList != null)
            {
                this.RightColumnNames = selectedRightList.Columns.Select(c => c.Name).ToArray();

                // E.g. left Id,Name,Age and right Id,Age,City give pairs Id=Id and Age=Age, in
                // left column order.
                if (addJoinColumns)
                {
                    foreach (var name in this.LeftColumnNames ?? System.Array.Empty<string>())
                    {
                        if (this.RightColumnNames.Contains(name))
                        {
                            this.JoinColumnBindings.Add(new JoinColumnBinding(this.LeftColumnNames, this.RightColumnNames) { LeftKeyColumnName = name, RightKeyColumnName = name });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Public so WPF bindings on the dialog's own properties see changes to them.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion


        #region Properties

        #region Auxiliary

        /// <summary>
        /// Set from the DisposableSwitch in OnLoaded; while true, combo selection changes and key
        /// pair edits do not rebuild pairs or clear the joined-columns option.
        /// </summary>
        protected bool Initializing { get; set; }

        /// <summary>
        /// Set in OnLoaded; an empty array when the query has no columns.
        /// </summary>
        protected string[] LeftColumnNames { get; set; }

        protected string[] RightColumnNames { get; set; }

        #endregion


        /// <summary>
        /// Replacing the collection raises a change notification; items added or removed later are
        /// reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ColumnBinding> JoinedColumns
        {
            get { return this._joinedColumns; }
            set { this._joinedColumns = value; this.OnPropertyChanged("JoinedColumns"); }
        }

        /// <summary>
        /// Read by OnJoinSourcesCheck and OnOKButtonClick to decide whether the user's column
        /// choice applies.
        /// </summary>
        public bool ChangeJoinedColumnsVisibility
        {
            get { return this._changeJoinedColumnsVisibility; }
            set { this._changeJoinedColumnsVisibility = value; this.OnPropertyChanged("ChangeJoinedColumnsVisibility"); }
        }

        public JoinColumnBindingCollection JoinColumnBindings
        {
            get { return _joinColumnBindings; }
            set { _joinColumnBindings = value; OnPropertyChanged("JoinColumnBindings"); }
        }

        #endregion


        #region ViewModels

        /// <summary>
        /// One key pair row; it carries the name arrays of both sides so that each row can offer
        /// the available columns.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Name}")]
        public class JoinColumnBinding : ViewModelBase
        {

            #region Members

            private string _leftKeyColumnName;
            private string _rightKeyColumnName;

            #endregion


            #region Constructors

            /// <summary>
            /// Stores the given arrays as they are; pairs are rebuilt whenever the right list
            /// changes, so they match the current sources.
            /// </summary>
            public JoinColumnBinding(string[] leftColumnNames, string[] rightColumnNames)
            {
                this.LeftColumnNames = leftColumnNames;
                this.RightColumnNames = rightColumnNames;
            }

            #endregion


            #region Properties

            public string LeftKeyColumnName
            {
                get { return this._leftKeyColumnName; }
                set { this.SetProperty(value, ref this._leftKeyColumnName); }
            }

            public string RightKeyColumnName
            {
                get { return this._rightKeyColumnName; }
                set { this.SetProperty(value, ref this._rightKeyColumnName); }
            }

            public string[] LeftColumnNames { get; }

            public string[] RightColumnNames { get; }

            #endregion
        }


        /// <summary>
        /// A BindingList, so edits to the pairs raise ListChanged for the dialog.
        /// </summary>
        public class JoinColumnBindingCollection : BindingList<JoinColumnBinding>;


        /// <summary>
        /// One joined column with a selection flag; the OK handler uses IsSelected to choose which
        /// names are saved.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Name}")]
        public class ColumnBinding : ViewModelBase
        {

            #region Members

            private bool _isSelected;
            private string _name;

            #endregion


            #region Properties

            public bool IsSelected
            {
                get { return this._isSelected; }
                set { this.SetProperty(value, ref this._isSelected); }
            }

            public string Name
            {
                get { return this._name; }
                set { this.SetProperty(value, ref this._name); }
            }

            #endregion
        }

        #endregion
    }
}
