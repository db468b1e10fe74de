/*
 * Removes the single column named by ColumnName from the column-based base class and writes one
 * query.removeColumn line. Its constructor sets no category, icon or preview, and its display name
 * is a fixed English text.
 */
using Obdenix.Designer.Core;
using System.Text;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Remove Column")]
    [AssociatedDialog(typeof(EditQueryAppliedStepRemoveColumnDialog))]
    internal class QueryListElementAppliedStepRemoveColumnInfo : QueryListElementAppliedStepColumnBasedInfo
    {
        public QueryListElementAppliedStepRemoveColumnInfo()
        {
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new QueryListElementAppliedStepRemoveColumnInfo();
        }

        public override void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code)
        {
            code.AppendLine($"query.removeColumn('{ColumnName}')");
        }
    }
}
