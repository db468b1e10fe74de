using Obdenix.BuildingBlocks;
using Xunit;

namespace BuildingBlocks.Tests;

/// <summary>
/// The text rules of the Lua generator that every block's code goes through: statement bodies
/// are indented, Lua long strings keep their content, strings are quoted. Blocks themselves are
/// WPF elements and are not created here; neither is the loop-body continue label, which reads
/// the WPF-bound Constants class.
/// </summary>
public class LuaGenerationTests
{
    private readonly CodeGenerator _lua = new CodeGenerator();

    [Fact]
    public void A_statement_body_is_indented_but_a_long_string_keeps_its_lines()
    {
        var body = "local s = [==[first\n  second]==]\nprint(s)\n";

        var indented = _lua.PrefixLines(body);

        Assert.Equal("   local s = [==[first\n  second]==]\n   print(s)\n", indented);
    }

    [Fact]
    public void A_long_string_closed_on_its_own_line_does_not_stop_the_indent()
    {
        var body = "local s = [[one]]\nprint(s)";

        Assert.Equal("   local s = [[one]]\n   print(s)", _lua.PrefixLines(body));
    }

    [Fact]
    public void A_closing_bracket_with_another_level_does_not_end_the_long_string()
    {
        var body = "x = [=[a\n]]\nb]=]\ny()";

        Assert.Equal("   x = [=[a\n]]\nb]=]\n   y()", _lua.PrefixLines(body, CodeGenerator.Indent));
    }

    [Theory]
    [InlineData("it's", @"'it\'s'")]
    [InlineData(@"it\'s", @"'it\\\'s'")]
    [InlineData(null, "''")]
    [InlineData("C:\\temp\\\r\n", @"'C:\\temp\\\r\n'")]
    public void Quote_escapes_single_quotes_and_keeps_escaped_ones_literal(string text, string expected)
    {
        Assert.Equal(expected, _lua.Quote(text));
    }
}
