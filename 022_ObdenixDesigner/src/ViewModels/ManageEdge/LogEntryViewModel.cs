/*
 * Plain data holder for one edge log entry, with time, level, message and an edge service type as
 * source, all set after construction.
 */
using Obdenix.Designer.ViewModels.ManageBox;
using System;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.ViewModels.ManageEdge;

internal class LogEntryViewModel
{
    public LogEntryViewModel()
    {
    }

    public DateTime Created { get; set; }
    public Common.Logging.LogLevel Level { get; set; }
    public string Message { get; set; }
    public EdgeServiceTypes Source { get; set; }
}
