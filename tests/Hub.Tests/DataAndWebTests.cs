using System.Data.Common;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.Designer.DataModels;
using Obdenix.HUB.Flows.Common.Helpers;
using Obdenix.HUB.Flows.Common.Logging;
using Obdenix.HUB.Web.Common.Hosting;
using Obdenix.HUB.Web.Common.Logging.Enums;
using Xunit;

namespace Hub.Tests;

public class DataAndWebTests
{
    [Fact]
    public void Cell_values_become_sql_literals_by_column_type()
    {
        static SharedVariableListDataRowItemModel Cell(SharedVariableListColumnTypeEnum type, object value)
            => new SharedVariableListDataRowItemModel { ColumnName = "C", Type = type, Value = new JValue(value) };

        Assert.Equal("N'O''Brien'", DataTableHelper.GetSqlValue(Cell(SharedVariableListColumnTypeEnum.String, "O'Brien")));
        Assert.Equal("O'Brien", DataTableHelper.GetSqlValue(Cell(SharedVariableListColumnTypeEnum.String, "O'Brien"), useParams: true));
        Assert.Equal("1", DataTableHelper.GetSqlValue(Cell(SharedVariableListColumnTypeEnum.Boolean, true)));
        Assert.Equal("2.5", DataTableHelper.GetSqlValue(Cell(SharedVariableListColumnTypeEnum.Number, 2.5)));
        Assert.Throws<ArgumentException>(() => DataTableHelper.GetSqlValue(Cell(SharedVariableListColumnTypeEnum.Number, double.NaN)));
        Assert.Throws<ArgumentNullException>(() => DataTableHelper.GetSqlValue(Cell(SharedVariableListColumnTypeEnum.String, null)));
    }

    [Fact]
    public void Numeric_column_filter_compares_numbers()
    {
        Assert.Equal("Qty > 12 ", GridFilteringHelper.GetSqlCondition("Qty", "greaterthan", "12", typeof(int)));
        var parameters = new List<Microsoft.Data.SqlClient.SqlParameter>();
        Assert.Equal(" > @flt0 ", DataTableHelper.GetSqlOperator(Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels.RuleChangerDataOperators.GreaterThan, typeof(int), "12", parameters));
        Assert.Equal(12d, Assert.Single(parameters).Value);
    }

    [Fact]
    public void Multi_value_notequal_filter_excludes_every_value()
    {
        Assert.Equal("(C <> 'a'  AND C <> 'b' )", GridFilteringHelper.GetSqlCondition("C", "notequal", "a;b", typeof(string)));
    }

    [Fact]
    public void Finite_nvarchar_column_is_a_string_column()
    {
        Assert.Equal(SharedVariableListColumnTypeEnum.String, DataTableHelper.GetVariableListColumnType("nvarchar(100)"));
    }

    [Fact]
    public void Number_default_text_with_a_dot_is_read_the_same_under_a_comma_culture()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Assert.Equal("2.5", DataTableHelper.GetSqlValueFromString("2.5", SharedVariableListColumnTypeEnum.Number));
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void List_instructions_follow_their_operation_rules()
    {
        static ObdenixHUBDataInstructionSet Set(ObdenixHUBDataListInstructionType opCode, long lineNumber, bool withData)
        {
            var set = new ObdenixHUBDataInstructionSet();
            set.ListInstructions.Add(new ObdenixHUBDataListInstruction("Orders")
            {
                OpCode = opCode,
                LineNumber = lineNumber,
                Data = withData ? new Dictionary<string, object> { ["Qty"] = 1 } : null
            });
            return set;
        }

        Set(ObdenixHUBDataListInstructionType.Update, 7, true).Validate();
        Set(ObdenixHUBDataListInstructionType.Insert, 0, true).Validate();
        Set(ObdenixHUBDataListInstructionType.Delete, 7, false).Validate();
        Assert.Throws<InvalidOperationException>(() => Set(ObdenixHUBDataListInstructionType.Insert, 7, true).Validate());
        Assert.Throws<InvalidOperationException>(() => Set(ObdenixHUBDataListInstructionType.Truncate, 0, true).Validate());
        Assert.Throws<InvalidOperationException>(() => new ObdenixHUBDataInstructionSet().Validate());
        Assert.Throws<ArgumentException>(() => new ObdenixHUBDataListInstruction(" "));
    }

    [Fact]
    public void Cached_column_width_only_grows_and_max_wins()
    {
        var table = "t_" + Guid.NewGuid().ToString("N");
        ListColumnCapacityCache.Set(table, new Dictionary<string, int> { ["Name"] = 50 });
        ListColumnCapacityCache.Note(table, "NAME", 20);
        Assert.Equal(50, ListColumnCapacityCache.Get(table)["name"]);
        ListColumnCapacityCache.Note(table, "Name", -1);
        ListColumnCapacityCache.Note(table, "Name", 4000);
        Assert.Equal(-1, ListColumnCapacityCache.Get(table)["Name"]);
    }

    [Fact]
    public async Task Host_log_is_read_back_with_levels_and_messages()
    {
        var folder = Path.Combine(Path.GetTempPath(), "hub-log-" + Guid.NewGuid().ToString("N"));
        using (var logger = HostLoggerProvider.CreateLogger(folder))
        {
            logger.Information("started {Name}", "flow");
            logger.Warning("slow");
            logger.Fatal("stopped");
        }

        try
        {
            var entries = await LogHelper.GetLogEntriesAsync(Path.Combine(folder, "Flow.dll"));

            Assert.Equal(3, entries.Count);
            Assert.Contains(entries, e => e.Level == LogLevel.Info && e.Message.Trim() == "started flow");
            Assert.Contains(entries, e => e.Level == LogLevel.Warning && e.Message.Trim() == "slow");
            Assert.Contains(entries, e => e.Level == LogLevel.Critical && e.Message.Trim() == "stopped");
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public async Task Startup_failure_is_served_until_stop_is_requested()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var configuration = StartupConfiguration.Load(Array.Empty<string>());
        using var coordinator = StartupServiceCoordinator.Create("Test Hub");
        using var stop = new CancellationTokenSource();
        var run = StartupFailureHost.TryRunAsync(configuration, "Test Hub", new InvalidOperationException("settings broken"),
            port, null, coordinator, stop.Token);

        using var client = new HttpClient();
        HttpResponseMessage response = null;
        for (var i = 0; i < 50 && response == null; i++)
        {
            try
            {
                response = await client.GetAsync($"http://127.0.0.1:{port}/any/path");
            }
            catch (HttpRequestException)
            {
                await Task.Delay(100);
            }
        }

        Assert.NotNull(response);
        Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
        Assert.Contains("Test Hub could not start: settings broken", await response.Content.ReadAsStringAsync());

        stop.Cancel();
        Assert.Equal(StartupFailureOutcome.Stopped, await run);
    }

    [Fact]
    public void Recovery_is_probed_only_for_database_failures()
    {
        var configuration = StartupConfiguration.Load(new[] { "--ConnectionStrings:ObdenixConnection=Server=localhost;Database=Hub" });

        Assert.Null(StartupDatabaseGate.RecoveryProbeFor(configuration, "db", new InvalidOperationException("bug")));
        Assert.NotNull(StartupDatabaseGate.RecoveryProbeFor(configuration, "db", new InvalidOperationException("wrapped", new TestDbException())));
        Assert.Null(StartupDatabaseGate.RecoveryProbeFor(StartupConfiguration.Load(Array.Empty<string>()), "db", new TestDbException()));
    }

    private sealed class TestDbException : DbException
    {
    }
}
