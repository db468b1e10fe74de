/*
 * Describes a query step that computes a duration from a timestamp column read with InputFormat
 * and writes it to NewColumnName. Two optional sources are each switched by a flag:
 * UseReferenceColumn with ReferenceColumnName, and UseEndTimeSource with EndTimeSourceName.
 * ToScriptCode turns all of these into one query.duration call, passing nil for any option that is
 * off or has an empty name. CloneProperties copies all seven values.
 */
using Obdenix.Designer.Core;
using System.Text;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels;

[LocalizedDisplayName("_General_Duration")]
[AssociatedDialog(typeof(EditQueryAppliedStepDurationDialog))]
class QueryListElementAppliedStepDurationInfo : QueryListElementAppliedStepInfo
{
    public QueryListElementAppliedStepDurationInfo()
    {
        Category = QueryListStepCategories.Calculations;
        IsQuickAdd = false;
        Icon = "pb_icon_timer";
        PreviewImage = PreviewImageBaseUrl + "27_Duration.gif";
        PreviewDescription = ResourcesHelper.GetValue("QueryListDurationStep_PreviewDescription");
        PreviewInfo = ResourcesHelper.GetValue("QueryListDurationStep_PreviewInfo");
        SetUnchanged();
    }

    protected override object CloneOverride()
    {
        return new QueryListElementAppliedStepDurationInfo();
    }
    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<QueryListElementAppliedStepDurationInfo>(
            c =>
                {
                    c.TimestampColumnName = this.TimestampColumnName;
                    c.InputFormat = this.InputFormat;
                    c.NewColumnName = this.NewColumnName;
                    c.UseReferenceColumn = this.UseReferenceColumn;
                    c.ReferenceColumnName = this.ReferenceColumnName;
                    c.UseEndTimeSource = this.UseEndTimeSource;
                    c.EndTimeSourceName = this.EndTimeSourceName;
                }));
    }


    private string _timestampColumnName;
    private string _inputFormat;
    private string _newColumnName;
    
    /// <summary>
    /// The flag and the name are stored separately, and turning the flag off does not clear the
    /// name.
    /// </summary>
    private bool _useReferenceColumn;
    private string _referenceColumnName;

    private bool _useEndTimeSource;
    private string _endTimeSourceName;

    public string TimestampColumnName
    {
        get { return this._timestampColumnName; }
        set { this.SetProperty(value, ref this._timestampColumnName); }
    }

    public string InputFormat
    {
        get { return this._inputFormat; }
        set { this.SetProperty(value, ref this._inputFormat); }
    }

    public string NewColumnName
    {
        get { return this._newColumnName; }
        set { this.SetProperty(value, ref this._newColumnName); }
    }
    
    public bool UseReferenceColumn
    {
        get { return this._useReferenceColumn; }
        set { this.SetProperty(value, ref this._useReferenceColumn); }
    }
    public string ReferenceColumnName
    {
        get { return this._referenceColumnName; }
        set { this.SetProperty(value, ref this._referenceColumnName); }
    }

    public bool UseEndTimeSource
    {
        get { return this._useEndTimeSource; }
        set { this.SetProperty(value, ref this._useEndTimeSource); }
    }
    public string EndTimeSourceName
    {
        get { return this._endTimeSourceName; }
        set { this.SetProperty(value, ref this._endTimeSourceName); }
    }

    public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
    {
        // Both the flag and a non-empty name are needed. UseReferenceColumn set to true with an
        // empty name still yields nil.
        var referenceColumnName = this.UseReferenceColumn && !this.ReferenceColumnName.IsNullOrEmpty() ? $"'{EscapeLiteral(this.ReferenceColumnName)}'" : "nil";
        // The end-time source is written as 'data.' followed by the escaped name, so a source
        // named Shift becomes 'data.Shift'.
        var endTimeSource = this.UseEndTimeSource && !this.EndTimeSourceName.IsNullOrEmpty() ? $"'data.{EscapeLiteral(this.EndTimeSourceName)}'" : "nil";
        // Values are placed inside single quotes with backslashes and quotes escaped, so a name
        // containing a quote stays inside its literal.
        code.AppendLine($"query.duration('{EscapeLiteral(this.TimestampColumnName)}', '{EscapeLiteral(this.InputFormat)}', '{EscapeLiteral(this.NewColumnName)}', {referenceColumnName}, {endTimeSource})");
    }

    /// <summary>
    /// Backslashes are doubled before quotes are escaped, because the other order would double the
    /// backslash just added for each quote. For example, a\b'c becomes a\\b\'c. Null returns null,
    /// which prints as an empty literal.
    /// </summary>
    private static string EscapeLiteral(string value)
    {
        return value?.Replace("\\", "\\\\").Replace("'", "\\'");
    }
}
