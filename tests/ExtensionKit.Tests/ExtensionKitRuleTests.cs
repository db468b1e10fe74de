using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;
using Xunit;

namespace ExtensionKit.Tests;

public class ExtensionKitRuleTests
{
    private sealed class PasswordList : CustomListBase
    {
        public string SeenPassword { get; private set; }

        protected override CustomListDefinition GetDefinitionOverride() => new()
        {
            ID = "P",
            PropertyInputDefaults = { new CustomListPropertyDefinition { Name = "Password", TypeDefinition = TypeDefinition.String.With(masked: true) } },
        };

        protected override CustomListColumnCollection GetColumnsOverride(CustomListData data) => [];

        protected override CustomListObjectElementCollection GetItemsOverride(CustomListData data)
        {
            SeenPassword = data.Properties["Password"];
            return [];
        }
    }

    [Fact]
    public void A_masked_property_reaches_the_list_unmasked()
    {
        var list = new PasswordList();
        list.GetDefinition();

        var result = list.GetItems(new CustomListData { Properties = { { "Password", PropertyHelper.Encode("sécret") } } });

        Assert.True(result.Succeeded());
        Assert.Equal("sécret", list.SeenPassword);
    }

    [Fact]
    public void A_function_returning_text_replies_with_one_value()
    {
        var context = new CustomListExecuteParameterContext { FunctionName = "Greet" };

        Assert.True(context.TryExecute("Greet", new CustomListData(), (_, _) => "hello", out var reply));

        Assert.Equal("hello", Assert.Single(reply.Values).StringValue);
    }

    [Fact]
    public void A_function_returning_object_elements_replies_with_them_as_values()
    {
        var context = new CustomListExecuteParameterContext { FunctionName = "Get" };
        var element = new CustomListObjectElement { { "Name", "Pump" } };
        var collection = new CustomListObjectElementCollection { element };

        Assert.True(context.TryExecute(new CustomListData(), (_, _) => element, out var reply));
        Assert.Same(element, Assert.Single(reply.Values).ObjectValue);

        Assert.True(context.TryExecute(new CustomListData(), (_, _) => collection, out reply));
        Assert.Same(collection, Assert.Single(reply.Values).CollectionValue);
    }

    [Fact]
    public void A_catalog_in_the_old_namespace_is_read()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "Extensions.xml"), $"""
            <ExtensionCatalog xmlns="{ExtensionCatalog.OldExtensionNamespace}">
              <Extensions><Extension ID="Old" Path="Old.dll" Class="Old.Extension" /></Extensions>
            </ExtensionCatalog>
            """);

        try
        {
            var entry = Assert.Single(new ExtensionCatalog(folder).ReadExtensionsFromFile());

            Assert.Equal(("Old", "Old.dll", "Old.Extension"), (entry.ID, entry.Path, entry.Class));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
