/*
 * Models a step that adds a column whose value comes from a lookup into another named data source.
 * The step stores the column type plus four names: the data source, the current item's source
 * column, and the target and result columns of the lookup. Validate rejects the Time type and each
 * blank name separately, so one step can report several errors at once. ToScriptCode builds a
 * one-line lookup script, registers it as a variable in the shared collection, and emits a
 * query.addColumn line that refers to it. Clone copies all five values.
 */
using Obdenix.Designer.Core;
using Obdenix.Localization;
using System.Text;

namespace Obdenix.Designer.DataModels
{
	/// <summary>
	/// Represents a step for adding a new data column based on a data column of another query.
	/// </summary>
	[LocalizedDisplayName("_General_AddLookupColumn")]
	[AssociatedDialog(typeof(EditQueryAppliedStepAddLookupColumnDialog))]
	class QueryListElementAppliedStepAddLookupColumnInfo : QueryListElementAppliedStepColumnBasedInfo
	{
		#region Fields

		/// <summary>
		/// Only Number and Boolean are emitted as distinct script types. Time is rejected by
		/// Validate, and everything else becomes String.
		/// </summary>
		private DataElementInfoTypes _columnDataType;
		private string _lookupDataSourceName;
		private string _lookupSourceColumnName;
		private string _lookupTargetColumnName;
		private string _lookupResultColumnName;

		#endregion

		/// <summary>
		/// Gets or sets the type of the new column.
		/// </summary>
		public DataElementInfoTypes ColumnDataType
		{
			get { return _columnDataType; }
			set { SetProperty(value, ref _columnDataType, nameof(ColumnDataType)); }
		}
		/// <summary>
		/// Gets or sets the name of the data source that is to be searched in.
		/// </summary>
		public string LookupDataSourceName
		{
			get { return _lookupDataSourceName; }
			set { SetProperty(value, ref _lookupDataSourceName, nameof(LookupDataSourceName)); }
		}

		/// <summary>
		/// Gets or sets the column name of the source column.
		/// </summary>
		public string LookupSourceColumnName
		{
			get { return _lookupSourceColumnName; }
			set { SetProperty(value, ref _lookupSourceColumnName, nameof(LookupSourceColumnName)); }
		}

		/// <summary>
		/// Gets or sets the column name of the target column.
		/// </summary>
		public string LookupTargetColumnName
		{
			get { return _lookupTargetColumnName; }
			set { SetProperty(value, ref _lookupTargetColumnName, nameof(LookupTargetColumnName)); }
		}

		/// <summary>
		/// Gets or sets the column name of the result column.
		/// </summary>
		public string LookupResultColumnName
		{
			get { return _lookupResultColumnName; }
			set { SetProperty(value, ref _lookupResultColumnName, nameof(LookupResultColumnName)); }
		}
        
		/// <inheritdoc />
		public QueryListElementAppliedStepAddLookupColumnInfo()
		{
			// The default is String, so a new step passes the Time check and only the four lookup
			// names remain to be filled in.
			ColumnDataType = DataElementInfoTypes.String;
			Category = QueryListStepCategories.UniteTables;
			IsQuickAdd = false;
			Icon = "pb_icon_search";
			PreviewImage = PreviewImageBaseUrl + "19_LookupColumn.gif";
			PreviewDescription = ResourcesHelper.GetValue("QueryListAddLookupColumnStep_PreviewDescription");

			SetUnchanged();
		}

		/// <inheritdoc />
		protected override object CloneOverride()
		{
			return new QueryListElementAppliedStepAddLookupColumnInfo();
		}

		/// <inheritdoc />
		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<QueryListElementAppliedStepAddLookupColumnInfo>(c =>
			{
				c.ColumnDataType = ColumnDataType;
				c.LookupDataSourceName = LookupDataSourceName;
				c.LookupSourceColumnName = LookupSourceColumnName;
				c.LookupTargetColumnName = LookupTargetColumnName;
				c.LookupResultColumnName = LookupResultColumnName;
			}));
		}

		/// <inheritdoc />
		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);
			if (ColumnDataType == DataElementInfoTypes.Time)
			{
				messages.AddError(ResourcesHelper.GetValue("_General_ColumnDataTypeIsNotValidForStep_0_OfDataflowElement_1_", GetDisplayName(false), GetParentQueryName()));
			}
			// Each name is checked on its own and adds its own error. A new step with nothing
			// filled in therefore gets four lookup-name errors, on top of whatever base.Validate
			// reports.
			if (LookupDataSourceName.IsNullOrWhiteSpace())
			{
				messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepAddLookupColumnInfo_LookupDataSourceNameIsNotValidForStep_0_OfDataflow_1_", GetDisplayName(false), GetParentQueryName()));
			}
			if (LookupSourceColumnName.IsNullOrWhiteSpace())
			{
				messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepAddLookupColumnInfo_LookupSourceColumnNameIsNotValidForStep_0_OfDataflow_1_", GetDisplayName(false), GetParentQueryName()));
			}
			if (LookupTargetColumnName.IsNullOrWhiteSpace())
			{
				messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepAddLookupColumnInfo_LookupTargetColumnNameIsNotValidForStep_0_OfDataflow_1_", GetDisplayName(false), GetParentQueryName()));
			}
			if (LookupResultColumnName.IsNullOrWhiteSpace())
			{
				messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepAddLookupColumnInfo_LookupResultColumnNameIsNotValidForStep_0_OfDataflow_1_", GetDisplayName(false), GetParentQueryName()));
			}
		}

		/// <inheritdoc />
		public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
		{
			string columnDataType;
			// The mapping is the same as in the add-column step: Number and Boolean keep their
			// names, and any other type becomes "String".
			if (ColumnDataType == DataElementInfoTypes.Number)
			{
				columnDataType = "Number";
			}
			else if (ColumnDataType == DataElementInfoTypes.Boolean)
			{
				columnDataType = "Boolean";
			}
			else
			{
				columnDataType = "String";
			}

			// The lookup script is registered under the next parameter name before the addColumn
			// line that refers to that name is emitted.
			string scriptName = variables.GetNextFunctionParameterName();
			// The data source and source column names are inserted as bare identifiers, while the
			// target and result column names become quoted literals. For example, source
			// Customers, source column CustId, target Id and result Name give return
			// data.Customers.lookup(item.CustId, 'Id', 'Name').
			variables.Add(new QueryListElementVariableInfo
			{
				Name = scriptName,
				Type = QueryListElementVariableInfoTypes.Script,
				Value = $"return data.{LookupDataSourceName}.lookup(item.{LookupSourceColumnName}, '{LookupTargetColumnName}', '{LookupResultColumnName}')"
			});

			// The emitted line has the same shape as in the add-column step. Only the script
			// behind the parameter name differs.
			code.AppendLine($"query.addColumn('{ColumnName}', columnType.{columnDataType}, {scriptName})");
		}
	}
}
