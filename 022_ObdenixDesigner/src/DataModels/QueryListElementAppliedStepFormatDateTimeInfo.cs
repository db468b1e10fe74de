/*
 * Describes a single-column step that turns a date/time column into text using the Format pattern.
 * Validation adds a blank-format error on top of the column-name check it inherits. ToScriptCode
 * emits one query.formatDateTime call with the escaped pattern.
 */
using Obdenix.Designer.Core;
using System.Text;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels;

[LocalizedDisplayName("QueryListElementAppliedStepFormatDateTimeInfo_SetDate_TimeFormat_asString_")]
[AssociatedDialog(typeof(EditQueryAppliedStepFormatDateTimeDialog))]
class QueryListElementAppliedStepFormatDateTimeInfo : QueryListElementAppliedStepColumnBasedInfo
{
    public QueryListElementAppliedStepFormatDateTimeInfo()
    {
        Category = QueryListStepCategories.ManipulateColumnData;
        IsQuickAdd = false;
        Icon = "pb_icon_datetime_format";
        PreviewImage = PreviewImageBaseUrl + "10_SetDateTimeFormat.gif";
        PreviewDescription = ResourcesHelper.GetValue("QueryListFormatDateTimeStep_PreviewDescription");
        PreviewInfo = ResourcesHelper.GetValue("QueryListFormatDateTimeStep_PreviewInfo");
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
        return new QueryListElementAppliedStepFormatDateTimeInfo();
    }
    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<QueryListElementAppliedStepFormatDateTimeInfo>(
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
        // Format has its backslashes and quotes escaped so it stays inside the script string; the number
        // step escapes quotes for this reason.
        code.AppendLine($"query.formatDateTime('{this.ColumnName}', '{EscapeScriptString(this.Format)}')");
    }

    /// <summary>
    /// Backslashes are doubled before quotes are escaped, so HH 'h' becomes HH \'h\' and a\b
    /// becomes a\\b. Null stays null and prints as an empty literal.
    /// </summary>
    private static string EscapeScriptString(string value)
    {
        return value?.Replace("\\", "\\\\").Replace("'", "\\'");
    }
}
