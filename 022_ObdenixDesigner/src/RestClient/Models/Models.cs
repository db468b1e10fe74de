/*
 * Data shapes for REST replies. RestPowerBiResponse maps snake_case token and error JSON fields
 * through JsonProperty. RestResponse and RestRunCommandResponse carry a StatusCode that
 * RestClient's generic calls set by reflection after deserializing.
 */
using Newtonsoft.Json;
using System.Net;

namespace Obdenix.Designer.RestClient.Models
{
    internal class RestResponse
    {
        public int Code { get; set; }

        public string CodeText { get; set; }

        public string Reason { get; set; }

        public bool Success { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }

    internal class RestPowerBiResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Holds every numeric code from the reply's error_codes array, and stays null when the
        /// JSON has none.
        /// </summary>
        [JsonProperty("error_codes")]
        public int[] ErrorCodes { get; set; }
    }

    internal class RestRunCommandResponse
    {
        public int ExitCode { get; set; }
        public string Output { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }
}
