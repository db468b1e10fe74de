using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;

namespace Obdenix.HUB.Data.Common.Models;

/// <summary>
/// How a HUB list is read: either a SQL script, or the chosen columns filtered by
/// <see cref="VariableListFilterConditionModel"/> and sorted by <see cref="SortColumn"/>.
/// </summary>
public class FilterOptionModel
{
    public string SqlScript { get; set; }

    /// <summary>The columns to return; none means all.</summary>
    public List<string> Columns { get; set; } = new List<string>();

    public string SortColumn { get; set; }

    public VariableListFilterConditionModel VariableListFilterConditionModel { get; set; }
}
