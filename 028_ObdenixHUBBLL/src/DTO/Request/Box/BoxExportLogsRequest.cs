/*
 * Log export filter for box BoxID: a set of levels, one source, one period, and an ExportAll flag.
 */
using Obdenix.HUB.BoxConnection.Shared.Models.BoxLogging;

namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxExportLogsRequest : BoxBaseRequest
{
    public ELogLevel[] Levels { get; set; }

    public ELogSource Source { get; set; }
    public ELogPeriod Period { get; set; }

    public bool ExportAll { get; set; }
}
