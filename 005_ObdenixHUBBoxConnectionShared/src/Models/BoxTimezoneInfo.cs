/*
 * Lists the time zones a box offers and the ID of the current one; the base UTC offset is kept as
 * a string, not a TimeSpan, so callers must parse it themselves.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxTimezoneInfo
    {
        public string? CurrentTimezoneId { get; set; }
        public List<BoxTimezoneEntry>? Timezones { get; set; }
    }

    public class BoxTimezoneEntry
    {
        public string? Id { get; set; }
        public string? DisplayName { get; set; }
        public string? StandardName { get; set; }
        public string? DaylightName { get; set; }
        public string? BaseUtcOffset { get; set; }
        public bool SupportsDaylightSavingTime { get; set; }
    }
}
