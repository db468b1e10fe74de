namespace Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;

/// <summary>The filter of a shared variable list read.</summary>
public class VariableListFilterOptionModel : FilterOptionModel
{
}

/// <summary>
/// Rows that meet every condition of <see cref="AndBlockConditionItems"/>, or all conditions of
/// any one of <see cref="OrBlockItems"/>.
/// </summary>
public class VariableListFilterConditionModel
{
    public List<ContitionBlockItemModel> AndBlockConditionItems { get; set; } = new List<ContitionBlockItemModel>();

    public List<OrBlockItemModel> OrBlockItems { get; set; } = new List<OrBlockItemModel>();
}

public class OrBlockItemModel
{
    public List<ContitionBlockItemModel> AndBlockConditionItems { get; set; } = new List<ContitionBlockItemModel>();
}

/// <summary>One condition: the column <see cref="LeftValue"/> compared to <see cref="RightValue"/>.</summary>
public class ContitionBlockItemModel
{
    public string LeftValue { get; set; }

    public RuleChangerDataOperators Operator { get; set; }

    public object RightValue { get; set; }
}
