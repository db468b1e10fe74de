/*
 * Splits a box's variables into scalar and list responses by mapping each item of the model's
 * ScalarData and ListData. Both collections must be non-null.
 */
using System.Collections.Generic;
using System.Linq;
using Obdenix.HUB.BoxConnection.Shared.Models;

namespace Obdenix.HUB.BLL.DTO.Response;

public class BoxVariablesRootResponse
{
    public BoxVariablesRootResponse(BoxVariablesRootModel m)
    {
        this.ScalarData = m.ScalarData.Select(sdm => new BoxVariableResponse(sdm)).ToList();
        this.ListData   = m.ListData.Select(sdm => new BoxListVariableResponse(sdm)).ToList();
    }

    public List<BoxVariableResponse>     ScalarData { get; set; }
    public List<BoxListVariableResponse> ListData   { get; set; }
}
