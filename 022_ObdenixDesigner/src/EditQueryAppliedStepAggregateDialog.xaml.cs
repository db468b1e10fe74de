/*
 * Edits an aggregate applied step. On load it turns the model's comma-separated Groups, its
 * '#'-separated Functions entries and its JSON TimeBasedAggData into the bindable GroupBindings
 * and FunctionBindings collections and the time-based input fields; on OK it validates the user's
 * choices and writes those three model values back. The dialog has two exclusive modes: grouping
 * by selected columns, and time-based grouping on one string column. Each mode's check handler
 * unchecks and disables the other. GroupBindingCollection keeps selected columns ahead of
 * unselected ones, so the selected prefix is the group order that gets saved, and each
 * FunctionBinding offers column choices from the name arrays that OnLoaded fills.
 */
using Newtonsoft.Json;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.ScrollAxis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditQueryAppliedStepAggregateDialog.xaml
    /// </summary>
    internal partial class EditQueryAppliedStepAggregateDialog : AppliedStepDialog<QueryListElementAppliedStepAggregateInfo>
    {
        /// <summary>
        /// Names of all columns, filled in OnLoaded and shared by reference with every
        /// FunctionBinding; it stays null when there are no columns.
        /// </summary>
        private string[] _columns;
        /// <summary>
        /// Names of the Number columns only; these are the column choices for every function type
        /// except DistCount, and the first entry is the default column for a new Sum row.
        /// </summary>
        private string[] _columnsOfTypeNumber;
        /// <summary>
        /// Default pattern for both the input and the output date format when time-based mode is
        /// turned on without saved data; it orders hours, minutes and seconds before day, month and
        /// year.
        /// </summary>
        private const string DefaultTimeAggInputOutputFormat = "HH:mm:ss dd.MM.yyyy";
        private const string DefaultTimeAggStartTime = "00:00:00 01.01.2023";
        /// <summary>
        /// Default interval in seconds, so a new time-based aggregation uses 3600 s, one-hour
        /// buckets.
        /// </summary>
        private const int DefaultTimeAggInterval = 3600;

        /// <summary>
        /// Gets all value sources
        /// </summary>
        public IEnumerable<ListSortDirection> ListSortDirectionEnumTypeValues
        {
            get
            {
                // Enumerates the ListSortDirection values, Ascending and Descending, as a bindable
                // sequence.
                return System.Enum.GetValues(typeof(ListSortDirection)).Cast<ListSortDirection>();
            }
        }

        /// <summary>
        /// Gets or sets the column bindings for the list box displaying the chosen group columns
        /// </summary>
        public GroupBindingCollection GroupBindings
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the column bindings for the list box displaying the chosen aggregate functions
        /// </summary>
        public FunctionBindingCollection FunctionBindings
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref=EditQueryAppliedStepAggregateDialog/> class
        /// </summary>
        public EditQueryAppliedStepAggregateDialog(QueryListElementAppliedStepAggregateInfo model, QueryListElementInfo query) : base(model, query)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised when the dialog has been loaded
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // With no columns there is nothing to group or aggregate, so the dialog can only
                // be cancelled, and GroupBindings, FunctionBindings and both name arrays stay
                // null.
                if (Columns == null || Columns.Count == 0)
                {
                    GroupsListBox.IsEnabled = false;

                    OkButton.IsEnabled = false;

                    CancelButton.Focus();

                    return;
                }

                _columns = Columns.Select(c => c.Name).ToArray();
                _columnsOfTypeNumber = Columns.Where(c => c.DataType == DataElementInfoTypes.Number).Select(c => c.Name).ToArray();

                GroupBindings = new GroupBindingCollection();

                // Only String columns are offered as the time column, because time-based mode
                // reads the timestamps as text using the input format.
                TimeBasedComboColumnNames.ItemsSource = Columns.Where(c => c.DataType == DataElementInfoTypes.String).Select(c => c.Name).ToArray();

                if (!Model.Groups.IsNullOrEmpty())
                {
                    // Empty segments are dropped, so "A,,B" yields the two names A and B.
                    var groups = Model.Groups.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    // Time-based data is only read when Groups is non-empty; in that case no
                    // column is marked as selected, and all columns are listed below as
                    // unselected.
                    if (Model.TimeBasedAggData != null)
                    {
                        var test = JsonConvert.DeserializeObject<QueryListElementTimeAggregationDefinition>(Model.TimeBasedAggData);

                        // The saved group column has the form "column;suffix", so only the part
                        // before the first ';' is the real column to select.
                        var columnName = test.GroupColumn.Split(';')[0];
                        TimeBasedComboColumnNames.SelectedItem = columnName;
                        TxtStartTime.Text = test.StartTime;
                        TxtOutputFormat.Text = test.OutputDateFormat;
                        TxtInputFormat.Text = test.InputDateFormat;
                        TxtInterval.Text = test.IntervalInSeconds;
                        // The fields are filled before checking the box; because the model already
                        // holds time-based data, the checked handler then keeps these loaded
                        // values instead of writing the defaults.
                        ChkTimeBasedAggregation.IsChecked = true;
                    }
                    else
                    {
                        foreach (var name in groups)
                        {
                            // Saved group names that no longer match a column are dropped
                            // silently; matching ones are added selected, in their saved order, so
                            // that order survives the re-sorting.
                            ListElementColumnInfo column = Columns.FirstOrDefault(c => c.Name == name);
                            if (column != null)
                            {
                                GroupBindings.Add(new GroupBinding
                                {
                                    Name = column.Name,
                                    IsSelected = true
                                });
                            }
                        }
                    }
                    // Adds every column not yet listed as an unselected entry, so the list always
                    // shows each column exactly once.
                    Columns.ForEach(c =>
                    {
                        if (GroupBindings.Any(g => g.Name == c.Name) == false)
                        {
                            GroupBindings.Add(new GroupBinding
                            {
                                Name = c.Name
                            });
                        }
                    });
                }
                else
                {
                    Columns.ForEach(c =>
                    {
                        GroupBindings.Add(new GroupBinding
                        {
                            Name = c.Name
                        });
                    });
                }

                GroupsListBox.ItemsSource = GroupBindings;

                GroupsListBox.Focus();

                // Checking this box runs GroupAggregation_OnChecked, which disables and unchecks
                // time-based mode; it is only checked when at least one saved group was restored.
                GroupAggregation.IsChecked = GroupBindings.Any(b => b.IsSelected);

                FunctionBindings = new FunctionBindingCollection();

                if (!Model.Functions.IsNullOrEmpty())
                {
                    // Each entry is "Type|Alias" or "Type|Alias|Column"; for example
                    // "Sum|Total|Price#Count|Rows" yields a Sum over Price named Total and a Count
                    // named Rows.
                    foreach (string element in Model.Functions.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Empty parts are removed, so "Sum||Price" becomes two parts and is read
                        // as a function whose alias is Price; entries with any other part count
                        // are skipped.
                        var parts = element.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 2)
                        {
                            FunctionBindings.Add(new FunctionBinding(_columns, _columnsOfTypeNumber)
                            {
                                Type = (AggregateFunctions)System.Enum.Parse(typeof(AggregateFunctions), parts[0]),
                                AliasName = parts[1]
                            });
                        }
                        else if (parts.Length == 3)
                        {
                            FunctionBindings.Add(new FunctionBinding(_columns, _columnsOfTypeNumber)
                            {
                                Type = (AggregateFunctions)System.Enum.Parse(typeof(AggregateFunctions), parts[0]),
                                AliasName = parts[1],
                                Name = parts[2]
                            });
                        }
                    }
                }

                FunctionsListBox.ItemsSource = FunctionBindings;

                // An empty function list is never shown; a default row is added so the user starts
                // with one function.
                if (FunctionsListBox.View.Records.Count == 0)
                {
                    AddItemToFunctionsListBox();
                }

                FunctionsListBox.Focus();
            });
        }

        /// <summary>
        /// Raised when a move button has been clicked in the group listbox
        /// </summary>
        private void OnGroupsListBoxMoveButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                var button = sender as Button;
                // The button's Tag carries the command text, "MoveUp" or "MoveDown".
                var command = button.Tag as string;

                // The clicked button sits inside a list item whose content is the GroupBinding to
                // move.
                var item = button.GetParent<ListViewItem>().Content as GroupBinding;
                var index = GroupBindings.IndexOf(item);

                if (command == "MoveUp")
                {
                    // An item only moves past a neighbour that is selected, so the selected group
                    // order can be rearranged without mixing unselected columns into it. MoveItem
                    // does not re-sort, so the new order stays.
                    if (index > 0 && GroupBindings[index - 1].IsSelected)
                    {
                        GroupBindings.Move(index, index - 1);
                    }
                }
                else if (command == "MoveDown")
                {
                    if (index < GroupBindings.Count - 1 && GroupBindings[index + 1].IsSelected)
                    {
                        GroupBindings.Move(index, index + 1);
                    }
                }
            });
        }

        private void OnFunctionsListBoxDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                var button = sender as Button;

                // Clicks whose button has no FunctionBinding as its data context are ignored.
                if (!(button?.DataContext is FunctionBinding item))
                {
                    return;
                }

                FunctionBindings.Remove(item);
            });
        }

        private void OnUpdateAliasNameButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                var button = sender as Button;

                if (!(button?.DataContext is FunctionBinding item))
                {
                    return;
                }

                // Builds the default alias for the row: a Count gets "Count1", other functions get
                // column, type and "1", e.g. Name "Price" with Type Sum gives "PriceSum1".
                string alias = item.Type == AggregateFunctions.Count ? $"{item.Type}1" : $"{item.Name}{item.Type}1";
                if (item.AliasName != alias)
                {
                    // The alias is only replaced when it differs. The names passed on for
                    // uniqueness include this row's own current alias.
                    item.AliasName = GetUniqueAliasName(alias);
                }
            });
        }

        /// <summary>
        /// Adds an empty item to the list box for aggregate functions
        /// </summary>
        private void AddItemToFunctionsListBox()
        {
            WindowExtensions.TryRun(this, () =>
            {
                // The null check covers the case where OnLoaded returned early and the array was
                // never built; columnName then falls back to an empty string.
                var columnName = _columnsOfTypeNumber?.Length > 0 ? _columnsOfTypeNumber[0] : string.Empty;

                FunctionBinding item = null;
                // With a numeric column available, the new row sums the first one, e.g. "Amount"
                // gives alias "AmountSum1"; otherwise it is a Count, which needs no column.
                if (columnName.Length > 0)
                {
                    FunctionBindings.Add(item = new FunctionBinding(_columns, _columnsOfTypeNumber)
                    {
                        Type = AggregateFunctions.Sum,
                        Name = columnName,
                        AliasName = GetUniqueAliasName($"{columnName}Sum1")
                    });
                }
                else
                {
                    FunctionBindings.Add(item = new FunctionBinding(_columns, _columnsOfTypeNumber)
                    {
                        Type = AggregateFunctions.Count,
                        Name = columnName,
                        AliasName = GetUniqueAliasName("Count1")
                    });
                }
                // The new row is located in the grid and scrolled into view, so a row added at the
                // bottom of a long list is visible.
                var rowIndex = GridIndexResolver.ResolveToRowIndex(FunctionsListBox, item);
                var columnIndex = GridIndexResolver.ResolveToStartColumnIndex(FunctionsListBox);
                FunctionsListBox.ScrollInView(new RowColumnIndex(rowIndex, columnIndex));
            });
        }

        /// <summary>
        /// Raised when the add list box item button for the list box containing the aggregate functions has been clicked
        /// </summary>
        private void OnFunctionsListBoxAddButtonClick(object sender, RoutedEventArgs e)
        {
            AddItemToFunctionsListBox();
        }

        /// <summary>
        /// Raised when the ok button has been clicked
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // Holds "column;GUID" when time-based mode is active; it is used both as the
                // synthetic group name and as GroupColumn in the saved JSON.
                string timeAggregationRenamedColumn = string.Empty; //needed for time based aggregation kind
                // Local set of groups to validate and save; in time-based mode it is swapped for a
                // single synthetic group while the shown list stays untouched.
                var groupBindings = GroupBindings;

                if (ChkTimeBasedAggregation.IsChecked == true) //StartTime and Interval might be code
                {
                    // The time-based fields are checked in screen order, and the first blank one
                    // gets an error and the focus.
                    if (TxtInputFormat.Text.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAggregateDialog_SpecifyInputFormat"));
                        TxtInputFormat.Focus();
                        return;
                    }

                    if (TxtOutputFormat.Text.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAggregateDialog_SpecifyOutputFormat"));
                        TxtOutputFormat.Focus();
                        return;
                    }

                    // The interval must be non-blank and either parse as an int, e.g. "3600", or
                    // contain script code per ScriptHelper; "abc" without code is rejected.
                    if (TxtInterval.Text.IsNullOrWhiteSpace() || (!ScriptHelper.ContainsCode(TxtInterval.Text) && !int.TryParse(TxtInterval.Text, out _)))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAggregateDialog_SpecifyIntervalValue"));
                        TxtInterval.Focus();
                        return;
                    }

                    if (TxtStartTime.Text.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAggregateDialog_SpecifyStartTime"));
                        TxtStartTime.Focus();
                        return;
                    }

                    if (TimeBasedComboColumnNames.SelectedItem == null)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAggregateDialog_SpecifyTimeBasedColumn"));
                        TimeBasedComboColumnNames.Focus();
                        return;
                    }

                    // The suffix is a new GUID on every OK, so the saved group name changes each
                    // time the step is saved, even if nothing else changed.
                    timeAggregationRenamedColumn = TimeBasedComboColumnNames.SelectedValue as string + ";" + Guid.NewGuid();

                    // In time-based mode this single selected group replaces all column groups,
                    // and TimeBasedGroup marks it so GetNames strips the suffix.
                    groupBindings = new GroupBindingCollection(){
                        new GroupBinding()
                        {
                            IsSelected = true,
                            Name = timeAggregationRenamedColumn,
                            TimeBasedGroup = true,
                        }
                    };


                }

                // Only selected bindings count as groups; their collection order, selected first,
                // is the order written to Model.Groups.
                var columnGroups = groupBindings.Where(c => c.IsSelected).Select(c => c.Name ).ToList();

                // A step needs at least one group or one function; with neither there is nothing
                // to produce.
                if (columnGroups.Count == 0 && FunctionBindings.Count == 0)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAggregateDialog_SpecifyColumnAndAggregateFunction_"));
                    return;
                }

                // Rows without an alias are rejected before the name checks, which would otherwise
                // skip them in GetNames.
                if (FunctionBindings.Any(f => f.AliasName.IsNullOrEmpty()))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAggregateDialog_ForAllColumnsANameMustBeDefined_"));
                    FunctionsListBox.Focus();
                    return;
                }

                // GetNames reads the GroupBindings property, so it is pointed at the set being
                // saved just long enough to collect names, then restored so the shown list is
                // unchanged if a check below fails.
                var shownGroupBindings = GroupBindings;
                GroupBindings = groupBindings;
                var names = GetNames().ToList();
                GroupBindings = shownGroupBindings;

                foreach (var name in names)
                {
                    // Every output name, group column or alias, must pass IsValidName; one failure
                    // rejects the whole dialog.
                    if (!name.IsValidName())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAggregateDialog_AtLeastOneColumnIsNotValid"));
                        return;
                    }
                }

                // Duplicates are found after lowercasing, so "Total" and "total" clash, as do a
                // group column and an alias with the same name.
                if (names.DuplicatesFound(n => n.ToLowerInvariant()))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAggregateDialog_ColumnNameNeedsToBeUnique_"));
                    return;
                }

                // Count is exempt because it takes no column; every other function must name the
                // column it aggregates.
                if (FunctionBindings.Any(f => f.Type != AggregateFunctions.Count && f.Name.IsNullOrEmpty()))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAggregateDialog_ForEveryAggregateFunctionAColumnMustBeDefined_"));
                    return;
                }

                // Selected names joined by commas, e.g. "Region,Year"; in time-based mode this is
                // the single "column;GUID" name.
                Model.Groups = groupBindings.Count == 0 ? string.Empty : string.Join(",", columnGroups);

                // Each function is written back in the format OnLoaded parses, e.g.
                // "Sum|Total|Price#Count|Rows"; Count entries omit the column part.
                Model.Functions = FunctionBindings.Count == 0
                                  ? string.Empty
                                  : string.Join("#", FunctionBindings.ForEach(f => f.Type == AggregateFunctions.Count ? $"{f.Type}|{f.AliasName}" : $"{f.Type}|{f.AliasName}|{f.Name}"));

                // TimeBasedAggData is written only in time-based mode. Leaving that mode clears any
                // earlier value on the model.
                if (ChkTimeBasedAggregation.IsChecked == true)
                {
                    // The interval and start time are kept as text so that script code entered
                    // there is saved unchanged.
                    Model.TimeBasedAggData =
                        JsonConvert.SerializeObject(new QueryListElementTimeAggregationDefinition
                        {
                            GroupColumn = timeAggregationRenamedColumn,
                            IntervalInSeconds = TxtInterval.Text,
                            InputDateFormat = TxtInputFormat.Text,
                            OutputDateFormat = TxtOutputFormat.Text,
                            StartTime = TxtStartTime.Text
                        });
                }
                else
                {
                    Model.TimeBasedAggData = null;
                }

                // After a successful save the property holds the saved set, which in time-based
                // mode is only the synthetic time group.
                GroupBindings = groupBindings;
                // Setting DialogResult closes the modal dialog and reports success to the caller.
                DialogResult = true;
            });
        }

        /// <summary>
        /// Raised when the cancle button has been clicked
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Closes the dialog without changing the model, since the model is only written in the
            // OK handler.
            WindowExtensions.TryRun(this, () => DialogResult = false);
        }

        /// <summary>
        /// Gets all evaluated names
        /// </summary>
        private IEnumerable<string> GetNames()
        {
            // Collects all output names: selected groups, with a time-based group cut back to its
            // column part before ';', followed by every non-empty function alias.
            return GroupBindings.Where(g => g.IsSelected)
                                .Select(g => g.TimeBasedGroup ? g.Name.Split(';')[0] : g.Name)
                                .Concat(FunctionBindings.Where(f => !f.AliasName.IsNullOrEmpty()).Select(f => f.AliasName));
        }

        /// <summary>
        /// Gets all distinct, evaluated names
        /// </summary>
        private IEnumerable<string> GetNamesDistinct()
        {
            // Distinct names serve as the taken set for alias generation; duplicates are caught
            // separately at OK.
            return GetNames().Distinct();
        }

        /// <summary>
        /// Gets a unique alias name
        /// </summary>
        private string GetUniqueAliasName(string name)
        {
            // Passes the wanted name and all names currently taken to NameHelper, which returns
            // the name to use.
            return NameHelper.CreateUniqueName(name, GetNamesDistinct().ToArray());
        }

        /// <summary>
        /// Raised when the user has clicked the time based button
        /// </summary>
        private void TimeBasedAggregation_OnChecked(object sender, RoutedEventArgs e)
        {
            GroupAggregation.IsEnabled = false;
            // Unchecking group mode runs GroupAggregation_OnUnchecked, which deselects every
            // column, so switching to time-based mode discards any group selection.
            GroupAggregation.IsChecked = false;
            // The two rows share the space: the time-based row takes all of it and the group row
            // collapses to zero height.
            TimeBasedAggregationRow.Height = new GridLength(1, GridUnitType.Star);
            GroupAggregationRow.Height = new GridLength(0);

            // Defaults are only applied when the model has no saved time-based data, so values
            // loaded in OnLoaded are not overwritten.
            if (Model.TimeBasedAggData.IsNullOrEmpty())
            {
                TxtInputFormat.Text = DefaultTimeAggInputOutputFormat;
                TxtOutputFormat.Text = DefaultTimeAggInputOutputFormat;
                TxtInterval.Text = DefaultTimeAggInterval.ToString();
                TxtStartTime.Text = DefaultTimeAggStartTime;
                // Preselects the first String column, or nothing if there is none or no columns
                // are known.
                TimeBasedComboColumnNames.SelectedValue = Columns?.FirstOrDefault(p => p.DataType == DataElementInfoTypes.String)?.ElementName;
            }
        }

        /// <summary>
        /// Raised when the user has unchecked the time based button
        /// </summary>
        private void TimeBasedAggregation_OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Only re-enables group mode and hides the time fields; their values stay, and they
            // are only saved if the box is checked at OK.
            GroupAggregation.IsEnabled = true;
            TimeBasedAggregationRow.Height = new GridLength(0);
        }

        /// <summary>
        /// Raised when the user has checked the group aggregation button
        /// </summary>
        private void GroupAggregation_OnChecked(object sender, RoutedEventArgs e)
        {
            ChkTimeBasedAggregation.IsEnabled = false;
            // Unchecking the time box runs TimeBasedAggregation_OnUnchecked, which re-enables this
            // box and collapses the time-based row.
            ChkTimeBasedAggregation.IsChecked = false;

            // Scrolls back to the top entry, where selected columns are kept by the collection's
            // sort.
            if (GroupsListBox.Items.Count > 0)
            {
                var selectedItem = GroupsListBox.Items.GetItemAt(0);
                GroupsListBox.ScrollIntoView(selectedItem);
            }

            GroupAggregationRow.Height = new GridLength(1, GridUnitType.Star);
            TimeBasedAggregationRow.Height = new GridLength(0);
        }

        /// <summary>
        /// Raised when the user has unchecked the group aggregation button
        /// </summary>
        private void GroupAggregation_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ChkTimeBasedAggregation.IsEnabled = true;
            GroupAggregationRow.Height = new GridLength(0);
            // Setting IsSelected re-sorts the collection, which can reorder it, so the loop runs
            // over a snapshot list.
            foreach (var binding in GroupBindings.ToList())
            {
                binding.IsSelected = false;
            }
        }


        /// <summary>
        /// Provides an implementation of a column or aggregate function binding providing, for example, a column name
        /// </summary>
        [DebuggerDisplay("{Name}")]
        public class GroupBinding : ViewModelBase
        {
            private bool _isSelected;
            private string _name;

            /// <summary>
            /// Gets or sets whether the column is selected or not
            /// </summary>
            public bool IsSelected
            {
                get { return _isSelected; }
                // GroupBindingCollection re-sorts whenever this property reports a change, which
                // moves the item into or out of the selected block.
                set { SetProperty(value, ref _isSelected, nameof(IsSelected)); }
            }

            /// <summary>
            /// Gets or sets the column name
            /// </summary>
            public string Name
            {
                get { return _name; }
                set { SetProperty(value, ref _name, nameof(Name)); }
            }

            /// <summary>
            /// Marks the synthetic time-based group built at OK, whose Name carries a ";GUID"
            /// suffix; it has no change notification.
            /// </summary>
            public bool TimeBasedGroup { get; set; }
        }

        /// <summary>
        /// Provides a collection for <see cref=GroupBinding/> instances
        /// </summary>
        public class GroupBindingCollection : SortableObservableCollection<GroupBinding>
        {
            /// <summary>
            /// Inserts an element into the <see cref=SortableObservableCollection`1/> at the specified index
            /// </summary>
            protected override void InsertItem(int index, GroupBinding item)
            {
                // Null items are ignored instead of being added.
                if (item == null)
                {
                    return;
                }

                base.InsertItem(index, item);

                // Each stored item is watched so a change of its selection can re-sort the list;
                // the handler is detached again on remove, replace and clear.
                item.PropertyChanged += OnItemPropertyChanged;

                // Sorting after each insert keeps selected items first, so a new unselected column
                // ends up after the selected ones.
                Sort();
            }

            /// <summary>
            /// Replaces the element at the specified index
            /// </summary>
            protected override void SetItem(int index, GroupBinding item)
            {
                // Null items and indices outside the list are ignored instead of throwing.
                if (item == null || index < 0 || index >= Count)
                {
                    return;
                }

                // The outgoing item's handler is removed before replacing it, so it no longer
                // triggers sorts once it leaves the collection.
                this[index].PropertyChanged -= OnItemPropertyChanged;

                base.SetItem(index, item);

                item.PropertyChanged += OnItemPropertyChanged;

                Sort();
            }

            /// <summary>
            /// Moves the element at the specified index to a new location within the <see cref=SortableObservableCollection`1/>
            /// </summary>
            protected override void MoveItem(int oldIndex, int newIndex)
            {
                // Moves do not re-sort, so an order chosen with the move buttons is kept.
                base.MoveItem(oldIndex, newIndex);
            }

            /// <summary>
            /// Removes the element at the specified index
            /// </summary>
            protected override void RemoveItem(int index)
            {
                // Out-of-range indices are ignored instead of throwing.
                if (index < 0 || index >= Count)
                {
                    return;
                }

                this[index].PropertyChanged -= OnItemPropertyChanged;

                base.RemoveItem(index);
            }

            /// <summary>
            /// Removes all elements from the <see cref=SortableObservableCollection`1/>
            /// </summary>
            protected override void ClearItems()
            {
                // Handlers are detached from every item before the base clear removes them.
                foreach (var item in this)
                {
                    item.PropertyChanged -= OnItemPropertyChanged;
                }

                base.ClearItems();
            }

            /// <summary>
            /// Raised when a property has changed providing by an element for this collection
            /// </summary>
            protected void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only selection changes re-sort; a change of Name leaves the order alone.
                if (e.PropertyName == nameof(GroupBinding.IsSelected))
                {
                    Sort();
                }
            }

            /// <summary>
            /// Sorts this collection
            /// </summary>
            protected void Sort()
            {
                // Descending on a bool puts true before false, so selected items come first.
                Sort(c => c.IsSelected, ListSortDirection.Descending);
            }
        }

        /// <summary>
        /// Provides an implementation of a column or aggregate function binding providing, for example, a column name
        /// </summary>
        [DebuggerDisplay("{Name}")]
        public class FunctionBinding : ViewModelBase
        {
            /// <summary>
            /// Column name arrays from the dialog, stored by reference; Names returns one of them
            /// depending on the function type.
            /// </summary>
            private readonly string[] _columns;
            private readonly string[] _columnsOfTypeNumber;

            private AggregateFunctions _type;
            private string _name;
            private string _aliasName;
            /// <summary>
            /// Gets or sets the function's type
            /// </summary>
            public AggregateFunctions Type
            {
                get { return _type; }
                // Names and IsNamesSelectionVisible depend on the type, so both are reported as
                // changed along with it.
                set { SetProperty(value, ref _type, nameof(Type)); RaisePropertyChanged(nameof(Names), nameof(IsNamesSelectionVisible)); }
            }

            /// <summary>
            /// Gets or sets the function's name
            /// </summary>
            public string Name
            {
                get { return _name; }
                set { SetProperty(value, ref _name, nameof(Name)); }
            }

            /// <summary>
            /// Gets or sets the function's alias name
            /// </summary>
            public string AliasName
            {
                get { return _aliasName; }
                set { SetProperty(value, ref _aliasName, nameof(AliasName)); }
            }

            /// <summary>
            /// Gets all names
            /// </summary>
            public string[] Names
            {
                get
                {
                    // DistCount may count any column, so it gets all names; every other type is
                    // limited to Number columns.
                    if (_type == AggregateFunctions.DistCount)
                    {
                        return _columns;
                    }

                    return _columnsOfTypeNumber;
                }
            }

            /// <summary>
            /// Gets whether the property <see cref=Name/> can be entered or not
            /// </summary>
            public bool IsNamesSelectionVisible
            {
                // Count takes no column, so the column choice is hidden only for Count.
                get { return Type != AggregateFunctions.Count; }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref=FunctionBinding/> class
            /// </summary>
            public FunctionBinding(string[] columns, string[] columnsOfTypeNumber)
            {
                // Either array may be null if the dialog had no columns, in which case Names
                // returns null.
                _columns = columns;
                _columnsOfTypeNumber = columnsOfTypeNumber;
            }
        }

        /// <summary>
        /// Provides a collection for <see cref=FunctionBinding/> instances
        /// </summary>
        public class FunctionBindingCollection : ObservableCollection<FunctionBinding>
        {
        }
    }
}
