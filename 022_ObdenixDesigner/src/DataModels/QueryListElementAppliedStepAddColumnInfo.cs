/*
 * Models a query step that appends a column whose values come from a user-written script. The step
 * stores the column type and the script, validates both, and deep-copies the script when cloned.
 * ToScriptCode registers the script as a variable in the shared collection and emits one
 * query.addColumn line that refers to it by name. DefinedScripts and SetDefinedScript expose that
 * script as a one-entry list, so index 0 is the only valid index. After deserialization, a missing
 * script object is replaced with an empty one.
 */
using Obdenix.Designer.Core;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Obdenix.Designer.DataModels
{
	/// <summary>
	/// Represents a step for adding a new data column.
	/// </summary>
	[LocalizedDisplayName("_General_AddColumn")]
	[AssociatedDialog(typeof(EditQueryAppliedStepAddColumnDialog))]
	class QueryListElementAppliedStepAddColumnInfo : QueryListElementAppliedStepColumnBasedInfo, IQueryListElementAppliedStepScriptDefined
	{
		#region Fields

		/// <summary>
		/// Only Number and Boolean get their own script type. Validate rejects Time, and
		/// ToScriptCode emits every other value as String.
		/// </summary>
		private DataElementInfoTypes _columnDataType;
		private SimpleScriptInfo _columnCreationCode;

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
		/// Gets or sets the script for creating the new column.
		/// </summary>
		public SimpleScriptInfo ColumnCreationCode
		{
			get { return _columnCreationCode; }
			set { SetProperty(value, ref _columnCreationCode, nameof(ColumnCreationCode), true); }
		}

		/// <inheritdoc />
		public IEnumerable<string> DefinedScripts => new[] { ColumnCreationCode?.Script };
        
		/// <inheritdoc />
		public QueryListElementAppliedStepAddColumnInfo()
		{
			// The default is String, so a new step already passes the Time check in Validate.
			ColumnDataType = DataElementInfoTypes.String;
			Category = QueryListStepCategories.EditColumnsAndTables;
			IsQuickAdd = true;
			Icon = "pb_icon_add_column";
			PreviewImage = PreviewImageBaseUrl + "01_AddColumn.gif";
			PreviewDescription = ResourcesHelper.GetValue("QueryListAddColumnStep_PreviewDescription");

			SetUnchanged();
		}

		/// <inheritdoc />
		[OnDeserialized]
		internal void OnDeserializingMethod(StreamingContext context)
		{
			// Runs after the object has been filled from serialized data. If the stored step had
			// no script object, an empty one is created so that SetDefinedScript has something to
			// write into.
			if (ColumnCreationCode == null) ColumnCreationCode = new SimpleScriptInfo();
		}

		/// <inheritdoc />
		protected override object CloneOverride()
		{
			return new QueryListElementAppliedStepAddColumnInfo();
		}

		/// <inheritdoc />
		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<QueryListElementAppliedStepAddColumnInfo>(c =>
			{
				c.ColumnDataType = ColumnDataType;
				// The script object is cloned rather than shared, so editing the clone's script
				// leaves this step unchanged. A null script stays null.
				c.ColumnCreationCode = (SimpleScriptInfo)ColumnCreationCode?.Clone();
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
			
			// A null script object and a blank or whitespace-only script both produce the same
			// error.
			if (ColumnCreationCode == null
				|| ColumnCreationCode.Script.IsNullOrWhiteSpace())
			{
				messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepAddColumnInfo_ColumnCreationCodeIsNotValidForStep_0_OfDataflow_1_", GetDisplayName(false), GetParentQueryName()));
			}
		}

		/// <inheritdoc />
		public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
		{
			string columnDataType;

			// For example, Number gives "Number", while String, Time or any other value falls
			// through to "String".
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

			// The parameter name is taken from the collection shared across steps. The script is
			// registered under that name before the line that refers to it is emitted, so the
			// script text is never inlined into the query line.
			string scriptName = variables.GetNextFunctionParameterName();
			variables.Add(new QueryListElementVariableInfo
			{
				Name = scriptName,
				Type = QueryListElementVariableInfoTypes.Script,
				Value = ColumnCreationCode?.Script,
			});

			// For a column Total of type Number this emits query.addColumn('Total',
			// columnType.Number, …), with the generated parameter name as the last argument.
			code.AppendLine($"query.addColumn('{ColumnName}', columnType.{columnDataType}, {scriptName})");
		}
        
		/// <inheritdoc />
		public void SetDefinedScript(int index,
			string script,
			string oldSource,
			string newSource)
		{
			// Index 0 matches the single entry in DefinedScripts. The oldSource and newSource
			// arguments are not used.
			if (index != 0) throw new ArgumentOutOfRangeException(nameof(index));
			// When there is no script object, the new script is dropped without any error.
			if (ColumnCreationCode != null) ColumnCreationCode.Script = script;
		}
	}
}
