using System.Text.Json;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.Extensions;
using Obdenix.HUB.BLL.HostedServices;
using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.HUB.Data.Common;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.BLL.Services;
using Obdenix.HUB.Flows.Common.Models;

namespace Obdenix.HUB.BLL.Abstractions.Services;

/// <summary>
/// Single entry point for requests arriving over named pipes; one request maps to one response.
/// </summary>
public interface INamedPipeCommunicationService
{
    /// <summary>
    /// Note: WebApp>>>Flow operations are practically identical to HUB>>>Flow operations. The only reason why they are
    /// separated is a possible future increment: WebApp<>Flow communication is basically the same, no need to change anything here
    /// </summary>
    /// <param name="pipeServerRequest"></param>
    /// <returns></returns>
    Task<PipeServerResponse> HandleClientRequestAsync(PipeServerRequest pipeServerRequest);
}
