using ERPConnect.XtractQL;
using Xunit;

namespace RuntimeCore.Tests;

public class XtractQLTests
{
    [Fact]
    public void Table_select_keeps_a_decimal_in_its_where_clause()
    {
        var parser = new Parser(new Tokenizer("SELECT * FROM MARA WHERE BRGEW = 1.5"));
        parser.Parse();

        Assert.Equal("BRGEW = 1.5", ((Select)parser.Result.Commands[0]).WhereClause);
    }
}
