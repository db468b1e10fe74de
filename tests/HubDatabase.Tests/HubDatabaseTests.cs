using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Extensions;
using Obdenix.HUB.Data.Models;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Text.RegularExpressions;
using Xunit;

namespace HubDatabase.Tests;

/// <summary>
/// The HUB's data access as the program registers it (RegisterDataAccess with the settings' connection string),
/// run on the database stand-in over a SQLite file.
/// </summary>
public sealed class HubDatabaseTests : IDisposable
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"hub-{Guid.NewGuid():N}.db");
    private readonly ServiceProvider _services;

    public HubDatabaseTests()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:ObdenixConnection"] = $"Data Source={_file};Pooling=False",
            })
            .Build();
        var services = new ServiceCollection();
        services.RegisterDataAccess(configuration, "ObdenixHub");
        _services = services.BuildServiceProvider();
    }

    [Fact]
    public async Task ContextCreatesItsSchemaAndASettingRoundTrips()
    {
        using (var scope = _services.CreateScope())
        {
            var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
            database.Settings.Add(new Setting { SettingName = "MQTTServerPort", SettingValue = "1883", SettingType = "Integer" });
            await database.SaveChangesAsync();
        }

        using (var scope = _services.CreateScope())
        {
            var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
            var setting = await database.Settings.FirstOrDefaultAsync(s => s.SettingName == "MQTTServerPort");
            Assert.Equal("1883", setting.SettingValue);
        }
    }

    [Fact]
    public async Task SecondSettingOfTheSameNameIsRefused()
    {
        using var scope = _services.CreateScope();
        var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
        database.Settings.Add(new Setting { SettingName = "ForceHttps", SettingValue = "No", SettingType = "YesNo" });
        await database.SaveChangesAsync();

        database.Settings.Add(new Setting { SettingName = "ForceHttps", SettingValue = "Yes", SettingType = "YesNo" });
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

    public void Dispose()
    {
        _services.Dispose();
        foreach (var file in new[] { _file, Path.ChangeExtension(_file, "variablelist.db"), Path.ChangeExtension(_file, "flowlist.db") })
        {
            File.Delete(file);
        }
    }
}
