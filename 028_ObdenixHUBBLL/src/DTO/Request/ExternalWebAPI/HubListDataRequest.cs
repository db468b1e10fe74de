/*
 * Carries a name and an SQL script string for a hub list data request.
 */
namespace Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI
{
    public class HubListDataRequest
    {
        public string Name { get; set; }
        public string SqlScript { get; set; }
    }
}
