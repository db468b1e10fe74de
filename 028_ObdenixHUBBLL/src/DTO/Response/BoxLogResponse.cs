/*
 * Returns a box's log entries as LogEntryModel objects, together with any error text collected
 * into one string.
 */
using System.Collections.Generic;
using Obdenix.HUB.BoxConnection.Shared.Models.BoxLogging;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxLogResponse
    {
        public BoxLogResponse()
        {
        }

        public List<LogEntryModel> Logs { get; set; }
        public string Errors { get; set; }
    }
}
