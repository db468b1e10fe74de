using System.Globalization;
using Obdenix.ExtensionKit;

namespace ExampleExtension;

/// <summary>
/// The extension kit's example: an extension with one list. Its folder holds Extensions.xml, the
/// catalog a host reads to start it.
/// </summary>
public class ExampleExtension : ExtensionBase
{
    /// <summary>
    /// The extension process passes itself as host; through it the lists reach Log and Data.
    /// </summary>
    public ExampleExtension(IExtensionHost host) : base(host)
    {
    }

    protected override ExtensionDefinition GetDefinitionOverride() => new()
    {
        ID = "Example",
        Name = "Example extension",
        Version = "1.0",
    };

    protected override CustomListCollection GetCustomListsOverride() => [new SquaresList()];
}

/// <summary>
/// Lists the numbers 1 to Count with their squares; its function Square squares one number. On
/// setup it logs and pushes a row for 0 as live data.
/// </summary>
public class SquaresList : CustomListBase
{
    protected override CustomListDefinition GetDefinitionOverride() => new()
    {
        ID = "Example.Squares",
        Name = "Squares",
        PropertyInputPossible = true,
        PropertyInputDefaults = { new CustomListPropertyDefinition { Name = "Count", Value = "3", TypeDefinition = TypeDefinition.Number.With(integer: true) } },
        Functions =
        {
            new CustomListFunctionDefinition
            {
                Name = "Square",
                InputParameters = { new CustomListFunctionInputParameterDefinition { Name = "Value", Type = "Double" } },
                ReturnParameters = { new CustomListFunctionReturnParameterDefinition { Name = "Result", Type = "Double" } },
            },
        },
    };

    protected override void SetupOverride(CustomListData data)
    {
        Log?.Info($"List '{data.ListName}' set up.");
        Data?.Push(data.ListName).Add(new CustomListObjectElement { ["Number"] = 0d, ["Square"] = 0d });
    }

    protected override CustomListColumnCollection GetColumnsOverride(CustomListData data) =>
        [new CustomListColumn("Number", CustomListColumnTypes.Number), new CustomListColumn("Square", CustomListColumnTypes.Number)];

    protected override CustomListObjectElementCollection GetItemsOverride(CustomListData data)
    {
        var count = int.Parse(data.Properties["Count"] ?? "3", CultureInfo.InvariantCulture);
        var items = new CustomListObjectElementCollection();

        for (var i = 1; i <= count; i++)
        {
            items.Add(new CustomListObjectElement { ["Number"] = (double)i, ["Square"] = (double)i * i });
        }

        return items;
    }

    protected override CustomListExecuteReturnContext ExecuteFunctionOverride(CustomListData data, CustomListExecuteParameterContext context)
    {
        context.TryExecute("Square", data, (_, c) =>
        {
            var value = double.Parse(c.Values[0].StringValue, CultureInfo.InvariantCulture);
            return value * value;
        }, out var result);

        return result;
    }
}
