/*
 * Selects the log period for which logs are requested.
 */
using Obdenix.HUB.Web.Common.Logging.Enums;

namespace Obdenix.HUB.BLL.DTO.Request.Logging;

public class GetLogsRequest
{
	public LogPeriod Period { get; set; }
}
