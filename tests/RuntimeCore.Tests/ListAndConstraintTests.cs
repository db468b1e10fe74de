using Newtonsoft.Json;
using Obdenix.Runtime;
using Xunit;

namespace RuntimeCore.Tests;

public class ListAndConstraintTests
{
    [Fact]
    public void Csv_export_quotes_a_value_that_holds_a_comma()
    {
        var list = new ListElement { Name = "Addresses" };
        list.Columns.Add(ListElementColumn.Create("Name", ListElementColumnDataType.String));
        list.Columns.Add(ListElementColumn.Create("City", ListElementColumnDataType.String));
        var row = list.Columns.CreateObjectElement();
        row["Name"].Value = "Smith, John";
        row["City"].Value = "Berlin";
        list.Items!.Add(row);

        Assert.Equal("Name,City" + Environment.NewLine + "\"Smith, John\",Berlin", list.CreateCsv());
    }

    [Fact]
    public void A_regex_constraint_keeps_its_regex_through_json()
    {
        var constraint = new ElementConstraint { Type = ConstraintType.StringConstraint, Value = new StringConstraintRegex { Regex = "^[0-9]+$" } };

        var read = JsonConvert.DeserializeObject<ElementConstraint>(JsonConvert.SerializeObject(constraint))!;

        Assert.Equal("^[0-9]+$", Assert.IsType<StringConstraintRegex>(read.Value).Regex);
    }

    [Fact]
    public void A_nil_value_for_a_regex_constrained_parameter_fails_the_check()
    {
        var function = new FunctionScript { Name = "SetCode" };
        function.Parameters.Add(new FunctionScriptParameter
        {
            ParameterName = "code",
            UseConstraint = true,
            Constraint = new ElementConstraint { Type = ConstraintType.StringConstraint, Value = new StringConstraintRegex { Regex = "^[0-9]+$" } },
        });

        Assert.False(function.CheckFunctionParameters(new Dictionary<string, object> { ["code"] = null! }, out var message));
        Assert.Contains("regex", message);
    }

    [Fact]
    public void A_number_constraint_with_a_tenth_tick_lists_its_maximum()
    {
        var values = new NumberConstraint(0, 1, 0.1).GetConstraintValues();

        Assert.Equal(11, values.Count);
        Assert.Equal(1.ToString(), values[^1]);
    }

    [Fact]
    public void A_number_on_a_tenth_tick_grid_passes_validation()
    {
        var element = new ObdenixNumberElement
        {
            Name = "Speed",
            Constraint = new ElementConstraint { Type = ConstraintType.NumberConstraint, Value = new NumberConstraint(0, 1, 0.1) },
        };

        Assert.True(element.ValidateConstrains(0.3));
    }

    [Fact]
    public void A_string_with_an_empty_regex_constraint_passes_validation()
    {
        var element = new ObdenixStringElement
        {
            Name = "Code",
            Constraint = new ElementConstraint { Type = ConstraintType.StringConstraint, Value = new StringConstraintRegex { Regex = "" } },
        };

        Assert.True(element.ValidateConstrains("A1"));
    }
}
