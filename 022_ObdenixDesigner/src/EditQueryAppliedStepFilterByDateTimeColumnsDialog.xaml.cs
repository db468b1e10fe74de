/*
 * Edits the list of date/time comparison rules for a query step and writes them back into
 * Model.FilterList as text. When the window loads it builds two picker lists: string-typed query
 * columns for the left side, and those same columns plus project time elements for the right side,
 * each sorted by display name. It then parses the stored rules into editable FilterBinding rows,
 * or adds one default row if none were stored. The add and delete handlers change the rows and
 * then call ReindexFilterBindings so RowIndex always matches each row's position. OK checks that
 * every row has both formats, then serializes the rows in list order into the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Collections.ObjectModel;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Button = System.Windows.Controls.Button;

namespace Obdenix.Designer
{
    internal partial class EditQueryAppliedStepFilterByDateTimeColumnsDialog : INotifyPropertyChanged
    {
        /// <summary>
        /// Records which loop in OnLoaded created a picker entry: a query column or a project time
        /// element.
        /// </summary>
        public enum FilterSourceBindingType
        {
            Column,
            Source
        }

        /// <summary>
        /// One choice in the left or right picker. Name is the value stored in a rule, and
        /// DisplayName is what is shown and sorted on. Each setter raises change notification
        /// through ViewModelBase.SetProperty.
        /// </summary>
        public class FilterSourceBinding : ViewModelBase
        {
            private string _name;
            public string Name
            {
                get => _name;
                set => SetProperty(value, ref _name, nameof(Name));
            }

            private string _displayName;
            public string DisplayName
            {
                get => _displayName;
                set => SetProperty(value, ref _displayName, nameof(DisplayName));
            }

            private FilterSourceBindingType _type;
            public FilterSourceBindingType Type
            {
                get => _type;
                set => SetProperty(value, ref _type, nameof(Type));
            }

            private string _icon;
            public string Icon
            {
                get => _icon;
                set => SetProperty(value, ref _icon, nameof(Icon));
            }
        }

        [DebuggerDisplay("{Name}")]
        public class FilterBinding : ViewModelBase
        {
            /// <summary>
            /// Zero-based position of the row in FilterBindings, rewritten by ReindexFilterBindings
            /// after every add or delete.
            /// </summary>
            private int _rowIndex;
            public int RowIndex
            {
                get => _rowIndex;
                set => SetProperty(value, ref _rowIndex, nameof(RowIndex));
            }

            private string _left;
            public string Left
            {
                get => _left;
                set => SetProperty(value, ref _left, nameof(Left));
            }

            private string _leftFormat;
            public string LeftFormat
            {
                get => _leftFormat;
                set => SetProperty(value, ref _leftFormat, nameof(LeftFormat));
            }

            private QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators _operator;
            public QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators Operator
            {
                get => _operator;
                set => SetProperty(value, ref _operator, nameof(Operator));
            }

            private string _right;
            public string Right
            {
                get => _right;
                set => SetProperty(value, ref _right, nameof(Right));
            }

            private string _rightFormat;
            public string RightFormat
            {
                get => _rightFormat;
                set => SetProperty(value, ref _rightFormat, nameof(RightFormat));
            }

            private bool _ignoreTime;
            public bool IgnoreTime
            {
                get => _ignoreTime;
                set => SetProperty(value, ref _ignoreTime, nameof(IgnoreTime));
            }
        }

        /// <summary>
        /// Left-side choices, limited to string columns. After sorting, the property is replaced by
        /// a new array rather than changed in place, so the setter's notification tells bindings to
        /// pick up the sorted list.
        /// </summary>
        private IList<FilterSourceBinding> _columnSourceArray;
        public IList<FilterSourceBinding> ColumnSourceArray
        {
            get => _columnSourceArray;
            set
            {
                _columnSourceArray = value;
                OnPropertyChanged("ColumnSourceArray");
            }
        }

        /// <summary>
        /// Right-side choices: the same column entries (the very same objects) plus time elements.
        /// </summary>
        private IList<FilterSourceBinding> _columnAndDataSourceArray;
        public IList<FilterSourceBinding> ColumnAndDataSourceArray
        {
            get => _columnAndDataSourceArray;
            set
            {
                _columnAndDataSourceArray = value;
                OnPropertyChanged("ColumnAndDataSourceArray");
            }
        }

        /// <summary>
        /// Formats offered for the LeftFormat and RightFormat pickers.
        /// </summary>
        private IList<string> _formatList;
        public IList<string> FormatList
        {
            get => _formatList;
            set
            {
                _formatList = value;
                OnPropertyChanged("FormatList");
            }
        }

        /// <summary>
        /// Editable rule rows; because this is an ObservableCollection, Add and Remove refresh the
        /// list box without reassigning the property.
        /// </summary>
        private ObservableCollection<FilterBinding> _filterBindings;
        public ObservableCollection<FilterBinding> FilterBindings
        {
            get => _filterBindings;
            set
            {
                _filterBindings = value;
                OnPropertyChanged("FilterBindings");
            }
        }

        public EditQueryAppliedStepFilterByDateTimeColumnsDialog(QueryListElementAppliedStepFilterByDateTimeColumnsInfo model, QueryListElementInfo query)
            : base(model, query)
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The whole load sequence runs through TryRun; the lambda is async only so that it can
            // await the dispatcher call below.
            this.TryRun(async () =>
            {
                FormatList = new List<string> { @"yyyyMMdd", @"yyyyMMddHHmm", @"yyyyMMddHHmmss", @"HH:mm:ss dd.MM.yyyy", @"dd.MM.yyyy", @"MM/dd/yyyy", @"yyyyMMdd", @"dd.MM.yyyy HH:mm:ss", @"MM/dd/yyyy hh:mm:ss tt" };

                // Only columns whose DataType is String are offered for either side.
                var columns = Columns.Where(c => c.DataType == DataElementInfoTypes.String).ToArray();
                var sources = ObdenixProject.Package.Data.Elements.Where(i => i is TimeElementInfo).ToArray();

                // Both start as List so the loops below can Add to them; they are replaced by
                // sorted arrays later.
                ColumnSourceArray = new List<FilterSourceBinding>();
                ColumnAndDataSourceArray = new List<FilterSourceBinding>();

                foreach (var column in columns)
                {
                    var binding = new FilterSourceBinding
                    {
                        Type = FilterSourceBindingType.Column,
                        Name = column.Name,
                        DisplayName = column.Name,
                        Icon = "pb_control_table_grid"
                    };

                    ColumnSourceArray!.Add(binding);
                    ColumnAndDataSourceArray!.Add(binding);
                }

                // ToArray yields a fixed-size IList, so nothing may Add to ColumnSourceArray after
                // this point. It receives no more entries, so it can be sorted now.
                ColumnSourceArray = ColumnSourceArray.OrderBy(c => c.DisplayName).ToArray();

                foreach (var source in sources)
                {
                    // A time element named Start gets Name "data.Start" but is shown and sorted as
                    // "Start".
                    var binding = new FilterSourceBinding()
                    {
                        Type = FilterSourceBindingType.Source,
                        DisplayName = source.Name,
                        Name = @"data." + source.Name,
                        Icon = "pb_control_time_picker"
                    };

                    ColumnAndDataSourceArray!.Add(binding);
                }

                // Sorting by DisplayName interleaves columns and time elements alphabetically;
                // whichever comes first becomes the right side of a new default row.
                ColumnAndDataSourceArray = ColumnAndDataSourceArray.OrderBy(c => c.DisplayName).ToArray();

                // New rows read index 0 of both lists, so if either list is empty, adding rows and
                // OK are disabled and only Cancel remains usable. FilterBindings stays null on
                // this path.
                if (ColumnAndDataSourceArray!.Count == 0 || ColumnSourceArray.Count == 0)
                {
                    AddFilterButton.IsEnabled = false;
                    OkButton.IsEnabled = false;
                    CancelButton.Focus();

                    // The message box is queued on the dispatcher rather than shown inline in the
                    // Loaded handler; the await waits until it has been shown and closed.
                    await Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditQueryAppliedStepFilterByDateTimeColumnsDialog_NoColumnsDefinedSoFar_"));
                    }));
                }
                else
                {
                    FilterBindings = new ObservableCollection<FilterBinding>();

                    if (Model.FilterList.IsNotNullOrEmpty())
                    {
                        // Parse also receives the step-level Model.IgnoreTime. Each parsed rule's
                        // fields are copied one-to-one onto a row, and OnOKButtonClick copies them
                        // back the same way.
                        foreach (var filter in QueryListElementAppliedStepFilterByDateTimeColumnsInfoRuleCollection.Parse(Model.FilterList, Model.IgnoreTime))
                        {
                            var binding = new FilterBinding
                            {
                                Left = filter.Left,
                                Operator = filter.Operator,
                                Right = filter.Right,
                                LeftFormat = filter.LeftFormat,
                                RightFormat = filter.RightFormat,
                                IgnoreTime = filter.IgnoreTime
                            };

                            FilterBindings.Add(binding);
                        }
                    }

                    // With nothing stored, one row is added: first left column, EQ, first right
                    // entry, the same format on both sides, and IgnoreTime on. These are the same
                    // defaults the add button uses.
                    if (FilterBindings.Count == 0)
                    {
                        FilterBindings.Add(new FilterBinding
                        {
                            Left = ColumnSourceArray[0].Name,
                            Operator = QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators.EQ,
                            Right = ColumnAndDataSourceArray[0].Name,
                            LeftFormat = @"yyyyMMdd HHmmss",
                            RightFormat = @"yyyyMMdd HHmmss",
                            IgnoreTime = true
                        });
                    }

                    ReindexFilterBindings();
                }

            });
        }

        /// <summary>
        /// Writes each row's position into RowIndex. For example, after the middle row of three is
        /// deleted, the remaining rows get 0 and 1. It does nothing when FilterBindings was never
        /// created because the pickers were empty.
        /// </summary>
        private void ReindexFilterBindings()
        {
            if (FilterBindings == null)
            {
                return;
            }

            for (var i = 0; i < FilterBindings.Count; i++)
            {
                FilterBindings[i].RowIndex = i;
            }
        }

        private void OnFilterListBoxDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The delete button sits inside a row template, so its DataContext is the row to
                // remove; any other sender or context is ignored.
                if (sender is not Button button || button.DataContext is not FilterBinding filter)
                {
                    return;
                }

                FilterBindings.Remove(filter);
                ReindexFilterBindings();
            });
        }

        private void OnFilterListBoxAddFilterClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Same guard as on load, so the [0] lookups below always have an element.
                if (ColumnSourceArray.Count <= 0 || ColumnAndDataSourceArray.Count <= 0)
                {
                    return;
                }

                FilterBindings.Add(new FilterBinding
                {
                    Left = ColumnSourceArray[0].Name,
                    Operator = QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators.EQ,
                    Right = ColumnAndDataSourceArray[0].Name,
                    LeftFormat = @"yyyyMMdd HHmmss",
                    RightFormat = @"yyyyMMdd HHmmss",
                    IgnoreTime = true
                });

                ReindexFilterBindings();
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // At least one rule is required before anything is saved.
                if (FilterBindings.Count == 0)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepFilterByDateTimeColumnsDialog_NoFilterRulesDefined_"));
                    return;
                }

                var formatErrorOccurred = false;
                // Every row is checked, but a single message is shown however many rows lack a
                // format.
                foreach (var filter in FilterBindings)
                {
                    if (filter.LeftFormat.IsNullOrEmpty() || filter.RightFormat.IsNullOrEmpty())
                    {
                        formatErrorOccurred = true;
                    }
                }

                if (formatErrorOccurred)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditTimeDataDialog_SpecifyFormat"));
                    return;
                }

                var filters = new QueryListElementAppliedStepFilterByDateTimeColumnsInfoRuleCollection();
                // Rows become rule objects in list order, and ToStringRepresentation produces the
                // text that OnLoaded parses back the next time the dialog opens.
                FilterBindings.ForEach(b => filters.Add(new QueryListElementAppliedStepFilterByDateTimeColumnsInfoRule { Left = b.Left, Operator = b.Operator, Right = b.Right, LeftFormat = b.LeftFormat, RightFormat = b.RightFormat, IgnoreTime = b.IgnoreTime }));
                Model.FilterList = filters.ToStringRepresentation();
                // Setting DialogResult to true closes the dialog. Model is changed only on this
                // path.
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() => DialogResult = false);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises notification for the dialog-level properties above, whose setters pass their
        /// names as string literals.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
