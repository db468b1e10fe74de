using Newtonsoft.Json.Linq;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.Services;
using Xunit;

namespace HubBll.Tests;

public class ListExportAndConstraintTests
{
    [Fact]
    public void String_constraint_with_a_null_regex_keeps_its_values()
    {
        var constraint = new GlobalFunctionConstraintResponse(JObject.Parse("{\"Type\":\"StringConstraint\",\"Regex\":null,\"Values\":[\"On\",\"Off\"]}"));

        Assert.Null(constraint.Regex);
        Assert.Equal(["On", "Off"], constraint.Values);
    }

    [Fact]
    public void Exported_text_with_a_carriage_return_is_quoted()
    {
        Assert.Equal("\"line1\rline2\"", SharedVariableListService.EscapeCsvValue("line1\rline2"));
    }
}
