using System.Xml.Linq;
using Obdenix.BuildingBlocks;
using Xunit;

namespace BuildingBlocks.Tests;

/// <summary>
/// Loading the "variables" element of a saved script, before its blocks refer to them by ID.
/// </summary>
public class VariablesXmlTests
{
    private const string Ns = "http://schemas.obdenix.com/buildingblocks/xml";

    [Fact]
    public void The_saved_variables_come_back_with_id_name_and_type()
    {
        var element = XElement.Parse(
            $"<variables xmlns='{Ns}'>" +
            "<variable id='v1' variabletype='Number'>count</variable>" +
            "<variable id='v2'>any</variable>" +
            "<comment>not a variable</comment>" +
            "</variables>");

        var variables = VariableCollection.FromXml(element);

        Assert.Equal(2, variables.Count);
        Assert.Equal(("v1", "count", "Number"), (variables[0].ID, variables[0].Name, variables[0].Type));
        Assert.Equal(string.Empty, variables[1].Type);
    }

    [Fact]
    public void A_variable_without_an_id_stops_the_load()
    {
        var element = XElement.Parse($"<variables xmlns='{Ns}'><variable>count</variable></variables>");

        Assert.Throws<BlockException>(() => VariableCollection.FromXml(element));
    }

    [Fact]
    public void An_element_of_another_name_is_not_read_as_variables()
    {
        Assert.Throws<System.Xml.XmlException>(() => VariableCollection.FromXml(XElement.Parse("<blocks />")));
    }
}
