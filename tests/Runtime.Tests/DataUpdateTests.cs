using System.Xml.Linq;
using Obdenix.Designer.DataModels;
using Xunit;

namespace Obdenix.Runtime.Tests;

/// <summary>
/// An instruction set pushed through the runtime's management server (RuntimeManagementServer
/// hands it to DataUpdateHelper).
/// </summary>
public class DataUpdateTests
{
    [Fact]
    public async Task Instruction_set_that_a_variable_refuses_fails_the_call()
    {
        var data = new Data();
        data.AddOrIgnore(ObdenixNumberElement.FromXml(XElement.Parse("""<ObdenixNumber Name="Count" CanWrite="True">0</ObdenixNumber>""")));
        var instructionSet = new ObdenixDataInstructionSet();
        instructionSet.ScalarInstructions.Add(new ObdenixDataScalarInstruction("Count") { OpCode = ObdenixDataScalarInstructionType.Set, Data = "ten" });

        // The number variable cannot take the text, and the call reports it instead of answering OK.
        await Assert.ThrowsAsync<FormatException>(() => DataUpdateHelper.ExecuteInstructionSetAsync(data, instructionSet, CancellationToken.None));
    }

    [Fact]
    public void Csv_pushed_to_a_writable_list_becomes_its_rows()
    {
        var data = Data.FromXml(XElement.Parse("""<Data><ObdenixList Name="PushedList" CanRead="True" CanWrite="True"><Columns><Column Name="Name" ElementName="Name" DataType="String" /><Column Name="Price" ElementName="Price" DataType="Number" /></Columns></ObdenixList></Data>"""));

        DataUpdateHelper.Update(data, "PushedList", new MemoryStream("Name,Price\nPear,2.5"u8.ToArray()));

        var row = Assert.Single(((ListElement)data["PushedList"]).Items!);
        Assert.Equal("Pear", ((StringElement)row["Name"]).Value);
        Assert.Equal(2.5, ((NumberElement)row["Price"]).Value);
    }
}
