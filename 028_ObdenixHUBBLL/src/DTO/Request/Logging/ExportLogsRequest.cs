/*
 * Selects the log levels and the period to export, plus a flag to export everything.
 */
using Obdenix.HUB.Web.Common.Logging.Enums;

namespace Obdenix.HUB.BLL.DTO.Request.Logging;

public class ExportLogsRequest
{
    public LogLevel[] Levels { get; set; }

    public LogPeriod Period { get; set; }

    public bool ExportAll { get; set; }
}
