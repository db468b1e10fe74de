/*
 * Describes a query step that keeps the rows matching a user script held in RowFilterCode, with
 * DataFilter holding a JSON condition model alongside it. ToScriptCode does not put the script
 * inline. It registers the script as a Script variable under a generated parameter name and emits
 * query.filter with that name. Through IQueryListElementAppliedStepScriptDefined the step exposes
 * its one script and takes a replacement through SetDefinedScript, which also rewrites the old
 * source text inside DataFilter's conditions. Deserialization and cloning both fill in an empty
 * RowFilterCode when it is missing.
 */
using Obdenix.Designer.Core;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels;

[LocalizedDisplayName("_General_Filter")]
[AssociatedDialog(typeof(EditQueryAppliedStepFilterDialog))]
class QueryListElementAppliedStepFilterInfo : QueryListElementAppliedStepInfo, IQueryListElementAppliedStepScriptDefined
{
    public QueryListElementAppliedStepFilterInfo()
    {
        Category = QueryListStepCategories.FilterAndSort;
        IsQuickAdd = true;
        Icon = "pb_icon_filter";
        PreviewImage = PreviewImageBaseUrl + "13_Filter.gif";
        PreviewDescription = ResourcesHelper.GetValue("QueryListFilterStep_PreviewDescription");
        SetUnchanged();
    }

	/// <summary>
	/// Runs after deserialization and replaces a missing RowFilterCode with an empty one, so the
	/// step always has a script object to edit after loading.
	/// </summary>
	[OnDeserialized]
	internal void OnDeserializingMethod(StreamingContext context)
	{
		if (this.RowFilterCode == null)
		{
			this.RowFilterCode = new SimpleScriptInfo();
		}
	}

	private SimpleScriptInfo _rowFilterCode;
    private string _dataFilter;

    public SimpleScriptInfo RowFilterCode
    {
        get { return this._rowFilterCode; }
        set { this.SetProperty(value, ref this._rowFilterCode, nameof(this.RowFilterCode), true); }
    }
    public string DataFilter
    {
        get { return this._dataFilter; }
        set { this.SetProperty(value, ref this._dataFilter); }
    }

    protected override object CloneOverride()
    {
        return new QueryListElementAppliedStepFilterInfo();
    }
    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<QueryListElementAppliedStepFilterInfo>(
            c =>
                {
                    // The script object is cloned so that editing the clone's script leaves this
                    // step unchanged. A null script becomes an empty one.
                    c.RowFilterCode = this.RowFilterCode == null ? new SimpleScriptInfo() : (SimpleScriptInfo)this.RowFilterCode.Clone();
                    c.DataFilter = this.DataFilter;
                }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // A missing script object and blank script text are both errors.
        if (this.RowFilterCode == null || this.RowFilterCode.Script.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepFilterInfo_RowFilterScriptIsNotValidForStep_0_OfDataflow_1_", this.GetDisplayName(false), this.GetParentQueryName()));
        }
    }

    public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
    {
        // The name comes from the shared variables collection, and the script text is stored there
        // as a Script variable under that name. query.filter then refers to the script only by the
        // name.
        var script = variables.GetNextFunctionParameterName();
        variables.Add(new QueryListElementVariableInfo() { Name = script, Type = QueryListElementVariableInfoTypes.Script, Value = this.RowFilterCode?.Script });

        code.AppendLine($"query.filter({script})");
    }

    /// <summary>
    /// Always holds one entry, which is null when RowFilterCode is null; index 0 in
    /// SetDefinedScript refers to it.
    /// </summary>
    public IEnumerable<string> DefinedScripts => new[] { this.RowFilterCode?.Script}; 
    public void SetDefinedScript(int index, string script, string oldSource, string newSource)
    {
        // Only index 0 exists, matching the single entry in DefinedScripts.
        if (index != 0)
            throw new ArgumentOutOfRangeException(nameof(index));

        // With no DataFilter, the condition rewrite is skipped and only the script is replaced.
        if (this.DataFilter != null)
        {
            // The JSON is parsed into a condition model, which is edited in place and written back
            // as JSON at the end.
            var abc = FilterStepConditionalConverter.FromJsonRepresentation(this.DataFilter);
            foreach (var andBlockConditionItem in abc.AndBlockConditionItems)
            {
                if (andBlockConditionItem != null)
                {
                    // A raw value that contains oldSource has every occurrence replaced and is
                    // parsed again into a new value model. For example, oldSource "x" and
                    // newSource "y" turn "x+x" into "y+y". Values without oldSource are left
                    // untouched.
                    if (andBlockConditionItem?.LeftValue?.RawValue != null &&
                        andBlockConditionItem.LeftValue.RawValue.Contains(oldSource))
                    {
                        andBlockConditionItem.LeftValue =
                            FilterStepConditionalConverter.ConvertConditionBlockStringToModel(andBlockConditionItem
                                .LeftValue.RawValue.Replace(oldSource, newSource));
                    }
                }

                if (andBlockConditionItem != null)
                {
                    if (andBlockConditionItem?.RightValue?.RawValue != null &&
                        andBlockConditionItem.RightValue.RawValue.Contains(oldSource))
                    {
                        andBlockConditionItem.RightValue =
                            FilterStepConditionalConverter.ConvertConditionBlockStringToModel(andBlockConditionItem
                                .RightValue.RawValue.Replace(oldSource, newSource));
                    }
                }
            }

            // The same left and right rewrite is applied to the AND items nested inside each OR
            // block.
            foreach (var orBlockConditionItem in abc.OrBlockItems)
            {
                foreach (var andBlockConditionItem in orBlockConditionItem.AndBlockConditionItems)
                {
                    if (andBlockConditionItem != null)
                    {
                        if (andBlockConditionItem?.LeftValue?.RawValue != null &&
                            andBlockConditionItem.LeftValue.RawValue.Contains(oldSource))
                        {
                            andBlockConditionItem.LeftValue =
                                FilterStepConditionalConverter.ConvertConditionBlockStringToModel(
                                    andBlockConditionItem
                                        .LeftValue.RawValue.Replace(oldSource, newSource));
                        }
                    }

                    if (andBlockConditionItem != null)
                    {
                        if (andBlockConditionItem?.RightValue?.RawValue != null &&
                            andBlockConditionItem.RightValue.RawValue.Contains(oldSource))
                        {
                            andBlockConditionItem.RightValue =
                                FilterStepConditionalConverter.ConvertConditionBlockStringToModel(
                                    andBlockConditionItem
                                        .RightValue.RawValue.Replace(oldSource, newSource));
                        }
                    }
                }
            }

            this.DataFilter = FilterStepConditionalConverter.ToJsonRepresentation(abc);
        }

        // The new script is stored only when a script object exists, so with a null RowFilterCode
        // the argument is not kept.
        if (this.RowFilterCode != null)
            this.RowFilterCode.Script = script;
    }
}
