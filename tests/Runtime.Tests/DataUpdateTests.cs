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
}
