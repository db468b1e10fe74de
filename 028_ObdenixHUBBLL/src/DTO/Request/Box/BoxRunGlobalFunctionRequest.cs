/*
 * Request to run the named global function on device DeviceId of box BoxID, with a list of named
 * arguments.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxRunGlobalFunctionRequest: BoxBaseRequest
{
    public string DeviceId { get; set; }

    public string FunctionName { get; set; }

    public List<BoxRunGlobalFunctionParameter> Parameters { get; set; }
}
