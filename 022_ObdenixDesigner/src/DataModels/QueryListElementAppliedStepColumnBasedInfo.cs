/*
 * Shared base for steps that act on one named column. It holds ColumnName, copies it when cloning,
 * adds an error in Validate when the name is blank, and returns the name as the display name's
 * extra text.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels;

abstract class QueryListElementAppliedStepColumnBasedInfo : QueryListElementAppliedStepInfo
{
    private string _columnName;

    public string ColumnName
    {
        get { return this._columnName; }
        set { this.SetProperty(value, ref this._columnName); }
    }

    protected override object CloneProperties(object clone)
    {
        return base.CloneProperties(clone.As<QueryListElementAppliedStepColumnBasedInfo>(
            c =>
            {
                c.ColumnName = this.ColumnName;
            }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        if (this.ColumnName.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("QueryListElementAppliedStepColumnBasedInfo_ColumnNameIsNotValidForStep_0_OfDataflow_1_", this.GetDisplayName(false), this.GetParentQueryName()));
        }
    }

    protected override string GetDisplayNameExtraText()
    {
        return this.ColumnName;
    }
}
