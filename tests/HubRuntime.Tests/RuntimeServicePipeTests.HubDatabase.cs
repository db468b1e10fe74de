#if HUB_DATABASE
using System.IO.Compression;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Extensions;
using Obdenix.HUB.Data.Models;
using MessageType = Obdenix.HUB.Flows.Common.PipeCommunication.MessageType;
using Xunit;

namespace HubRuntime.Tests;

/// <summary>
/// The runtime service as the HUB starts it beside its own settings file (RuntimeService/../appsettings.json) and
/// database, here the database stand-in: the service reads the HUB's MQTT settings from [dbo].[Settings] at start,
/// and a flow's OutputToList step looks its HUB list up through [dbo].[HubFlowOutputLists] and the list's table.
/// </summary>
public sealed partial class RuntimeServicePipeTests
{
    private string _hubDatabase;

    [Fact]
    public async Task OutputToListStepFindsItsHubListInTheHubDatabase()
    {
        var applicationId = "flows" + Guid.NewGuid().ToString("N")[..8];
        _hubDatabase = Path.Combine(Path.GetTempPath(), $"hubruntime-{Guid.NewGuid():N}.db");
        var connectionString = $"Data Source={_hubDatabase};Initial Catalog=ObdenixHub;Integrated Security=True";
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"),
            new Newtonsoft.Json.Linq.JObject { ["ConnectionStrings"] = new Newtonsoft.Json.Linq.JObject { ["ObdenixConnection"] = connectionString } }.ToString());

        // The HUB's records of the uploaded project: its settings, the project, its flow and the flow's output list,
        // whose table lives in the flowlist schema.
        await using (var connection = new SqlConnection(connectionString))
        {
            await connection.OpenAsync();
            // The HUB's start creates the schema with its update scripts (DataBase/UpdateScripts beside the program).
            foreach (var script in new[] { "VersionsUpdate.sql", "1.26.0.0.sql", "settings.sql" })
            {
                var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DataBase", "UpdateScripts", script));
                foreach (var batch in System.Text.RegularExpressions.Regex.Split(text, @"^\s*GO\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline).Where(b => b.Trim() != ""))
                {
                    await using var update = new SqlCommand(batch, connection);
                    await update.ExecuteNonQueryAsync();
                }
            }
            await using var create = new SqlCommand("CREATE TABLE [flowlist].[Readings_1] ([PB_ID_] INTEGER PRIMARY KEY, [Sensor] nvarchar(50), [Value] float)", connection);
            await create.ExecuteNonQueryAsync();
        }

        var services = new ServiceCollection();
        services.RegisterDataAccess(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:ObdenixConnection"] = connectionString }).Build(), "ObdenixHub");
        await using (var provider = services.BuildServiceProvider())
        {
            var context = provider.GetRequiredService<ObdenixHubDataBaseContext>();
            var project = new HubFlowProject { ApplicationId = applicationId, DisplayName = "Test flows", IsActive = true, LastUpdated = DateTime.Now };
            var flow = new HubFlow { HubFlowProject = project, Name = "Output flow", ProjectFlowId = FlowPackage.OutputFlowId };
            context.HubFlows.Add(flow);
            await context.SaveChangesAsync();

            await using var objectId = new SqlCommand("SELECT OBJECT_ID(@name)", new SqlConnection(connectionString));
            objectId.Parameters.AddWithValue("@name", "flowlist.Readings_1");
            await objectId.Connection.OpenAsync();
            context.HubFlowOutputLists.Add(new HubFlowOutputList
            {
                HubFlowId = flow.HubFlowId,
                DataName = "Readings",
                OutputListDbObjectId = Convert.ToInt32(await objectId.ExecuteScalarAsync()),
                OutputListDbObjectName = "flowlist.Readings_1"
            });
            await context.SaveChangesAsync();
        }

        using (var archive = new ZipArchive(new MemoryStream(FlowPackage.Build(applicationId))))
        {
            archive.ExtractToDirectory(Path.Combine(_flowsFolder, applicationId));
        }

        _service = StartRuntimeService(applicationId);
        var pipe = new NamedPipeClient($"{System.Environment.ProcessId}_{applicationId}", "Flow runtime service");
        Task<PipeServerResponse> Request(string messageType, object content = null) =>
            pipe.Request(new PipeServerRequest { MessageType = messageType, Content = content });

        // The worker reads the MQTT settings at start and then loads the project; a start before then does not run.
        var errorLog = "";
        await WaitUntilAsync(async () =>
        {
            await Request(MessageType.StartFlow, FlowPackage.OutputFlowId);
            await Task.Delay(300);
            await using var written = new SqlCommand("SELECT COUNT(*) FROM [flowlist].[Readings_1]", new SqlConnection(connectionString));
            await written.Connection.OpenAsync();
            return Convert.ToInt32(await written.ExecuteScalarAsync()) > 0;
        });
        await using (var started = new SqlCommand("SELECT [LastStarted] FROM [dbo].[HubFlows] WHERE [ProjectFlowID] = @flow", new SqlConnection(connectionString)))
        {
            started.Parameters.AddWithValue("@flow", FlowPackage.OutputFlowId);
            await started.Connection.OpenAsync();
            // The flow's start is recorded (UPDATE ... FROM).
            Assert.IsType<DateTime>(await started.ExecuteScalarAsync());
        }

        // The step found its table through the HUB's records (a list it cannot find fails here) and wrote the package's
        // rows to it (a T-SQL batch, BEGIN TRY ... THROW).
        errorLog = ReadErrorLogs(Path.Combine(_flowsFolder, applicationId, "logs"));
        Assert.DoesNotContain("could not be found in database", errorLog);
        Assert.DoesNotContain("Could not write output", errorLog);

        await Request(MessageType.Shutdown);
        Assert.True(_service.WaitForExit(15000));
    }

    private static string ReadErrorLogs(string logsFolder)
    {
        if (!Directory.Exists(logsFolder))
        {
            return "";
        }

        return string.Concat(Directory.GetFiles(logsFolder, "*.log", SearchOption.AllDirectories)
            .Where(f => f.StartsWith(Path.Combine(logsFolder, "error")))
            .Select(f =>
            {
                using var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
                return reader.ReadToEnd();
            }));
    }

    partial void DisposeHubDatabase()
    {
        File.Delete(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
        if (_hubDatabase != null)
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            foreach (var file in new[] { _hubDatabase, Path.ChangeExtension(_hubDatabase, "variablelist.db"), Path.ChangeExtension(_hubDatabase, "flowlist.db") })
            {
                File.Delete(file);
            }
        }
    }
}
#endif
