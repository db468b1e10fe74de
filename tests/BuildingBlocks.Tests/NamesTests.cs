using Obdenix.BuildingBlocks;
using Xunit;

namespace BuildingBlocks.Tests;

/// <summary>
/// How the generator turns variable names into Lua identifiers.
/// </summary>
public class NamesTests
{
    [Fact]
    public void A_variable_name_becomes_one_safe_identifier_for_all_its_uses()
    {
        var names = new Names();

        Assert.Equal("my_count", names.GetName("my count", NameType.Variable));
        Assert.Equal("my_count", names.GetName("My Count", NameType.Variable));
    }

    [Fact]
    public void Lua_keywords_and_library_names_are_never_used_as_identifiers()
    {
        var names = new Names();

        Assert.Equal("end2", names.GetName("end", NameType.Variable));
        Assert.Equal("string2", names.GetName("string", NameType.Variable));
    }

    [Fact]
    public void Different_names_that_sanitize_alike_get_distinct_identifiers()
    {
        var names = new Names();

        Assert.Equal("a_b", names.GetName("a b", NameType.Variable));
        Assert.Equal("a_b2", names.GetName("a-b", NameType.Variable));
        Assert.Equal("a_b3", names.GetName("a.b", NameType.Variable));
    }

    [Fact]
    public void A_leading_digit_gets_a_prefix_and_a_missing_name_a_placeholder()
    {
        var names = new Names();

        Assert.Equal("my_1st", names.GetSafeName("1st"));
        Assert.Equal("unnamed", names.GetSafeName(null));
    }

    [Fact]
    public void The_variable_prefix_applies_to_variables_and_not_to_procedures()
    {
        var names = new Names("v_");

        Assert.Equal("v_total", names.GetName("total", NameType.Variable));
        Assert.Equal("v_total", names.GetName("total", NameType.Variable));
        Assert.Equal("total2", names.GetName("total", NameType.Procedure));
    }

    [Fact]
    public void Reset_forgets_the_names_of_the_previous_script()
    {
        var names = new Names();
        names.GetName("x", NameType.Variable);

        names.Reset();

        Assert.Equal("x", names.GetName("x", NameType.Variable));
    }
}
