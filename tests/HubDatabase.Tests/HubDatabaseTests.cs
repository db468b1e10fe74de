using System.Data;
using System.IO.Compression;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.DataModels;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.BLL.HostedServices;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BLL.Services;
using Obdenix.HUB.BLL.SignalR.Services.BoxOverview;
using Obdenix.HUB.Common.SignalR;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.HUB.Data.Extensions;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.DataBase;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.Runtime;
using Xunit;

namespace HubDatabase.Tests;

/// <summary>
/// The HUB's data access as the program registers it (RegisterDataAccess with the settings' connection string),
/// run on the database stand-in over a SQLite file whose schema the HUB's start creates with its update scripts.
/// </summary>
public sealed class HubDatabaseTests : IDisposable
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"hub-{Guid.NewGuid():N}.db");
    private readonly string _connectionString;
    private readonly ServiceProvider _services;

    public HubDatabaseTests()
    {
        _connectionString = $"Data Source={_file};Initial Catalog=ObdenixHub;Pooling=False";
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:ObdenixConnection"] = _connectionString })
            .Build();
        var services = new ServiceCollection();
        services.RegisterDataAccess(configuration, "ObdenixHub");
        // The box screenshots are cached in the memory cache the HUB's start hands to the service locator.
        services.AddMemoryCache();
        _services = services.BuildServiceProvider();
        Obdenix.HUB.Common.Services.ServiceLocator.Init(_services);

        // The HUB's start runs the update scripts from DataBase/UpdateScripts/ beside the program.
        DataBaseUpdateProcessor.Run(_connectionString);
    }

    [Fact]
    public async Task StartRunsTheUpdateScripts_WhoseSchemaTheContextReadsAndWrites()
    {
        await using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync();
            await using var version = new SqlCommand("SELECT [CurrentVersion] FROM [dbo].[Version]", connection);
            Assert.Equal("1.26.0.0", await version.ExecuteScalarAsync());
        }

        using var scope = _services.CreateScope();
        var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
        var port = await database.Settings.FirstOrDefaultAsync(s => s.SettingName == "MQTTServerPort");
        Assert.Equal("1883", port.SettingValue);

        database.Settings.Add(new Setting { SettingName = "MQTTServerPort", SettingValue = "1884", SettingType = "Integer" });
        await Assert.ThrowsAsync<DbUpdateException>(() => database.SaveChangesAsync());
    }

    /// <summary>
    /// The update scripts are T-SQL for SQL Server: each batch, split on GO as DataBaseUpdateProcessor splits it,
    /// parses, and together they create every table the EF model maps.
    /// </summary>
    [Fact]
    public void UpdateScriptsParseAndCreateEveryTableOfTheModel()
    {
        var folder = Path.Combine(AppContext.BaseDirectory, "DataBase", "UpdateScripts");
        var created = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var file in Directory.GetFiles(folder, "*.sql"))
        {
            foreach (var batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline))
            {
                var fragment = new TSql160Parser(true).Parse(new StringReader(batch), out var errors);
                Assert.True(errors.Count == 0, $"{Path.GetFileName(file)}: {errors.FirstOrDefault()?.Message}");
                fragment.Accept(new CreateTableNames(created));
            }
        }

        using var scope = _services.CreateScope();
        var model = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>().Model;
        var missing = model.GetEntityTypes().Select(e => e.GetTableName()).Where(t => t != null && !created.Contains(t));
        Assert.Empty(missing);
    }

    private sealed class CreateTableNames(HashSet<string> names) : TSqlFragmentVisitor
    {
        public override void Visit(CreateTableStatement node) => names.Add(node.SchemaObjectName.BaseIdentifier.Value);
    }

    [Fact]
    public async Task SharedVariableList_IsCreatedFilledEditedCellByCellReadAndListed()
    {
        var (userId, groupId, key) = await AddUserInGroupAsync("lists");
        using var scope = _services.CreateScope();
        var lists = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>().SharedVariableListRepository;

        var listId = await lists.CreateNewTableAsync("Machines", "The presses", userId,
        [
            new SharedVariableListSchemaColumnData { Name = "Name", Type = SharedVariableListColumnTypeEnum.String, MaxLength = 50 },
            new SharedVariableListSchemaColumnData { Name = "Speed", Type = SharedVariableListColumnTypeEnum.Number },
            new SharedVariableListSchemaColumnData { Name = "Active", Type = SharedVariableListColumnTypeEnum.Boolean },
        ], groupId);
        var instructions = new ObdenixHUBDataInstructionSet();
        instructions.ListInstructions.Add(new ObdenixHUBDataListInstruction("Machines") { OpCode = ObdenixHUBDataListInstructionType.Insert, Data = new() { ["Name"] = "Press 1", ["Speed"] = 12.5, ["Active"] = true } });
        instructions.ListInstructions.Add(new ObdenixHUBDataListInstruction("Machines") { OpCode = ObdenixHUBDataListInstructionType.Insert, Data = new() { ["Name"] = "Lathe", ["Speed"] = 3.0, ["Active"] = false } });
        var (inserted, _) = await lists.SaveUserSharedVariableListDataAsync(instructions, key);
        await lists.UpdateTableCellDataAsync("Machines", inserted[1].id,
            new SharedVariableListDataRowItemModel { ColumnName = "Speed", Type = SharedVariableListColumnTypeEnum.Number, Value = new JValue(44.5) }, userId);

        var rows = await lists.GetSharedVariableListDataAsync(key, "Machines", true, null, null);
        var listed = await lists.GetSharedVariableListsAsync(key);

        Assert.Equal([1, 2], inserted.Select(i => i.id));
        Assert.Equal([("Press 1", 12.5, true), ("Lathe", 44.5, false)],
            rows.Rows.Cast<DataRow>().Select(r => ((string)r["Name"], (double)r["Speed"], (bool)r["Active"])));
        Assert.Equal(typeof(long), rows.Columns["ID"].DataType);
        var list = Assert.Single(listed);
        Assert.Equal((listId, "Machines", "variablelist.Machines"), (list.SharedVariableListId, list.Name, list.SharedVariableListDbobjectName));
    }

    /// <summary>A list of another user's group is neither read nor deleted, also not under the name of the user's own list.</summary>
    [Fact]
    public async Task SharedVariableList_OfAnotherGroup_IsNeitherReadNorDeleted()
    {
        var (ownerId, ownerGroupId, _) = await AddUserInGroupAsync("owner");
        var (otherId, otherGroupId, _) = await AddUserInGroupAsync("other");
        using var scope = _services.CreateScope();
        var lists = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>().SharedVariableListRepository;
        var ownersListId = await lists.CreateNewTableAsync("Orders", null, ownerId, [new SharedVariableListSchemaColumnData { Name = "Text", Type = SharedVariableListColumnTypeEnum.String, MaxLength = 10 }], ownerGroupId);
        await lists.CreateNewTableAsync("Mine", null, otherId, [new SharedVariableListSchemaColumnData { Name = "Text", Type = SharedVariableListColumnTypeEnum.String, MaxLength = 10 }], otherGroupId);

        await Assert.ThrowsAsync<Exception>(() => lists.GetFullDataTableAsync("Orders", otherId));
        await Assert.ThrowsAsync<Exception>(() => lists.DeleteTable(ownersListId, "Mine", otherId));

        Assert.Equal(ownersListId, (await lists.GetSharedVariableListByNameAsync("Orders")).Value);
        Assert.Empty((await lists.GetFullDataTableAsync("Orders", ownerId)).Rows);
    }

    /// <summary>
    /// A text longer than its column is refused as SQL Server refuses it (2628), and the list's own write widens
    /// the column first (sys.columns, ALTER COLUMN in a TRY batch) and then stores it.
    /// </summary>
    [Fact]
    public async Task SharedVariableList_TextLongerThanItsColumn_IsRefused_AndTheListsWriteWidensTheColumn()
    {
        var (userId, groupId, _) = await AddUserInGroupAsync("widen");
        using var scope = _services.CreateScope();
        var lists = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>().SharedVariableListRepository;
        await lists.CreateNewTableAsync("Notes", null, userId, [new SharedVariableListSchemaColumnData { Name = "Text", Type = SharedVariableListColumnTypeEnum.String, MaxLength = 10 }], groupId);
        var text = new string('x', 300);

        await using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync();
            await using var insert = new SqlCommand("INSERT INTO variablelist.[Notes] ([Text]) VALUES (@text)", connection);
            insert.Parameters.AddWithValue("@text", text);
            Assert.Equal(2628, (await Assert.ThrowsAsync<SqlException>(() => insert.ExecuteNonQueryAsync())).Number);
        }

        var rows = new Dictionary<long, List<SharedVariableListDataRowItemModel>>
        {
            [0] = [new SharedVariableListDataRowItemModel { ColumnName = "Text", Type = SharedVariableListColumnTypeEnum.String, Value = new JValue(text) }]
        };
        await lists.UpdateTableDataAsync("Notes", rows, [], userId);

        Assert.Equal(text, (await lists.GetFullDataTableAsync("Notes", userId)).Rows[0]["Text"]);
        Assert.Equal(850, (await lists.GetVariableListSchemaDataAsync((await lists.GetSharedVariableListByNameAsync("Notes")).Value)).Single(c => c.Name == "Text").MaxLength);
    }

    [Fact]
    public async Task FlowOutputList_IsCreatedAtUpload_WrittenByItsFlow_KeptAtTheNextUpload_AndShown()
    {
        var (userId, groupId, key) = await AddUserInGroupAsync("flows");
        int flowId;
        using (var scope = _services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
            var project = new HubFlowProject { ApplicationId = "flows1", DisplayName = "Flows", IsActive = true, LastUpdated = DateTime.Now };
            var flow = new HubFlow { HubFlowProject = project, Name = "Output flow", ProjectFlowId = "f1" };
            context.HubFlows.Add(flow);
            await context.SaveChangesAsync();
            context.UserGroupHubFlowProjects.Add(new UserGroupHubFlowProject { UserGroupId = context.UserGroups.Single(g => g.Key == key).UserGroupId, HubFlowProjectId = project.HubFlowProjectId });
            await context.SaveChangesAsync();
            flowId = flow.HubFlowId;
        }

        List<HubFlowOutputListColumnData> columns =
        [
            new HubFlowOutputListColumnData { Name = "Sensor", Type = SharedVariableListColumnTypeEnum.String },
            new HubFlowOutputListColumnData { Name = "Value", Type = SharedVariableListColumnTypeEnum.Number },
        ];
        const string filter = """{"Sensor":[{"field":"Sensor","operator":"eq","value":"T1"}]}""";
        using (var scope = _services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>().HubFlowOutputListRepository.CreateNewTableAsync("Readings", flowId, columns);
            var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
            context.HubFlowOutputListUserSettings.Add(new HubFlowOutputListUserSettings { HubFlowOutputListId = context.HubFlowOutputLists.Single(l => l.HubFlowId == flowId).HubFlowOutputListId, UserId = userId, FilterJson = filter });
            await context.SaveChangesAsync();
        }

        // The flow's OutputToList step, as the runtime service runs it: it finds its table and appends its rows.
        var helper = typeof(Obdenix.HUB.RuntimeWrapper.RuntimeWorker).Assembly.GetType("Obdenix.HUB.RuntimeWrapper.Helpers.HubDatabaseHelper");
        var table = await (Task<string>)helper.GetMethod("GetOutputDbTableNameAsync").Invoke(null, [_connectionString, "flows1", "f1", "Readings"]);
        var readings = new ListElement();
        readings.Columns.Add(new ListElementColumn { Name = "Sensor", ElementName = "Sensor", DataType = ListElementColumnDataType.String });
        readings.Columns.Add(new ListElementColumn { Name = "Value", ElementName = "Value", DataType = ListElementColumnDataType.Number });
        foreach (var (sensor, value) in new[] { ("T1", 21.5), ("T2", 19.0) })
        {
            var item = new ObjectElement();
            item.Add(readings.Columns[0].CreateProperty(sensor));
            item.Add(readings.Columns[1].CreateProperty(value));
            readings.Add(item);
        }

        await (Task)helper.GetMethod("WriteListElementToOutputListAsync").Invoke(null, [_connectionString, table, readings, OutputToListFlowStepAction.Append]);

        // The project uploaded again with the same list: its table is brought to the columns and keeps its rows and its users' filters.
        using (var scope = _services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>().HubFlowOutputListRepository.UpdateTableAsync("Readings", flowId, groupId, columns);
        }

        using (var scope = _services.CreateScope())
        {
            var outputLists = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>().HubFlowOutputListRepository;
            var listed = (await outputLists.GetHubFlowOutputListsByUserGroupAsync(key)).SelectMany(p => p.HubFlows).SelectMany(f => f.HubFlowOutputLists).Single();
            var rows = await outputLists.GetHubFlowOutputListDataAsync(key, "Readings", listed.HubFlowOutputListId, true, null, null);

            Assert.Equal(table, listed.DbObjectName);
            Assert.Equal("flowlist." + table, listed.OutputListDbObjectName);
            Assert.Equal([("T1", 21.5), ("T2", 19.0)], rows.Rows.Cast<DataRow>().Select(r => ((string)r["Sensor"], (double)r["Value"])));
            Assert.Equal(filter, (await scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>().HubFlowOutputListUserSettings.SingleAsync(u => u.UserId == userId)).FilterJson);
        }
    }

    /// <summary>A user's saved filter of an output list keeps the columns the list's table has and drops the others.</summary>
    [Fact]
    public async Task FlowOutputListFilter_OfAColumnTheTableNoLongerHas_IsCleaned()
    {
        var (userId, _, _) = await AddUserInGroupAsync("filters");
        HubFlowOutputList list;
        using (var scope = _services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
            var flow = new HubFlow { HubFlowProject = new HubFlowProject { ApplicationId = "filters1", DisplayName = "Filters", IsActive = true, LastUpdated = DateTime.Now }, Name = "Flow", ProjectFlowId = "f1" };
            context.HubFlows.Add(flow);
            await context.SaveChangesAsync();
            await scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>().HubFlowOutputListRepository.CreateNewTableAsync("Counts", flow.HubFlowId,
                [new HubFlowOutputListColumnData { Name = "Sensor", Type = SharedVariableListColumnTypeEnum.String }]);
            list = await context.HubFlowOutputLists.SingleAsync(l => l.HubFlowId == flow.HubFlowId);
            context.HubFlowOutputListUserSettings.Add(new HubFlowOutputListUserSettings
            {
                HubFlowOutputListId = list.HubFlowOutputListId, UserId = userId,
                FilterJson = """{"Sensor":[{"field":"Sensor","operator":"eq","value":"T1"}],"Gone":[{"field":"Gone","operator":"eq","value":"x"}]}""",
            });
            await context.SaveChangesAsync();
        }

        using (var scope = _services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>().HubFlowOutputListUserSettingRepository.CleanFiltersForUserListAsync(list, userId, null);
        }

        using (var scope = _services.CreateScope())
        {
            var filter = JObject.Parse((await scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>().HubFlowOutputListUserSettings.SingleAsync(s => s.UserId == userId)).FilterJson);
            Assert.Equal(["Sensor"], filter.Properties().Select(p => p.Name));
        }
    }

    /// <summary>A list sorted on a column that is then removed reads again: the failed read drops the stale sort and retries.</summary>
    [Fact]
    public async Task SharedVariableList_SortedOnARemovedColumn_ReadsAgain_WithoutTheStaleSort()
    {
        var (userId, groupId, _) = await AddUserInGroupAsync("sorted");
        using var scope = _services.CreateScope();
        var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
        var listId = await database.SharedVariableListRepository.CreateNewTableAsync("Parts", null, userId,
        [
            new SharedVariableListSchemaColumnData { Name = "Name", Type = SharedVariableListColumnTypeEnum.String, MaxLength = 50 },
            new SharedVariableListSchemaColumnData { Name = "Weight", Type = SharedVariableListColumnTypeEnum.Number },
        ], groupId);
        var session = new AuthSessionService(new HttpContextAccessor(), database);
        session.SetUserAndOrg(userId, 0);
        var service = new SharedVariableListService(database, session, null, null, scope.ServiceProvider, null, null);
        await service.UpdateSortingAsync(new SortRequest { SharedVariableListId = listId, ColumnParams = [new SortColumnRequest { SortColumn = "Weight", SortOrder = 0, SortAscending = true }] });
        await database.SharedVariableListRepository.UpdateTableAsync(listId, "Parts", null, userId,
            [new SharedVariableListDataColumnModel { Name = "Name", OriginalName = "Name", Type = SharedVariableListColumnTypeEnum.String, MaxLength = 50 }]);

        var read = await service.GetVariableListDataAsync(new SharedVariableListGetDataRequest { SharedVariableListID = listId, PageSize = 10 });

        Assert.Equal(["ID", "Name"], Assert.IsType<ResponseResult<SharedVariableListDataResponse>>(read).Data.Columns.Select(c => c.Name));
        Assert.Empty(await database.SharedVariableListColumnUserSettingRepository.GetColumnUserSettingsAsync(listId, userId));
    }

    /// <summary>An edit that adds a column keeps the MQTT variable bound to a column whose type it leaves as it was.</summary>
    [Fact]
    public async Task SharedVariableList_Edit_KeepsTheMqttVariableOfAnUnchangedColumnBound()
    {
        var (userId, groupId, _) = await AddUserInGroupAsync("mqttbound");
        using var scope = _services.CreateScope();
        var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
        var listId = await database.SharedVariableListRepository.CreateNewTableAsync("Gauges", null, userId,
        [
            new SharedVariableListSchemaColumnData { Name = "Name", Type = SharedVariableListColumnTypeEnum.String, MaxLength = 50 },
            new SharedVariableListSchemaColumnData { Name = "Weight", Type = SharedVariableListColumnTypeEnum.Number },
        ], groupId);
        var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
        context.MqttVariables.Add(new MqttVariable { UserGroupId = groupId, Topic = "gauges/weight", DataType = "Number", Timestamp = DateTime.Now, SharedVariableListId = listId, RowKey = 1, ColumnName = "Weight" });
        await context.SaveChangesAsync();

        await database.SharedVariableListRepository.UpdateTableAsync(listId, "Gauges", null, userId,
        [
            new SharedVariableListDataColumnModel { Name = "Name", OriginalName = "Name", Type = SharedVariableListColumnTypeEnum.String, MaxLength = 50 },
            new SharedVariableListDataColumnModel { Name = "Weight", OriginalName = "Weight", Type = SharedVariableListColumnTypeEnum.Number },
            new SharedVariableListDataColumnModel { Name = "Unit", Type = SharedVariableListColumnTypeEnum.String, MaxLength = 10 },
        ]);

        using var read = _services.CreateScope();
        var variable = await read.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>().MqttVariables.SingleAsync(v => v.Topic == "gauges/weight");
        Assert.Equal(listId, variable.SharedVariableListId);
    }

    /// <summary>An output list sorted on a column that a later upload removes reads again: the upload deletes the settings of the removed column.</summary>
    [Fact]
    public async Task FlowOutputList_SortedOnAColumnALaterUploadRemoves_ReadsAgain()
    {
        var (userId, groupId, _) = await AddUserInGroupAsync("flowsort");
        using var scope = _services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
        var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
        var flow = new HubFlow { HubFlowProject = new HubFlowProject { ApplicationId = "flowsort1", DisplayName = "Sorted", IsActive = true, LastUpdated = DateTime.Now }, Name = "Flow", ProjectFlowId = "f1" };
        context.HubFlows.Add(flow);
        await context.SaveChangesAsync();
        context.UserGroupHubFlowProjects.Add(new UserGroupHubFlowProject { UserGroupId = groupId, HubFlowProjectId = flow.HubFlowProjectId });
        await context.SaveChangesAsync();
        var sensor = new HubFlowOutputListColumnData { Name = "Sensor", Type = SharedVariableListColumnTypeEnum.String };
        await database.HubFlowOutputListRepository.CreateNewTableAsync("Readings", flow.HubFlowId, [sensor, new HubFlowOutputListColumnData { Name = "Value", Type = SharedVariableListColumnTypeEnum.Number }]);
        var list = await context.HubFlowOutputLists.SingleAsync(l => l.HubFlowId == flow.HubFlowId);
        context.HubFlowOutputListColumnUserSettings.Add(new HubFlowOutputListColumnUserSettings { HubFlowOutputListId = list.HubFlowOutputListId, UserId = userId, ColumnName = "Value", DisplayIndex = 0, Visible = true, SortOrder = 0, SortDirection = true });
        await context.SaveChangesAsync();
        await database.HubFlowOutputListRepository.UpdateTableAsync("Readings", flow.HubFlowId, groupId, [sensor]);
        var session = new AuthSessionService(new HttpContextAccessor(), database);
        session.SetUserAndOrg(userId, 0);

        var read = await new FlowManagementService(database, session, null, scope.ServiceProvider, null).GetFlowListDataAsync(new SharedVariableListGetDataRequest { SharedVariableListID = list.HubFlowOutputListId, PageSize = 10 });

        Assert.Equal(["PB_ID_", "Sensor"], Assert.IsType<ResponseResult<SharedVariableListDataResponse>>(read).Data.Columns.Select(c => c.Name));
    }

    /// <summary>A CSV file with a true/false column is imported as a new list with its boolean values.</summary>
    [Fact]
    public async Task SharedVariableList_ImportedFromACsvFileWithABooleanColumn_HoldsItsRows()
    {
        var (userId, _, _) = await AddUserInGroupAsync("import");
        using var scope = _services.CreateScope();
        var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
        var session = new AuthSessionService(new HttpContextAccessor(), database);
        session.SetUserAndOrg(userId, 0);
        var service = new SharedVariableListService(database, session, null, null, scope.ServiceProvider, null, null);

        var imported = await service.ImportSharedVariableListData(new MemoryStream("Name;Active\nPress;true\nLathe;false"u8.ToArray()), "text/csv", "Tools", ";", "create");

        Assert.False(imported.HasErrors, string.Join("; ", imported.Errors ?? []));
        Assert.Equal([("Press", true), ("Lathe", false)],
            (await database.SharedVariableListRepository.GetFullDataTableAsync("Tools", userId)).Rows.Cast<DataRow>().Select(r => ((string)r["Name"], (bool)r["Active"])));
    }

    /// <summary>A package copied into the update folder is extracted once, and once more when it is replaced.</summary>
    [Fact]
    public async Task BoxUpdatePackage_IsExtractedOnceForEachChange()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        using (var scope = _services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
            context.Settings.Add(new Setting { SettingName = "BoxUpdatePackageFolder", SettingValue = folder, SettingType = "PlainText" });
            await context.SaveChangesAsync();
        }

        string Package(string version)
        {
            var path = Path.Combine(folder, version + ".zip");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("version.txt").Open()))
            {
                writer.Write(version);
            }

            return path;
        }

        var notifications = new BoxOverviewNotifications();
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:ObdenixConnection"] = _connectionString })
            .Build();
        var processor = new BoxUpdateProcessor(configuration, null, new ServiceCollection().AddSingleton<ISignalrBoxOverviewNotificationService>(notifications).BuildServiceProvider());
        processor.Reset();
        // A package copied in: created, then written.
        File.Copy(Package("2.20.1.0"), Path.Combine(folder, "ObdenixRuntime.pbux"));
        await Task.Delay(1500);
        Assert.Equal(["2.20.1.0"], notifications.Versions);

        File.Copy(Package("2.20.2.0"), Path.Combine(folder, "ObdenixRuntime.pbux"), true);
        await Task.Delay(1500);
        Assert.Equal(["2.20.1.0", "2.20.2.0"], notifications.Versions);

        // The watcher clears the extraction of a package that is gone before its folder goes.
        File.Delete(Path.Combine(folder, "ObdenixRuntime.pbux"));
        await Task.Delay(1000);
        Directory.Delete(folder, true);
    }

    private sealed class BoxOverviewNotifications : ISignalrBoxOverviewNotificationService
    {
        public readonly List<string> Versions = [];
        public Task SendToAllBoxOverviewUpdatedNotificationAsync(object value, BoxOverviewActionEnum action)
        {
            if (action == BoxOverviewActionEnum.AvailableBoxVersionUpdate)
            {
                Versions.Add(value.ToString());
            }

            return Task.CompletedTask;
        }

        public Task SendBoxAddNotificationAsync(BoxListItemResponse box, int userGroupId) => Task.CompletedTask;
        public Task SendBoxDeleteNotificationAsync(int userGroupId, int boxId) => Task.CompletedTask;
        public Task SendBoxGroupChangeNotificationAsync(int userGroupId, int boxId, int boxGroupId, string boxGroupName) => Task.CompletedTask;
        public Task SendBoxGroupNameChangeNotificationAsync(int userGroupId, int boxGroupId, string boxGroupName) => Task.CompletedTask;
        public Task SendPullBoxesNotificationAsync(int userGroupId) => Task.CompletedTask;
    }

    [Fact]
    public async Task BoxScreenshot_IsSavedAndReadBack()
    {
        int boxId;
        using (var scope = _services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
            var box = new Box { Name = "screen", IsHubAuthTrusted = false };
            context.Boxes.Add(box);
            await context.SaveChangesAsync();
            boxId = box.BoxId;
        }

        using (var scope = _services.CreateScope())
        {
            var boxes = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>().Boxes;
            Assert.True(await boxes.SaveBoxScreenshotAsync(boxId, "aGVsbG8="));
            Assert.Equal("aGVsbG8=", await boxes.GetBoxScreenshotAsync(boxId));
            Assert.Equal("aGVsbG8=", (await boxes.GetBoxScreenshotsAsync())[boxId]);
        }
    }

    [Fact]
    public async Task Notifications_OfAGroupAreListedNewestFirst_APageAtATime()
    {
        var (_, groupId, _) = await AddUserInGroupAsync("alerts");
        using var scope = _services.CreateScope();
        var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
        var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
        foreach (var text in new[] { "first", "second", "third" })
        {
            context.Notifications.Add(new Notification { Description = text, Priority = 1, BoxRequestUrl = "", UserGroupId = groupId, CreateTime = DateTime.Now });
        }

        context.Notifications.Add(new Notification { Description = "solved", Priority = 1, BoxRequestUrl = "", UserGroupId = groupId, CreateTime = DateTime.Now, Solved = true });
        await context.SaveChangesAsync();

        var (firstPage, total) = await database.NotificationRepository.GetNotificationsAsync(groupId, 2, 0);
        var (secondPage, _) = await database.NotificationRepository.GetNotificationsAsync(groupId, 2, 1);

        Assert.Equal(3, total);
        Assert.Equal(["third", "second"], firstPage.Select(n => n.Description));
        Assert.Equal(["first"], secondPage.Select(n => n.Description));
    }

    [Fact]
    public async Task SharedConnectionUserAndUserGroup_AreDeletedWithWhatHoldsThem()
    {
        var (userId, groupId, _) = await AddUserInGroupAsync("deleted");
        int connectionId;
        using (var scope = _services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
            var connection = new SharedConnection { Name = "Mail", SharedConnectionTypeId = 1, OwnerUserId = userId };
            context.SharedConnections.Add(connection);
            await context.SaveChangesAsync();
            context.UserGroupSharedConnections.Add(new UserGroupSharedConnection { UserGroupId = groupId, SharedConnectionId = connection.SharedConnectionId });
            await context.SaveChangesAsync();
            connectionId = connection.SharedConnectionId;
        }

        using (var scope = _services.CreateScope())
        {
            var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
            Assert.True(await database.SharedConnectionRepository.DeleteConnection(connectionId, userId));
            Assert.True(await database.UserGroupRepository.DeleteUser(userId));
            Assert.True(await database.UserGroupRepository.DeleteUserGroup(groupId));
        }

        using (var scope = _services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
            Assert.Equal((0, 0, 0, 0), (await context.SharedConnections.CountAsync(), await context.UserGroups.CountAsync(g => g.UserGroupId == groupId),
                await context.UserGroupUsers.CountAsync(), await context.Users.CountAsync(u => u.UserId == userId)));
        }
    }

    /// <summary>A statement of a TRY batch fails: the CATCH rolls back what the batch did and THROW hands on the error.</summary>
    [Fact]
    public async Task DeletingAUserStillHeldByATable_RollsBackTheWholeBatch_AndThrowsItsError()
    {
        var (userId, groupId, _) = await AddUserInGroupAsync("held");
        using (var scope = _services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
            context.RefreshTokens.Add(new RefreshToken { UserId = userId, UserGroupId = groupId, Token = "t", ExpiryDate = DateTime.Now.AddDays(1), CreatedAt = DateTime.Now });
            await context.SaveChangesAsync();
        }

        using (var scope = _services.CreateScope())
        {
            var error = await Assert.ThrowsAsync<SqlException>(() => scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>().UserGroupRepository.DeleteUser(userId));
            Assert.Equal(547, error.Number);
        }

        using (var scope = _services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
            Assert.Equal(1, await context.UserGroupUsers.CountAsync(u => u.UserId == userId));
        }
    }

    [Fact]
    public async Task BoxStatesUpdate_SetsTheStateOfTheBoxesThatExist()
    {
        int boxId;
        using (var scope = _services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
            var box = new Box { Name = "box", IsHubAuthTrusted = false };
            context.Boxes.Add(box);
            await context.SaveChangesAsync();
            boxId = box.BoxId;
        }

        var executor = new StoredProcedureExecutor(_connectionString);
        await executor.UpdateBoxStates(new Dictionary<int, string> { [boxId] = "On", [boxId + 100] = "On" });
        await executor.UpdateBoxStates(new Dictionary<int, string> { [boxId] = "Off" });

        using (var scope = _services.CreateScope())
        {
            var states = await scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>().BoxStates.ToListAsync();
            Assert.Equal([(boxId, "Off")], states.Select(s => (s.BoxId, s.State)));
        }
    }

    /// <summary>A flow's output list is removed by its name, whatever the name's case.</summary>
    [Fact]
    public async Task FlowOutputList_IsRemovedByItsName()
    {
        var (_, groupId, _) = await AddUserInGroupAsync("removed");
        int flowId;
        using (var scope = _services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
            var flow = new HubFlow { HubFlowProject = new HubFlowProject { ApplicationId = "removed1", DisplayName = "Removed", IsActive = true, LastUpdated = DateTime.Now }, Name = "Flow", ProjectFlowId = "f1" };
            context.HubFlows.Add(flow);
            await context.SaveChangesAsync();
            context.UserGroupHubFlowProjects.Add(new UserGroupHubFlowProject { UserGroupId = groupId, HubFlowProjectId = flow.HubFlowProjectId });
            await context.SaveChangesAsync();
            flowId = flow.HubFlowId;
            await scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>().HubFlowOutputListRepository.CreateNewTableAsync("Counts", flowId,
                [new HubFlowOutputListColumnData { Name = "Sensor", Type = SharedVariableListColumnTypeEnum.String }]);
        }

        using (var scope = _services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>().HubFlowOutputListRepository.RemoveHubFlowOutputListAsync("counts", flowId, groupId);
        }

        using (var scope = _services.CreateScope())
        {
            Assert.Equal(0, await scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>().HubFlowOutputLists.CountAsync(l => l.HubFlowId == flowId));
        }
    }

    /// <summary>A box deleted while it waits for an update retry is dropped from the retry pool, and the pass runs on.</summary>
    [Fact]
    public async Task BoxUpdateRetry_OfADeletedBox_DropsTheBox()
    {
        var scheduler = new BoxGroupUpdateSchedulerHostedService(_services, null);
        var type = typeof(BoxGroupUpdateSchedulerHostedService);
        var retryPool = (Dictionary<int, int>)type.GetField("_boxRetryPool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scheduler);
        // The id of a box that no longer exists.
        retryPool[int.MaxValue] = 0;

        await (Task)type.GetMethod("RetryUpdateAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scheduler, null);

        Assert.Empty(retryPool);
    }

    /// <summary>Two weekly test syncs seconds apart: the first one's sync taking seconds does not make the checks pass over the second one's window.</summary>
    [Fact]
    public async Task TestSyncSchedules_SecondsApart_BothRun_ThoughTheFirstSyncTakesSeconds()
    {
        var now = DateTime.UtcNow;
        using (var scope = _services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
            foreach (var at in new[] { now.AddSeconds(-1), now.AddSeconds(4) })
            {
                context.TestSyncSchedules.Add(new TestSyncSchedule { DayOfWeek = at.DayOfWeek.ToString(), TimeOfDay = at.TimeOfDay });
            }

            await context.SaveChangesAsync();
        }

        var sync = new SlowTestDataSync();
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:ObdenixConnection"] = _connectionString })
            .Build();
        var services = new ServiceCollection().AddSingleton<ISyncTestDataService>(sync);
        services.RegisterDataAccess(configuration, "ObdenixHub");
        using var provider = services.BuildServiceProvider();
        var hostedService = new SyncTestDataHostedService(provider);
        await hostedService.StartAsync(CancellationToken.None);
        for (var wait = 0; wait < 35 && sync.Runs < 2; wait++)
        {
            await Task.Delay(1000);
        }

        await hostedService.StopAsync(CancellationToken.None);

        Assert.Equal(2, sync.Runs);
    }

    private sealed class SlowTestDataSync : ISyncTestDataService
    {
        public int Runs;

        public async Task<ResponseResult> SyncTestDataServiceAsync()
        {
            Runs++;
            await Task.Delay(6000);
            return null;
        }
    }

    private async Task<(int UserId, int GroupId, string Key)> AddUserInGroupAsync(string name)
    {
        using var scope = _services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ObdenixHubDataBaseContext>();
        var user = new User { UserName = name };
        var group = new UserGroup { Name = name, Key = Guid.NewGuid().ToString() };
        context.UserGroupUsers.Add(new UserGroupUser { User = user, UserGroup = group });
        await context.SaveChangesAsync();
        return (user.UserId, group.UserGroupId, group.Key);
    }

    public void Dispose()
    {
        _services.Dispose();
        foreach (var file in new[] { _file, Path.ChangeExtension(_file, "variablelist.db"), Path.ChangeExtension(_file, "flowlist.db") })
        {
            File.Delete(file);
        }
    }
}
