/*
 * Flat, mutable description of a box with name, login credentials, address, runtime version,
 * identifiers, groups and state, all as strings except the integer database key.
 */
using Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI;

namespace Obdenix.HUB.BLL.DTO.Response.ExternalWebAPI
{
    public class BoxResponse
    {
        public string Name { get; set; }
        public string Username { get; set; }
        public string IPAddress { get; set; }
        public string RuntimeVersion { get; set; }
        public string Password { get; set; }
        public string BoxID { get; set; }
        public string Group { get; set; }
        public string BoxGroup { get; set; }
        /// <summary>
        /// A separate integer key, distinct from the string BoxID above.
        /// </summary>
        public int BoxDbId { get; set; }
        public string State { get; set; }
    }
   
}
