/*
 * Offers a box's current timezone id together with the timezones to choose from. Each BoxTimezone
 * copies only the id and display name of a BoxTimezoneEntry.
 */
using System.Collections.Generic;
using Obdenix.HUB.BoxConnection.Shared.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxTimezoneResponse
    {
        public BoxTimezoneResponse()
        {
        }

        public string CurrentTimezoneId { get; set; }
        public List<BoxTimezone> Timezones { get; set; }
    }

    public class BoxTimezone
    {
        public BoxTimezone(BoxTimezoneEntry info)
        {
            Id = info.Id;
            DisplayName = info.DisplayName;
        }

        public string Id { get; set; }
        public string DisplayName { get; set; }
    }
}
