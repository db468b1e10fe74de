using Obdenix.HUB.Data.Common.Enums;

namespace Obdenix.HUB.Data.Common.Models;

/// <summary>
/// A column of a shared variable list as the client saves it. An empty <see cref="OriginalName"/>
/// marks a new column; one that differs from <see cref="Name"/> marks a rename.
/// </summary>
public class SharedVariableListDataColumnModel
{
    public string Name { get; set; }

    public string OriginalName { get; set; }

    public SharedVariableListColumnTypeEnum Type { get; set; }

    public int? MaxLength { get; set; }

    public object DefaultValue { get; set; }

    public string ValidationType { get; set; }

    public string ValidationValue { get; set; }

    public int? ValidationListId { get; set; }

    public string ValidationListColumnName { get; set; }
}
