/*
 * Describes a single-column step that turns a number or time-span column into text using the
 * Format pattern. It keeps the inherited column-name check and adds a blank-format error.
 * ToScriptCode emits one query.formatNumberAndTimeSpan call with the quotes in the pattern
 * escaped.
 */
using Obdenix.Designer.Core;
using System.Text;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels;

[LocalizedDisplayName("QueryListElementAppliedStepFormatNumberInfo_SetFormatForNumber_asString_")]
[AssociatedDialog(typeof(EditQueryAppliedStepFormatNumberDialog))]
class QueryListElementAppliedStepFormatNumberInfo : QueryListElementAppliedStepColumnBasedInfo
{
    public QueryListElementAppliedStepFormatNumberInfo()
    {
        Category = QueryListStepCategories.ManipulateColumnData;
        IsQuickAdd = false;
        Icon = "pb_icon_number_format";
        PreviewImage = PreviewImageBaseUrl + "09_SetFormatForNumber.gif";
        PreviewDescription = ResourcesHelper.GetValue("QueryListFormatNumberStep_PreviewDescription");
        PreviewInfo = ResourcesHelper.GetValue("QueryListFormatNumberStep_PreviewInfo");
        SetUnchanged();
    }

    private string _format;

    public string Format
    {
        get { return this._format; }
        set { this.SetProperty(value, ref this._format); }
    }

    protected override object CloneOverride()
    {
        return new QueryListElementAppliedStepFormatNumberInfo();
    }
    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<QueryListElementAppliedStepFormatNumberInfo>(
            c =>
                {
                    c.Format = this.Format;
                }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // A format made only of spaces counts as blank and is reported.
        if (this.Format.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("_General_FormatIsNotValidForStep_0_OfDataflowElement_1_", this.GetDisplayName(false), this.GetParentQueryName()));
        }
    }

    public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
    {
        // Replace single quotes to prevent issues with parameter resolving.
        var format = this.Format.Replace("'", "\\'");
        // Only single quotes are escaped here, so #,##0 'pcs' is sent as '#,##0 \'pcs\'' and
        // backslashes pass through unchanged.
        code.AppendLine($"query.formatNumberAndTimeSpan('{this.ColumnName}', '{format}')");
    }
}
