/*
 * Holds the editable state of a filter made of root AND conditions plus OR blocks, each OR block
 * holding its own AND conditions. The constructor copies an ObdenixHUBDataFilterModel into
 * HubFilter, HubOrBlockItem and HubContitionBlockItem objects. The commands then add and remove
 * conditions and blocks in place, and CreateObdenixHUBDataFilterModel copies the tree back out.
 * Columns starts null, so column types reach the conditions only through UpdateColumns. HubFilter
 * clears all OR blocks whenever the root AND list becomes empty, so the delete commands promote
 * the first OR block into the root list before that clearing can drop it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;
using System.Linq;
using System.ComponentModel;

namespace Obdenix.Designer.Views.Data.ObdenixHUBDataFilter
{
    class ObdenixHUBDataFilterViewModel : ViewModelBase
    {
        /// <summary>
        /// GetUsedColumns reads this field directly; the other members go through RootHubFilter,
        /// whose setter raises change notification when the whole tree is replaced.
        /// </summary>
        private HubFilter _rootHubFilter = new HubFilter();

        /// <summary>
        /// Stays null until UpdateColumns runs; while it is null, ParseLeftDataType returns null
        /// for every column name.
        /// </summary>
        private ObservableCollection<ObdenixHUBDataSourceColumn> _columnsList;

        public ObservableCollection<ObdenixHUBDataSourceColumn> Columns
        {
            get => _columnsList;
            set
            {
                _columnsList = value;
                RaisePropertyChanged("Columns");
            }
        }

        public ObservableCollection<DataSourceBinding> DataSourceList { get; } =
            new ObservableCollection<DataSourceBinding>();

        public bool DataSourceListInitialized { get; set; }

       
        public HubFilter RootHubFilter
        {
            get => _rootHubFilter;
            set
            {
                _rootHubFilter = value;
                RaisePropertyChanged("RootHubFilter");
            }
        }

        public ICommand AddAndConditionCommand { get; }

        public ICommand DeleteBlockItemCommand { get; }

        public ICommand DeleteConditionBlockCommand { get; }

        public ICommand AddOrBlockAndConditionCommand { get; }

        public ICommand AddOrConditionBlockCommand { get; }

        public ICommand AddFormattingCommand { get; }

        /// <summary>
        /// Parsing runs while Columns is still null, so the parsed conditions keep a null
        /// LeftValueType until UpdateColumns is called.
        /// </summary>
        public ObdenixHUBDataFilterViewModel(ObdenixHUBDataFilterModel model)
        {
            ParseObdenixHUBDataFilterModel(model);
            AddAndConditionCommand = new RelayCommand(OnAddAndConditionCommandExecuted);
            DeleteBlockItemCommand = new RelayCommand(OnDeleteBlockItemCommandExecuted);
            AddOrBlockAndConditionCommand = new RelayCommand(OnAddOrBlockAndConditionCommandExecuted);
            AddOrConditionBlockCommand = new RelayCommand(OnAddOrConditionBlockCommandExecuted);
            DeleteConditionBlockCommand = new RelayCommand(OnDeleteConditionBlockCommandExecuted);
        }

        /// <summary>
        /// Appends an empty condition to the root AND list; the parameter is ignored.
        /// </summary>
        private void OnAddAndConditionCommandExecuted(object parameter)
        {
            this.RootHubFilter.AndBlockConditionItems.Add(new HubContitionBlockItem());
        }

        /// <summary>
        /// The parameter is a Tuple in one of two shapes: the key string andBlock with the
        /// condition as the second item, or the condition itself with its containing list as the
        /// second item.
        /// </summary>
        private void OnDeleteBlockItemCommandExecuted(object parameter)
        {
            var blockKeyValue = parameter as Tuple<object, object>;
            if (Convert.ToString(blockKeyValue.Item1) == "andBlock")
            {
                // Removing the last root condition would empty the list and make HubFilter clear
                // all OR blocks. The non-empty OR blocks are therefore saved first, and the first
                // of them is promoted. Example: root [a] with OR blocks [b,c], [], [d] ends as
                // root [b,c] with OR blocks [d].
                if (this.RootHubFilter.AndBlockConditionItems.Count == 1)
                {
                    ObservableCollection<HubOrBlockItem> remainigOrBlockItems = new ObservableCollection<HubOrBlockItem>();

                    foreach (var item in this.RootHubFilter.OrBlockItems)
                    {
                        if (item.AndBlockConditionItems.Count > 0)
                            remainigOrBlockItems.Add(item);
                    }
                    // This Clear fires HubFilter's handler, which empties OrBlockItems; only the
                    // saved copy survives it.
                    this.RootHubFilter.AndBlockConditionItems.Clear();
                    if (remainigOrBlockItems.Count > 0)
                    {
                        HubOrBlockItem orBlock = remainigOrBlockItems.First();
                        remainigOrBlockItems.Remove(orBlock);
                        foreach (var andOrBlockItem in orBlock.AndBlockConditionItems)
                            this.RootHubFilter.AndBlockConditionItems.Add(andOrBlockItem);

                        // The promoted block itself is not re-added, so its conditions now live
                        // only in the root list.
                        foreach (var item in remainigOrBlockItems)
                            this.RootHubFilter.OrBlockItems.Add(item);
                    }
                }
                else
                {
                    // A second item that is not a HubContitionBlockItem becomes null, and then
                    // nothing is removed.
                    HubContitionBlockItem item = blockKeyValue.Item2 as HubContitionBlockItem;
                    this.RootHubFilter.AndBlockConditionItems.Remove(item);
                }

            }
            else
            {
                // Removes Item1 from the list in Item2; a removal that empties an OR block's list
                // leaves the empty block in place.
                var list = blockKeyValue.Item2 as System.Collections.IList;
                var itemToRemove = blockKeyValue.Item1;
                list.Remove(itemToRemove);
            }
        }

        /// <summary>
        /// Expects the OR block as the parameter; any other value is ignored.
        /// </summary>
        private void OnAddOrBlockAndConditionCommandExecuted(object parameter)
        {
            HubOrBlockItem andOrBlock = parameter as HubOrBlockItem;
            if (andOrBlock != null)
            {
                andOrBlock.AndBlockConditionItems.Add(new HubContitionBlockItem());
            }
        }

        /// <summary>
        /// A new OR block starts with one empty condition.
        /// </summary>
        private void OnAddOrConditionBlockCommandExecuted(object parameter)
        {
            HubOrBlockItem item = new HubOrBlockItem();
            item.AndBlockConditionItems.Add(new HubContitionBlockItem());
            this.RootHubFilter.OrBlockItems.Add(item);
        }

        /// <summary>
        /// The parameter is either the string andBlock, which deletes the whole root list, or a
        /// Tuple of a block and its containing list.
        /// </summary>
        private void OnDeleteConditionBlockCommandExecuted(object parameter)
        {
            if (Convert.ToString(parameter) == "andBlock")
            {
                // Unlike the single-condition delete, every OR block is kept here, including empty
                // ones. The first becomes the root list, and the rest are re-added after the Clear
                // below empties OrBlockItems. Example: OR blocks [b], [], [d] give root [b] with
                // OR blocks [], [d].
                if (this.RootHubFilter.OrBlockItems.Count > 0)
                {
                    ObservableCollection<HubOrBlockItem> remainigOrBlockItems = new ObservableCollection<HubOrBlockItem>();
                    foreach (var item in this.RootHubFilter.OrBlockItems)
                    {
                        remainigOrBlockItems.Add(item);
                    }
                    HubOrBlockItem orBlock = remainigOrBlockItems.First();
                    remainigOrBlockItems.Remove(orBlock);
                    this.RootHubFilter.AndBlockConditionItems.Clear();
                    foreach (var andOrBlockItem in orBlock.AndBlockConditionItems)
                        this.RootHubFilter.AndBlockConditionItems.Add(andOrBlockItem);

                    foreach (var item in remainigOrBlockItems)
                        this.RootHubFilter.OrBlockItems.Add(item);
                }
                else
                {
                    // With no OR blocks, clearing the root list leaves an empty filter.
                    this.RootHubFilter.AndBlockConditionItems.Clear();
                }
            }
            else
            {
                var blockKeyValue = parameter as Tuple<object, object>;
                var list = blockKeyValue.Item2 as System.Collections.IList;
                var itemToRemove = blockKeyValue.Item1;
                list.Remove(itemToRemove);
            }
        }

        /// <summary>
        /// A null model leaves the filter empty. Only the RawValue of each side is read, so a
        /// missing side becomes a null string.
        /// </summary>
        private void ParseObdenixHUBDataFilterModel(ObdenixHUBDataFilterModel model)
        {
            if (model == null)
            {
                return;
            }

            foreach (var andBlockItem in model.AndBlockConditionItems)
            {
                HubContitionBlockItem item = new HubContitionBlockItem();

                item.LeftValue = andBlockItem.LeftValue?.RawValue;

                // Operator is assigned after LeftValueType, so any operator fallback applied by
                // the LeftValueType setter is overwritten by the stored operator.
                item.LeftValueType = this.ParseLeftDataType(item.LeftValue);
                item.Operator = andBlockItem.Operator;
                item.RightValue = andBlockItem.RightValue?.RawValue;
                this.RootHubFilter.AndBlockConditionItems.Add(item);
            }
            // Each OR block is rebuilt with new condition objects, using the same per-condition
            // copying as the root list.
            foreach (var orBlockItem in model.OrBlockItems)
            {
                HubOrBlockItem item = new HubOrBlockItem();
                foreach (var andBlockItem in orBlockItem.AndBlockConditionItems)
                {
                    HubContitionBlockItem andItem = new HubContitionBlockItem();
                    andItem.LeftValue = andBlockItem.LeftValue?.RawValue;
                    andItem.LeftValueType = this.ParseLeftDataType(andItem.LeftValue);
                    andItem.Operator = andBlockItem.Operator;
                    andItem.RightValue = andBlockItem.RightValue?.RawValue;
                    item.AndBlockConditionItems.Add(andItem);
                }

                this.RootHubFilter.OrBlockItems.Add(item);
            }
        }

        /// <summary>
        /// Mirrors ParseObdenixHUBDataFilterModel. Every condition, including ones with null
        /// values, is written back as a value model.
        /// </summary>
        public ObdenixHUBDataFilterModel CreateObdenixHUBDataFilterModel()
        {
            // LeftValueType is not written out; on load it is derived again from Columns through
            // UpdateColumns.
            ObdenixHUBDataFilterModel model = new ObdenixHUBDataFilterModel();
            foreach (var item in RootHubFilter.AndBlockConditionItems)
            {
                HubContitionBlockItemModel andBlockItem = new HubContitionBlockItemModel();
                andBlockItem.LeftValue = new HubConditionBlockValueDataModel(item.LeftValue);
                andBlockItem.Operator = item.Operator;
                andBlockItem.RightValue = new HubConditionBlockValueDataModel(item.RightValue);
                model.AndBlockConditionItems.Add(andBlockItem);
            }
            foreach (var orBlock in RootHubFilter.OrBlockItems)
            {
                HubOrBlockItemModel orBlockItem = new HubOrBlockItemModel();
                foreach (var andBlockItem in orBlock.AndBlockConditionItems)
                {
                    HubContitionBlockItemModel andModel = new HubContitionBlockItemModel();
                    andModel.LeftValue = new HubConditionBlockValueDataModel(andBlockItem.LeftValue);
                    andModel.Operator = andBlockItem.Operator;
                    andModel.RightValue = new HubConditionBlockValueDataModel(andBlockItem.RightValue);
                    orBlockItem.AndBlockConditionItems.Add(andModel);
                }
                model.OrBlockItems.Add(orBlockItem);
            }
            return model;
        }

        /// <summary>
        /// Looks the column up by exact, case-sensitive name. A null Columns or no match yields
        /// null, which the LeftValueType setter ignores.
        /// </summary>
        ListElementColumnInfoDataType? ParseLeftDataType(string columnName)
        {
            var leftDataType = this.Columns?.FirstOrDefault(a => a.Name == columnName);
            if (leftDataType == null)
            {
                return null;
            }
            else
            {
                var type = leftDataType.Type;
                return type;
            }
        }
        /// <summary>
        /// Resolves a type from the project's data elements, matched case-sensitively by name. The
        /// result is String by default or when no element is found. It is the named column's type
        /// for a list element when a column is given, and the element's own type otherwise.
        /// </summary>
        DataElementInfoTypes ParseDataType(string elementName, string columnName)
        {
            DataElementInfoTypes leftValueType = DataElementInfoTypes.String;

            if (!String.IsNullOrEmpty(elementName))
            {
                DataElementInfo dataElement = Obdenix.Designer.Core.ObdenixProject.Package.Data.Elements.FirstOrDefault(e => elementName.Equals(e.Name, StringComparison.InvariantCulture));

                if (dataElement is ListElementInfo e && !String.IsNullOrEmpty(columnName))
                {
                    // A null column lookup result falls back to String.
                    leftValueType = e.Columns[columnName]?.DataType ?? DataElementInfoTypes.String;
                }
                else if (dataElement != null)
                {
                    leftValueType = dataElement.GetElementType();
                }
            }

            return leftValueType; // if data element is null data type is string
        }

        /// <summary>
        /// Reads a public property by name through reflection and formats it with the invariant
        /// culture; a null value or a missing property yields null.
        /// </summary>
        private string GetValueSubPropertyValue(object value, string propertyName)
        {
            var prop = value != null
                ? value.GetType().GetProperties().Where(a => a.Name == propertyName).FirstOrDefault()
                : null;
            if (prop != null)
            {
                return Convert.ToString(prop.GetValue(value), System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Synchronises Columns with the new list in place. Columns matching on both Name and Type
        /// keep their existing object, others are removed, and new ones are appended. Example:
        /// Columns [A:String, B:Number] with input [B:Number, C:String] become [B, C], holding the
        /// original B object.
        /// </summary>
        internal void UpdateColumns(ObservableCollection<ObdenixHUBDataSourceColumn> selectedDataSourceColumns)
        {
            List<ObdenixHUBDataSourceColumn> newDifferentColumns = selectedDataSourceColumns.ToList();

            // On the first call every column is added here, so the loop below matches each one and
            // appends nothing more.
            if (this.Columns == null)
            {
                this.Columns = new ObservableCollection<ObdenixHUBDataSourceColumn>();
                this.Columns.AddRange(newDifferentColumns);
            }

            // Iterates over a copy because columns are removed from Columns inside the loop.
            // Removing each match from newDifferentColumns leaves only the genuinely new columns
            // for the append below.
            foreach (var column in this.Columns.ToList())
            {
                var sameColumn = newDifferentColumns.FirstOrDefault(a => a.Name == column.Name && a.Type == column.Type);

                if (sameColumn == null) this.Columns.Remove(column);
                else newDifferentColumns.Remove(sameColumn);
            }

            foreach (var item in newDifferentColumns)
            {
                this.Columns.Add(item);
            }

            // Conditions whose LeftValue names a current column take that column's type, which may
            // coerce their operator. Conditions naming no column, or all conditions when Columns
            // is empty, keep their previous type.
            if (this.Columns.Count > 0)
            {
                foreach (var item in this.RootHubFilter.AndBlockConditionItems)
                {
                    if (this.Columns.Any(c => c.Name.Equals(item.LeftValue)))
                    {
                        var col = this.Columns.FirstOrDefault(c => c.Name.Equals(item.LeftValue));

                        item.LeftValueType = col.Type;
                    }
                }

                foreach (var block in this.RootHubFilter.OrBlockItems)
                {
                    foreach (var item in block.AndBlockConditionItems)
                    {
                        if (this.Columns.Any(c => c.Name.Equals(item.LeftValue)))
                        {
                            var col = this.Columns.FirstOrDefault(c => c.Name.Equals(item.LeftValue));

                            item.LeftValueType = col.Type;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Collects the distinct, non-null column names used as left values across the root list
        /// and every OR block.
        /// </summary>
        public List<string> GetUsedColumns()
        {
            List<string> results = new List<string>();

            results.AddRange(this._rootHubFilter.AndBlockConditionItems.Where(a => a.LeftValue != null).Select(a => a.LeftValue));
            results.AddRange(this._rootHubFilter.OrBlockItems.SelectMany(a => a.AndBlockConditionItems).Where(a => a.LeftValue != null).Select(a => a.LeftValue));

            return results.Distinct().ToList();
        }
    }

    /// <summary>
    /// Root of the condition tree; it watches its AND list so that the OR blocks are dropped once
    /// that list empties.
    /// </summary>
    class HubFilter : INotifyPropertyChanged
    {
        public ObservableCollection<HubContitionBlockItem> AndBlockConditionItems { get; private set; }
        public ObservableCollection<HubOrBlockItem> OrBlockItems { get; private set; }

        public HubFilter()
        {
            AndBlockConditionItems = new ObservableCollection<HubContitionBlockItem>();
            AndBlockConditionItems.CollectionChanged += AndBlockConditions_CollectionChanged;
            OrBlockItems = new ObservableCollection<HubOrBlockItem>();
        }


        /// <summary>
        /// Any change that leaves the root AND list empty, such as Clear or removing its last item,
        /// clears all OR blocks; the delete commands copy the OR blocks beforehand for this reason.
        /// </summary>
        private void AndBlockConditions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if ((sender as System.Collections.IList).Count == 0)
            {
                OrBlockItems.Clear();
            }

            // Raised on every collection change, so bindings that convert the property as a whole,
            // such as the count-based add button text, are evaluated again.
            this.RaisePropertyChanged("AndBlockConditionItems");
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }

        /// <summary>
        /// Raises one event per name, in the order given; nothing is raised when there are no
        /// subscribers.
        /// </summary>
        public void RaisePropertyChanged(params string[] propertyNames)
        {
            if (PropertyChanged != null)
            {
                foreach (var name in propertyNames)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        #endregion
    }

    class HubContitionBlockItem : ViewModelBase
    {


        /// <summary>
        /// A plain property with no change notification; the LeftValueType setter raises Operator
        /// itself after coercing it.
        /// </summary>
        public ObdenixHubDataFilterChangerOperators Operator { get; set; }

        private ListElementColumnInfoDataType? _leftValueType;

        public ListElementColumnInfoDataType? LeftValueType
        {
            get => _leftValueType;
            // A null type is ignored, leaving the previous type and operator unchanged. Example:
            // setting Boolean on a condition whose Operator is GT switches it to EQ.
            set
            {
                if (value != null)
                {
                    // Numbers do not support StartWith or EndsWith, so those fall back to EQ. This
                    // matches the operator list in ObdenixHubDataFilterOperatorsConverter.
                    if (value == ListElementColumnInfoDataType.Number)
                    {
                        if (this.Operator == ObdenixHubDataFilterChangerOperators.StartWith || this.Operator == ObdenixHubDataFilterChangerOperators.EndsWith)
                        {
                            this.Operator = ObdenixHubDataFilterChangerOperators.EQ;
                        }
                    }
                    // Boolean columns also reset the four ordering operators to EQ.
                    if (value == ListElementColumnInfoDataType.Boolean)
                    {
                        if (this.Operator == ObdenixHubDataFilterChangerOperators.StartWith || this.Operator == ObdenixHubDataFilterChangerOperators.EndsWith || this.Operator == ObdenixHubDataFilterChangerOperators.LE || this.Operator == ObdenixHubDataFilterChangerOperators.LT || this.Operator == ObdenixHubDataFilterChangerOperators.GE || this.Operator == ObdenixHubDataFilterChangerOperators.GT)
                        {
                            this.Operator = ObdenixHubDataFilterChangerOperators.EQ;
                        }
                    }
                    this.SetProperty(value, ref _leftValueType, "LeftValueType");
                    // Operator may have been changed above without notification, so its change is
                    // announced here.
                    this.RaisePropertyChanged("Operator");

                }
            }
        }

        private string _leftValue;

        public string LeftValue
        {
            get => _leftValue;
            set
            {

                _leftValue = value;
                this.SetProperty(value, ref _leftValue, "LeftValue");

            }
        }

        public string RightValue { get; set; }
    }



    /// <summary>
    /// One OR branch. Its handler only relays collection changes as a property change and has none
    /// of HubFilter's clear-on-empty rule.
    /// </summary>
    class HubOrBlockItem : INotifyPropertyChanged
    {
        public ObservableCollection<HubContitionBlockItem> AndBlockConditionItems { get; private set; }

        public HubOrBlockItem()
        {
            AndBlockConditionItems = new ObservableCollection<HubContitionBlockItem>();
            AndBlockConditionItems.CollectionChanged += AndBlockConditions_CollectionChanged;
        }

        private void AndBlockConditions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged("AndBlockConditionItems");
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }

        public void RaisePropertyChanged(params string[] propertyNames)
        {
            if (PropertyChanged != null)
            {
                foreach (var name in propertyNames)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        #endregion
    }


}
