using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Repositories;
using Xunit;

namespace Hub.Tests;

public class DataTests
{
    private static readonly (string DbObject, string DataName)[] Lists = { ("flowlist.Sensors-0A1B", "Sensors") };

    [Fact]
    public void List_script_reads_the_named_list_from_its_table()
    {
        var result = TSqlHelper.ValidateHubFlowOutputListFilterSqlScript(
            "SELECT s.Temp FROM Sensors s JOIN flowlist.[Sensors-0A1B] t ON t.PB_ID_ = s.PB_ID_ WHERE s.Temp > 3", Lists, null);

        Assert.Empty(result.Errors);
        Assert.Contains("[flowlist].[Sensors-0A1B] AS s", result.FormattedSqlScript);
        Assert.Contains("[flowlist].[Sensors-0A1B] AS t", result.FormattedSqlScript);
    }

    [Theory]
    [InlineData("SELECT * FROM dbo.Users")]
    [InlineData("SELECT * FROM Sensors WHERE PB_ID_ IN (SELECT object_id FROM sys.tables)")]
    [InlineData("SELECT * INTO Copy FROM Sensors")]
    [InlineData("SELECT 1; DELETE FROM Sensors")]
    [InlineData("SELECT * FROM OtherDb.flowlist.Sensors")]
    [InlineData("SELECT * FROM OPENROWSET('SQLNCLI', 'Server=x;', 'SELECT 1') AS r")]
    [InlineData("SELECT dbo.Secret(1) FROM Sensors")]
    [InlineData("SELECT * FROM Sensors WHERE")]
    public void List_script_is_refused_beyond_the_users_lists(string script)
    {
        var result = TSqlHelper.ValidateHubFlowOutputListFilterSqlScript(script, Lists, null);

        Assert.NotEmpty(result.Errors);
        Assert.Null(result.FormattedSqlScript);
    }

    [Fact]
    public void Shared_list_read_takes_the_script_columns_and_sort_column_its_callers_set()
    {
        string Statement(FilterOptionModel filter) => SharedVariableListRepository.GetFilterStatement("Orders", new[] { "Orders" }, "WHERE ([Qty] > @flt0)", false, 20, filter, 40);

        // The row a caller added, read back as the list items API reads it.
        var inserted = Statement(new FilterOptionModel { SqlScript = "select * from Orders where Id =7 " });
        var sorted = Statement(new FilterOptionModel { Columns = { "Name", "Qty" }, SortColumn = "Qty" });

        Assert.Equal("SELECT *\nFROM   [variablelist].[Orders]\nWHERE  Id = 7", inserted.ReplaceLineEndings("\n").Trim());
        Assert.Equal("SELECT [Name], [Qty] from variablelist.[Orders] WITH (NOLOCK) WHERE ([Qty] > @flt0) ORDER BY [Qty] DESC  OFFSET 40 ROWS FETCH NEXT 20 ROWS ONLY", sorted);
        Assert.StartsWith("SELECT * from variablelist.[Orders] WITH (NOLOCK) WHERE ([Qty] > @flt0) ORDER BY ID DESC", Statement(new FilterOptionModel()));
        Assert.Throws<Exception>(() => Statement(new FilterOptionModel { SqlScript = "SELECT * FROM Users" }));
    }
}
