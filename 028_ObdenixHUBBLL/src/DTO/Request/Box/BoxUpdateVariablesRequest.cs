/*
 * Variable writes for device DeviceId on box BoxID, split into list and scalar instructions. Each
 * instruction names a data source and an opcode.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxUpdateVariablesRequest : BoxBaseRequest
{
    public string DeviceId { get; set; }

    public List<ListInstruction> ListInstructions { get; set; }

    public List<ScalarInstruction> ScalarInstructions { get; set; }

}

/// <summary>
/// Carries a single untyped value for one data source.
/// </summary>
public class ScalarInstruction
{
    public string DataSourceName { get; set; }

    public string OpCode { get; set; }

    public object Data { get; set; }
}

/// <summary>
/// Targets one line of a list data source, with a map from field name to value.
/// </summary>
public class ListInstruction
{
    public string DataSourceName { get; set; }

    public string OpCode { get; set; }

    public int LineNumber { get; set; }

    public Dictionary<string, object> Data { get; set; }
}
