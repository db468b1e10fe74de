using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting.Core;
using Xunit;

namespace ExtensionKit.Tests;

public class PipeMessageTests
{
    private static CustomListData Data() => new()
    {
        ListName = "List1",
        Tag = "T",
        Properties = { { "Count", "2" }, { "Password", PropertyHelper.Encode("secret") } },
    };

    private static CustomListObjectElementCollection Items() =>
    [
        new CustomListObjectElement { ["Name"] = "a", ["Value"] = 1.5, ["On"] = true },
        new CustomListObjectElement { ["Name"] = "b", ["Value"] = -2d, ["On"] = false },
    ];

    private static IEnumerable<PipeMessage> MessagesThePipeCarries()
    {
        var definition = new CustomListDefinition
        {
            ID = "L1",
            Name = "List",
            PropertyInputDefaults =
            {
                new CustomListPropertyDefinition { Name = "Text", TypeDefinition = TypeDefinition.String.With(masked: true, selectableValues: ["x", "y"]) },
                new CustomListPropertyDefinition { Name = "Count", TypeDefinition = TypeDefinition.Number.With(integer: true, minimum: 0) },
                new CustomListPropertyDefinition { Name = "Flag", TypeDefinition = TypeDefinition.Boolean },
            },
            Functions = { new CustomListFunctionDefinition { Name = "F", InputParameters = { new CustomListFunctionInputParameterDefinition { Name = "In", Type = "String" } } } },
        };
        var context = new CustomListExecuteParameterContext { FunctionName = "F", ListName = "List1" };
        // Scalars travel in the E2E test; here a value with no rows would come back with an empty
        // row list, since the row formatter reads nil as empty.
        context.AddValue(Items());
        var returnContext = new CustomListExecuteReturnContext { FunctionName = "F", ReloadAfterExecution = true };
        returnContext.AddValue(Items());

        yield return new LogMessage(ExtensionLogLevel.Warning, "careful");
        yield return new ErrorMessage(new InvalidOperationException("broken"));
        yield return new CommandMessage(CommandMessage.CommandID.SetElementNames, "A|B");
        yield return new HostInformationMessage(4711);
        yield return new LoadExtensionRequestMessage(new ExtensionLoadData { StartupInfo = new ExtensionStartupInfo { ID = "E", Class = "C", Parameters = "p" }, ElementNames = ["A"] }) { ID = 1 };
        yield return new LoadExtensionResponseMessage(1, Result.FromValue(new ExtensionData
        {
            Definition = new ExtensionDefinition { ID = "E", Name = "Ext" },
            IconString = "icon",
            CustomListDefinitions = [definition],
            CustomListIconStringMap = new() { ["L1"] = null },
        }));
        yield return new SetupExtensionRequestMessage { ID = 2 };
        yield return new SetupExtensionResponseMessage(2, Result.FromValue(true));
        yield return new CleanupExtensionRequestMessage { ID = 3 };
        yield return new CleanupExtensionResponseMessage(3, Result.FromError<bool>(new DataErrorException(new ErrorCollection { new InvalidOperationException("e") }, new WarningCollection())));
        yield return new CustomListSetupRequestMessage("L1", Data()) { ID = 4 };
        yield return new CustomListSetupResponseMessage(4, Result.FromValue(true));
        yield return new CustomListCleanupRequestMessage("L1", Data()) { ID = 5 };
        yield return new CustomListCleanupResponseMessage(5, Result.FromValue(false));
        yield return new CustomListCheckDataRequestMessage("L1", Data()) { ID = 6 };
        yield return new CustomListCheckDataResponseMessage(6, Result.FromValue(true));
        yield return new CustomListColumnsRequestMessage("L1", Data()) { ID = 7 };
        yield return new CustomListColumnsResponseMessage(7, Result.FromValue(new CustomListColumnCollection { new CustomListColumn("Name"), new CustomListColumn("Value", CustomListColumnTypes.Number) }));
        yield return new CustomListItemsRequestMessage("L1", Data()) { ID = 8 };
        yield return new CustomListItemsResponseMessage(8, Result.FromValue(Items()));
        yield return new CustomListDynamicFunctionsRequestMessage("L1", Data()) { ID = 9 };
        yield return new CustomListDynamicFunctionsResponseMessage(9, Result.FromValue(definition.Functions));
        yield return new CustomListExecuteFunctionRequestMessage("L1", Data(), context) { ID = 10 };
        yield return new CustomListExecuteFunctionResponseMessage(10, Result.FromValue(returnContext));
        yield return new CustomListPushDataMessage("List1", new CustomListDataServicePushInfo { Action = "Update", Index = 1, Items = Items() });
    }

    [Fact]
    public void Every_message_kind_survives_the_pipe_encoding()
    {
        var serializer = new MessagePackSerializer();
        var json = new MessageJsonSerializer();

        foreach (var message in MessagesThePipeCarries())
        {
            var copy = serializer.Deserialize(serializer.Serialize(message));

            Assert.IsType(message.GetType(), copy);
            Assert.Equal(json.SerializeToJson(message), json.SerializeToJson(copy));
        }
    }

    [Fact]
    public void Rows_with_empty_cells_survive_the_pipe_encoding()
    {
        var serializer = new MessagePackSerializer();
        CustomListObjectElementCollection items =
        [
            new CustomListObjectElement { ["Name"] = null, ["Value"] = 1.5, ["On"] = true },
            new CustomListObjectElement { ["Name"] = "b", ["Value"] = null, ["On"] = null },
        ];

        var copy = (CustomListItemsResponseMessage)serializer.Deserialize(serializer.Serialize(new CustomListItemsResponseMessage(8, Result.FromValue(items))));

        Assert.Equal([null, "b"], copy.Result.Value.Select(r => r["Name"]));
        Assert.Equal([1.5, null], copy.Result.Value.Select(r => r["Value"]));
        Assert.Equal([true, null], copy.Result.Value.Select(r => r["On"]));
    }

    [Fact]
    public void A_message_with_an_unknown_kind_is_refused()
    {
        var serializer = new MessagePackSerializer();
        var data = serializer.Serialize(new HostInformationMessage(1));
        data[1] = 99; // the kind number follows the two-element array header

        Assert.Throws<MessagePack.MessagePackSerializationException>(() => serializer.Deserialize(data));
    }
}
