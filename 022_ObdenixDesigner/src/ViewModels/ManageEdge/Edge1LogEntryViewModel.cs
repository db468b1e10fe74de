/*
 * Plain data holder for one log line: when it was created, its severity level and its message
 * text.
 */
using Obdenix.Common.Logging;
using Obdenix.Designer.Core;
using System;

namespace Obdenix.Designer.ViewModels.ManageEdge
{
    class Edge1LogEntryViewModel
    {
        public Edge1LogEntryViewModel()
        {
        }

        public DateTime Created { get; set; }

        public LogLevel Level { get; set; }

        public string Message { get; set; }
    }
}
