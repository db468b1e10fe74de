using Obdenix.HUB.Data.Common.Enums;

namespace Obdenix.HUB.Data.Common.Models;

/// <summary>
/// One cell of a shared variable list row: the column it belongs to, the column's type and the
/// value as the client sent it (a JSON token).
/// </summary>
public class SharedVariableListDataRowItemModel
{
    public string ColumnName { get; set; }

    public SharedVariableListColumnTypeEnum Type { get; set; }

    public object Value { get; set; }
}
