/*
 * Describes one column of a shared variable list schema: name, type, optional maximum length, an
 * untyped default value, and the validation fields also kept per column.
 */
using Obdenix.HUB.Data.Common.Enums;

namespace Obdenix.HUB.Data.Models;

public partial class SharedVariableListSchemaColumnData
{
    public string Name { get; set; }
    public SharedVariableListColumnTypeEnum Type { get; set; }
    public int? MaxLength { get; set; }
    public object DefaultValue { get; set; }
    public string ValidationType { get; set; }
    public string ValidationValue { get; set; }
    public int? ValidationListId { get; set; }
    public string ValidationListColumnName { get; set; }
}
