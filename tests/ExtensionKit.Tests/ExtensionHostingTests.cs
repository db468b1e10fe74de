using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;
using Obdenix.ExtensionKit.Hosting.Core;
using Xunit;

namespace ExtensionKit.Tests;

/// <summary>
/// The host starts Obdenix.ExtensionKit.Process64 and talks to it over the pipe, as the hosts do.
/// One class, so the process-wide ExtensionHostApplication settings are not shared between runs.
/// </summary>
public class ExtensionHostingTests
{
    private sealed class TestExtensionManager : ExtensionManager
    {
    }

    private static List<string> UseLog()
    {
        var messages = new List<string>();
        ExtensionHostApplication.Current.Log = new ExtensionLog().UseHostAppSink((level, message) =>
        {
            lock (messages)
                messages.Add(message);
        });
        return messages;
    }

    [Fact]
    public async Task Host_loads_the_example_from_its_catalog_and_reads_its_list_over_the_pipe()
    {
        var log = UseLog();
        var pushed = new TaskCompletionSource<(string ListName, CustomListDataServicePushInfo Info)>();
        ExtensionHostApplication.Current.PushFunc = (listName, info) => pushed.TrySetResult((listName, info));
        var manager = new TestExtensionManager();

        try
        {
            // The example's Extensions.xml is copied beside this test.
            var notLoaded = await manager.LoadExtensionsFromPackageAsync(AppContext.BaseDirectory, ["Element1"]);

            Assert.Empty(notLoaded);
            Assert.Equal("Example extension", manager.GetExtension("Example").Definition.Name);

            var list = manager.GetExtension("Example").GetCustomList("Example.Squares");
            Assert.True(Assert.Single(list.Definition.Functions).IsStatic);

            // Enough rows that the answer spans more than one read of the pipe.
            var data = new CustomListData { ListName = "Squares1", Properties = { { "Count", "30000" } } };

            // Setup logs and pushes a row; both come to the host as messages of their own.
            Assert.True(await list.SetupAsync(data));
            var push = await pushed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(("Squares1", "Add", 0d), (push.ListName, push.Info.Action, Convert.ToDouble(push.Info.Items[0]["Square"])));
            lock (log)
                Assert.Contains("List 'Squares1' set up.", log);

            var columns = await list.GetColumnsAsync(data);
            Assert.Equal(["Number", "Square"], columns.Select(c => c.Name));
            Assert.All(columns, c => Assert.Equal(CustomListColumnTypes.Number, c.Type));

            var items = await list.GetItemsAsync(data);
            Assert.Equal(30000, items.Count);
            Assert.Equal([1d, 4d, 9d], items.Take(3).Select(i => Convert.ToDouble(i["Square"])));
            Assert.Equal(9e8, items[29999]["Square"]);

            var context = new CustomListExecuteParameterContext { FunctionName = "Square" };
            context.AddValue(1.5);
            var result = await list.ExecuteFunctionAsync(data, context);
            Assert.Equal("2.25", Assert.Single(result.Values).StringValue);

            // An exception inside the extension comes back as the request's error.
            var badContext = new CustomListExecuteParameterContext { FunctionName = "Square" };
            badContext.AddValue("not a number");
            var error = await Assert.ThrowsAsync<DataErrorException>(() => list.ExecuteFunctionAsync(data, badContext));
            Assert.Contains(error.Result.Errors, e => e.Text.Contains("not a number") || e.Text.Contains("format"));
        }
        finally
        {
            await manager.UnloadExtensionsAsync();
        }
    }

    [Fact]
    public async Task A_second_load_of_a_registered_extension_leaves_the_first_one_loaded()
    {
        UseLog();
        var manager = new TestExtensionManager();

        try
        {
            await manager.LoadExtensionsFromPackageAsync(AppContext.BaseDirectory, ["Element1"]);
            var first = manager.GetExtension("Example");
            var entry = new ExtensionCatalog(AppContext.BaseDirectory).ReadExtensionsFromFile().Single();

            Assert.Null(await manager.LoadExtensionAsync(entry, AppContext.BaseDirectory, ["Element1"]));
            Assert.Same(first, Assert.Single(manager.LoadedExtensions));
            var data = new CustomListData { ListName = "Squares1", Properties = { { "Count", "3" } } };
            Assert.Equal(3, (await first.GetCustomList("Example.Squares").GetItemsAsync(data)).Count);
        }
        finally
        {
            await manager.UnloadExtensionsAsync();
        }
    }

    [Fact]
    public async Task Extension_that_throws_on_load_reaches_the_host_as_an_error()
    {
        var log = UseLog();
        var catalogPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
        new ExtensionCatalog(catalogPath).SaveExtensionsToFile(
        [
            new ExtensionCatalogEntry { ID = "Throwing", Path = typeof(ThrowingExtension).Assembly.Location, Class = typeof(ThrowingExtension).FullName },
        ]);

        try
        {
            var manager = new TestExtensionManager();
            var notLoaded = await manager.LoadExtensionsFromPackageAsync(catalogPath, null);

            Assert.Equal("Throwing", Assert.Single(notLoaded).ID);
            Assert.Empty(manager.LoadedExtensions);
            // The process may end before the host reads the error it sent: that error still reaches the log.
            bool Reported() { lock (log) return log.Any(m => m.Contains("Throwing") && m.Contains(ThrowingExtension.Failure)); }
            for (var wait = 0; wait < 50 && !Reported(); wait++)
                await Task.Delay(100);
            lock (log)
                Assert.Contains(log, m => m.Contains("Throwing") && m.Contains(ThrowingExtension.Failure));
        }
        finally
        {
            File.Delete(catalogPath);
        }
    }

    [Fact]
    public async Task A_pipe_server_closed_before_its_extension_connects_leaves_the_host_running()
    {
        var server = new ExtensionPipeServer(new ExtensionLog(), "ObdenixTest" + Guid.NewGuid().ToString("N"));
        var connected = false;
        server.Connected += (_, _) => connected = true;

        // As when the extension process fails to start: the wait for it ends on a pool thread.
        server.Dispose();
        await Task.Delay(500);

        Assert.False(connected);
    }
}

/// <summary>
/// Loaded by the extension process from this test assembly; its definition fails.
/// </summary>
public class ThrowingExtension : ExtensionBase
{
    public const string Failure = "The example failure while loading.";

    protected override ExtensionDefinition GetDefinitionOverride() => throw new InvalidOperationException(Failure);
}
