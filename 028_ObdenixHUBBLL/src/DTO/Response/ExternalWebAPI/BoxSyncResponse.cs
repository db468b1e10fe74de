/*
 * Same box fields as BoxResponse, plus a hub-authentication trust flag and an optional token pair
 * for the box.
 */
using Obdenix.HUB.BLL.DTO.Response.ExternalAPI;

namespace Obdenix.HUB.BLL.DTO.Response.ExternalWebAPI
{
    public class BoxSyncResponse
    {
        public string Name { get; set; }
        public string Username { get; set; }
        public string IPAddress { get; set; }
        public string RuntimeVersion { get; set; }
        public string Password { get; set; }
        public string BoxID { get; set; }
        public string Group { get; set; }
        public string BoxGroup { get; set; }
        public int BoxDbId { get; set; }
        public string State { get; set; }
        public bool IsHubAuthTrusted { get; set; }

        /// <summary>
        /// May be null when no token is attached to the synced box.
        /// </summary>
        public BoxTokenResponse? BoxToken { get; set; }
    }
}
