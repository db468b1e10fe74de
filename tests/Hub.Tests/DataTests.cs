using Obdenix.HUB.Data;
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
}
