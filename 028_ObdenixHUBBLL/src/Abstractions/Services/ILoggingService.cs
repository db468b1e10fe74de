/*
 * Contract for querying logs with a GetLogsRequest and for a parameterless call that clears them,
 * both returning ResponseResult.
 */
using Obdenix.HUB.BLL.DTO.Request.Logging;
using Obdenix.HUB.BLL.DTO.Response.Logging;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface ILoggingService
{
    Task<ResponseResult> GetLogs(GetLogsRequest getLogsParams);
    Task<ResponseResult> ClearAllLogs();
}
