/*
 * Describes a query step that filters rows by comparing date/time columns. Its rules are kept as
 * one serialized string in FilterList. The step-level IgnoreTime, which is true for a new step, is
 * passed to the rule parser as the fallback for rules whose text has no IgnoreTime field.
 * ToScriptCode parses the list and emits one query.filterColumnsByDateTime call carrying every
 * rule's text.
 */
using Obdenix.Designer.Core;
using System.Linq;
using System.Text;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels;

[LocalizedDisplayName("_General_FilterByDate_timeColumns")]
[AssociatedDialog(typeof(EditQueryAppliedStepFilterByDateTimeColumnsDialog))]
class QueryListElementAppliedStepFilterByDateTimeColumnsInfo : QueryListElementAppliedStepInfo
{
    public QueryListElementAppliedStepFilterByDateTimeColumnsInfo()
    {
        this.IgnoreTime = true;
        Category = QueryListStepCategories.FilterAndSort;
        IsQuickAdd = false;
        Icon = "pb_icon_datetime_filter";
        PreviewImage = PreviewImageBaseUrl + "14_FilterByDateTime.gif";
        PreviewDescription = ResourcesHelper.GetValue("QueryListFilterByDateTimeColumnsStep_PreviewDescription");
        PreviewInfo = ResourcesHelper.GetValue("QueryListFilterByDateTimeColumnsStep_PreviewInfo");
        SetUnchanged();
    }

    protected override object CloneOverride()
    {
        return new QueryListElementAppliedStepFilterByDateTimeColumnsInfo();
    }
    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<QueryListElementAppliedStepFilterByDateTimeColumnsInfo>(
            c =>
            {
                c.FilterList = this.FilterList;
                c.IgnoreTime = this.IgnoreTime;
            }));
    }

    private string _filterList;
    private bool _ignoreTime;

    public string FilterList
    {
        get { return this._filterList; }
        set { this.SetProperty(value, ref this._filterList); }
    }
    public bool IgnoreTime
    {
        get { return this._ignoreTime; }
        set { this.SetProperty(value, ref this._ignoreTime); }
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // Only checks that some text is present; rules that fail to parse are not reported here.
        if (this.FilterList.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepFilterByDateTimeColumnsInfo_FilterListIsNotValidForStep_0_OfDataflow_1_", this.GetDisplayName(false), this.GetParentQueryName()));
        }
    }

    public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
    {
        var collection = QueryListElementAppliedStepFilterByDateTimeColumnsInfoRuleCollection.Parse(this.FilterList, this.IgnoreTime);
        // When no rule parses, no line is emitted at all.
        if (collection.Count > 0)
        {
            var items = collection.Select(r => r.ToStringRepresentation());
            // Doubled braces are literal braces in an interpolated string, so two rules give
            // query.filterColumnsByDateTime({ 'r1', 'r2' }).
            code.AppendLine($"query.filterColumnsByDateTime({{ '{string.Join("', '", items)}' }})");
        }
    }
}
