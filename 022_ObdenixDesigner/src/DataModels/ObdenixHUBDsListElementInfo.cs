/*
 * Models a designer list element that reads rows from a HUB data source, holding the source, a
 * JSON filter, sort settings, an optional SQL script and two column lists. The filter string is
 * parsed with ObdenixHUBDataFilterConverter each time references are checked, listed or renamed.
 * The condition items in its top-level AND block and in every OR block are scanned for the data
 * source names they bind to. Renames rewrite matching condition values and serialize the filter
 * back into DataFilter. Cloning gives the copy its own column lists and data source, and XML
 * output appends this element's settings after those of the base class.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels.Data;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_icon_hub_lists")]
    internal class ObdenixHUBDsListElementInfo : ReloadableListElementInfo
    {
        private ObdenixHUBDataSource? _dataSource;
        private string? _dataFilter;
        private bool _isAscendingOrder;
        private string? _sortColumnName;
        private string? _sqlScript;
        private bool _selectWithSql;
        /// <summary>
        /// Columns chosen for the list; only these are written to XML, and only by name.
        /// </summary>
        private List<ObdenixHUBDataSourceColumn>? _selectedColumns;
        /// <summary>
        /// Held and cloned alongside SelectedColumns, but not written by WriteXmlElements.
        /// </summary>
        private List<ObdenixHUBDataSourceColumn>? _loadedColumns;
        public bool IsAscendingOrder { get => _isAscendingOrder; set => SetProperty(value, ref _isAscendingOrder); }
        public ObdenixHUBDataSource? DataSource { get => _dataSource; set => SetProperty(value, ref _dataSource); }
        public string? DataFilter { get => _dataFilter; set => SetProperty(value, ref _dataFilter); }
        public string? SortColumnName { get => _sortColumnName; set => SetProperty(value, ref _sortColumnName); }
        public string? SqlScript { get => _sqlScript; set => SetProperty(value, ref _sqlScript, nameof(DataFilter)); }
        public bool SelectWithSql { get => _selectWithSql; set => SetProperty(value, ref _selectWithSql); }
        public List<ObdenixHUBDataSourceColumn>? SelectedColumns { get => _selectedColumns; set => SetProperty(value, ref _selectedColumns); }
        public List<ObdenixHUBDataSourceColumn>? LoadedColumns { get => _loadedColumns; set => SetProperty(value, ref _loadedColumns); }

        public ObdenixHUBDsListElementInfo()
            : this(null)
        {
        }

        internal ObdenixHUBDsListElementInfo(string? name)
            : base(name)
        {
            // The element is offered under the Professional, Enterprise and Community licenses;
            // the parameterless constructor reaches here with a null name.
            Licenses = [License.Professional, License.Enterprise, License.Community];
        }

        protected override object CloneOverride()
        {
            // Creates an empty instance of this exact type; property values are copied separately
            // in CloneProperties.
            return new ObdenixHUBDsListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // The lambda copies this class's settings onto the clone, and the result is passed on
            // to the base class for the inherited properties.
            return base.CloneProperties(clone.As<ObdenixHUBDsListElementInfo>(c =>
            {
                // Expects DataSource to be set, since a null DataSource throws here; the clone
                // gets the result of DataSource.Clone() rather than the same reference.
                c.DataSource = DataSource!.Clone();
                c.DataFilter = DataFilter;
                if (LoadedColumns != null)
                {
                    // New column objects carrying only Name and Type are built, so the clone's
                    // lists and items are not shared with this element; a null list stays unset on
                    // the clone.
                    c.LoadedColumns = new List<ObdenixHUBDataSourceColumn>();
                    foreach (ObdenixHUBDataSourceColumn column in LoadedColumns)
                    {
                        c.LoadedColumns.Add(new ObdenixHUBDataSourceColumn() { Name = column.Name, Type = column.Type });
                    }
                }

                if (SelectedColumns != null)
                {
                    c.SelectedColumns = new List<ObdenixHUBDataSourceColumn>();
                    foreach (ObdenixHUBDataSourceColumn column in SelectedColumns)
                    {
                        c.SelectedColumns.Add(new ObdenixHUBDataSourceColumn() { Name = column.Name, Type = column.Type });
                    }
                }
                c.IsAscendingOrder = IsAscendingOrder;
                c.SortColumnName = SortColumnName;
                c.SqlScript = SqlScript;
                c.SelectWithSql = SelectWithSql;
            }));
        }
        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // Nothing is scanned when the filter is empty or whitespace, when element is null, or
            // when element is this list itself (same Name); those cases go straight to the base
            // check.
            if (DataFilter.IsNotNullOrWhiteSpace() && element != null && element.Name != Name)
            {
                // Parsing happens on every call; a filter that does not convert gives null and the
                // method falls back to the base result.
                var filter = ObdenixHUBDataFilterConverter.FromJsonRepresentation(DataFilter);
                if (filter != null)
                {
                    // A match on either side of any condition is enough, e.g. a condition whose
                    // LeftValue.DataSourceName is "Orders" makes an element named "Orders" count
                    // as used, and the scan stops at the first hit.
                    foreach (var andItem in filter.AndBlockConditionItems)
                    {
                        if ((andItem.LeftValue.DataSourceName != null && andItem.LeftValue.DataSourceName == element.Name) || (andItem.RightValue.DataSourceName != null && andItem.RightValue.DataSourceName == element.Name))
                        {
                            return true;
                        }
                    }

                    // Each OR block holds its own AND conditions, which are checked the same way.
                    foreach (var orItem in filter.OrBlockItems)
                    {
                        foreach (var andItem in orItem.AndBlockConditionItems)
                        {
                            if ((andItem.LeftValue.DataSourceName != null && andItem.LeftValue.DataSourceName == element.Name) || (andItem.RightValue.DataSourceName != null && andItem.RightValue.DataSourceName == element.Name))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return base.IsDataElementUsed(element);
        }
        public override IList<string> GetDataElementReferences()
        {
            // Starts from the list the base class returns and appends to it, so filter references
            // come after any the base supplies.
            IList<string> referencedSources = base.GetDataElementReferences();
            if (DataFilter.IsNotNullOrWhiteSpace())
            {
                var filter = ObdenixHUBDataFilterConverter.FromJsonRepresentation(DataFilter);
                if (filter != null)
                {
                    // Skips names already present, so a source named in several conditions appears
                    // once; e.g. two conditions on "A" and one on "B" add A, then B.
                    var add = (string source) =>
                    {
                        if (!referencedSources.Contains(source))
                        {
                            referencedSources.Add(source);
                        }
                    };

                    foreach (var andItem in filter.AndBlockConditionItems)
                    {
                        // Both sides of each condition are collected: the right value is checked
                        // even when the left value names a source.
                        if (andItem.LeftValue.DataSourceName != null)
                        {
                            add(andItem.LeftValue.DataSourceName);
                        }
                        if (andItem.RightValue.DataSourceName != null)
                        {
                            add(andItem.RightValue.DataSourceName);
                        }
                    }
                    // Conditions nested inside OR blocks are collected after the top-level ones,
                    // with the same duplicate check.
                    foreach (var orItem in filter.OrBlockItems)
                    {
                        foreach (var andItem in orItem.AndBlockConditionItems)
                        {
                            if (andItem.LeftValue.DataSourceName != null)
                            {
                                add(andItem.LeftValue.DataSourceName);
                            }
                            if (andItem.RightValue.DataSourceName != null)
                            {
                                add(andItem.RightValue.DataSourceName);
                            }
                        }
                    }
                }
            }

            return referencedSources;
        }
        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            // Only the filter is updated here; the base class is not called.
            if (DataFilter.IsNotNullOrWhiteSpace())
            {
                // Tracks whether any value was replaced, so DataFilter is reassigned, and its
                // setter runs, only when something changed.
                bool changed = false;
                var filter = ObdenixHUBDataFilterConverter.FromJsonRepresentation(DataFilter);
                if (filter != null)
                {
                    foreach (var andItem in filter.AndBlockConditionItems)
                    {
                        if (andItem.LeftValue.DataSourceName != null)
                        {
                            if (andItem.LeftValue.DataSourceName == oldName)
                            {
                                // A matching value is replaced by a new model built for newName
                                // that keeps the original column name and row index; values naming
                                // other sources are left as they are.
                                andItem.LeftValue = UpdateConditionBlockValue(andItem.LeftValue, newName, andItem.LeftValue.DataSourceColumnName, andItem.LeftValue.RowIndex);
                                changed = true;
                            }
                        }

                        if (andItem.RightValue.DataSourceName != null)
                        {
                            if (andItem.RightValue.DataSourceName == oldName)
                            {
                                andItem.RightValue = UpdateConditionBlockValue(andItem.RightValue, newName, andItem.RightValue.DataSourceColumnName, andItem.RightValue.RowIndex);
                                changed = true;
                            }
                        }
                    }
                    // Conditions inside OR blocks are renamed the same way.
                    foreach (var orItem in filter.OrBlockItems)
                    {
                        foreach (var andItem in orItem.AndBlockConditionItems)
                        {
                            if (andItem.LeftValue.DataSourceName != null)
                            {
                                if (andItem.LeftValue.DataSourceName == oldName)
                                {
                                    andItem.LeftValue = UpdateConditionBlockValue(andItem.LeftValue, newName, andItem.LeftValue.DataSourceColumnName, andItem.LeftValue.RowIndex);
                                    changed = true;
                                }
                            }

                            if (andItem.RightValue.DataSourceName != null)
                            {
                                if (andItem.RightValue.DataSourceName == oldName)
                                {
                                    andItem.RightValue = UpdateConditionBlockValue(andItem.RightValue, newName, andItem.RightValue.DataSourceColumnName, andItem.RightValue.RowIndex);
                                    changed = true;
                                }
                            }
                        }
                    }
                }

                if (changed)
                {
                    // The edited filter object is serialized back to JSON; filter is non-null here
                    // because changed is only set inside the null check.
                    DataFilter = ObdenixHUBDataFilterConverter.ToJsonRepresentation(filter);
                }
            }
        }
        /// <summary>
        /// Builds the replacement value from a designer binding string for the given source, column
        /// and row; the passed-in value also has its DataSourceName overwritten first, and that
        /// name is the one the binding uses.
        /// </summary>
        private static HubConditionBlockValueDataModel UpdateConditionBlockValue(HubConditionBlockValueDataModel value, string newDataSourceName, string newDataSourceColumnName, int newRowIndex)
        {
            value.DataSourceName = newDataSourceName;
            var generatedBinding = Designer.Controls.DesignerBinding.CreateFrom(value.DataSourceName!, newDataSourceColumnName, newRowIndex);
            return new HubConditionBlockValueDataModel(generatedBinding.ToDesignerBindingString());
        }

        /// <summary>
        /// Writes the base elements first, then this element's settings in a fixed order;
        /// DataSource must be non-null, as its name and FlowListID are written directly.
        /// </summary>
        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            writer.WriteElementString(nameof(IsAscendingOrder), this.IsAscendingOrder.ToString());
            writer.WriteElementString("DataSourceName", this.DataSource!.Name);
            writer.WriteElementString(nameof(DataSource.FlowListID), this.DataSource!.FlowListID.ToString());
            writer.WriteElementString(nameof(DataFilter), this.DataFilter);
            writer.WriteElementString(nameof(SortColumnName), this.SortColumnName);
            writer.WriteElementString(nameof(SqlScript), this.SqlScript);
            writer.WriteElementString(nameof(SelectWithSql), this.SelectWithSql.ToString());
            // Selected columns are written only when the list exists, as one ColumnName element
            // per column inside a SelectedColumns element; column types are not written.
            if (SelectedColumns != null)
            {
                writer.WriteStartElement(nameof(SelectedColumns));
                foreach (ObdenixHUBDataSourceColumn column in SelectedColumns)
                {
                    writer.WriteElementString("ColumnName", column.Name);
                }
                writer.WriteEndElement();
            }
        }
    }
}
