using System.Reflection;
using Obdenix.Runtime.Controls;
using Xunit;

namespace Obdenix.Runtime.Tests;

/// <summary>
/// Conditional formatting: the Designer's rule JSON is read into rules whose conditions the
/// manager checks against the package's data sources before it sets or restores a control's
/// properties (that last step is WPF and not run here).
/// </summary>
public class ConditionalFormattingTests
{
    private static readonly MethodInfo RuleConditionsValid =
        typeof(ConditionalFormattingManager).GetMethod("RuleConditionsValid", BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>
    /// Checks a rule as ApplyRules does. Values here are constants: reading a data source goes
    /// through the control's DataContext, which is WPF and does not load here.
    /// </summary>
    private static bool Matches(RuleModel rule) =>
        (bool)RuleConditionsValid.Invoke(new ConditionalFormattingManager(new Data()), [null, rule]);

    private static string Condition(string left, int op, string right) =>
        $"{{\"o\":{op},\"l\":{{\"rv\":\"{left}\"}},\"r\":{{\"rv\":\"{right}\"}}}}";

    [Fact]
    public void Designer_rule_matches_on_its_and_block_or_else_on_a_full_or_block()
    {
        // Operators as the Designer stores them: 0 LT, 2 EQ, 4 GT.
        var json = "\"t\":false,\"r\":[" +
            $"{{\"t\":\"all and\",\"ab\":[{Condition("9", 0, "10")},{Condition("b", 4, "a")}],\"tb\":[{{\"p\":\"Background\",\"v\":\"Red\"}}]}}," +
            $"{{\"t\":\"or\",\"ab\":[{Condition("1", 2, "1")},{Condition("1", 2, "2")}],\"ob\":[{{\"ab\":[]}},{{\"ab\":[{Condition("x", 2, "x")}]}}]}}," +
            $"{{\"t\":\"empty or\",\"ab\":[{Condition("1", 2, "2")}],\"ob\":[{{\"ab\":[]}}]}}]";

        var model = ConditionalFormattingConverter.FromJsonRepresentation(json);

        Assert.Equal("Background", model.Rules[0].ThenBlockItems[0].PropertyName);
        Assert.Equal([true, true, false], model.Rules.Select(Matches));
    }

    [Theory]
    // Numbers compare as numbers, booleans only by (in)equality, other text ordinally.
    [InlineData("9", ObdenixRuleChangerDataOperators.LT, "10", true)]
    [InlineData("True", ObdenixRuleChangerDataOperators.EQ, "true", true)]
    [InlineData("true", ObdenixRuleChangerDataOperators.GT, "false", false)]
    [InlineData("b", ObdenixRuleChangerDataOperators.GT, "a", true)]
    // An empty value equals a missing one, and no text contains an empty value.
    [InlineData("", ObdenixRuleChangerDataOperators.EQ, null, true)]
    [InlineData("abc", ObdenixRuleChangerDataOperators.Contains, "", false)]
    public void Operators_follow_the_value_kind(string left, ObdenixRuleChangerDataOperators op, string right, bool expected)
    {
        var rule = new RuleModel();
        rule.AndBlockConditionItems.Add(new ContitionBlockItemModel
        {
            Operator = op,
            LeftValue = new ConditionBlockValueDataModel(left),
            RightValue = new ConditionBlockValueDataModel(right)
        });

        Assert.Equal(expected, Matches(rule));
    }

    [Fact]
    public void Template_rule_reads_its_right_value_from_the_row_of_the_template_source()
    {
        var model = ConditionalFormattingConverter.FromJsonRepresentation(
            "\"t\":true,\"td\":\"Machines\",\"r\":[{\"ab\":[{\"o\":2,\"l\":{\"rv\":\"{State}\",\"d\":\"State\"},\"r\":{\"rv\":\"{Limit Value}\",\"d\":\"Limit Value\"}}],\"tb\":[{\"p\":\"Foreground\",\"v\":\"Red\"}]}]");

        ConditionalFormattingConverter.ConvertRightValuesToIndexBasedFormat(model, null);

        var condition = model.Rules[0].AndBlockConditionItems[0];
        Assert.Equal("{Machines[index].[\"Limit Value\"]}", condition.RightValue.RawValue);
        Assert.Equal(("Machines", "Limit Value", 0), (condition.RightValue.DataSourceName, condition.RightValue.DataSourceColumnName, condition.RightValue.RowIndex));
        // The left value reads the row's own property and stays as it was.
        Assert.Equal("{State}", condition.LeftValue.RawValue);
    }
}
