/*
 * Holds one log record as read back for display: timestamp, level as enum and as name, message,
 * source, and the company and user it belongs to.
 */
using Obdenix.HUB.Web.Common.Logging.Enums;
using System;

namespace Obdenix.HUB.BLL.Core.Logging;

public class FileLogEntryModel
{
    public DateTime Created { get; set; }

    public LogLevel Level { get; set; }

    public string Message { get; set; }

    public string SourceName { get; set; }

    public string LevelName { get; set; }

    public string CompanyName { get; set; }

    public string UserEmail { get; set; }
}
