/*
 * JSON reply to a login request, mapped by Newtonsoft.Json. The data object carries tokens and
 * user groups, alongside an error list, an error flag and an optional status code.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    public class ObdenixHubAuthenticationResponse
    {
        [JsonProperty("data")]
        public ObdenixHubLoginAuthenticationResponse Authentication { get; set; }

        [JsonProperty("errors")]
        public List<string> Errors { get; set; }

        [JsonProperty("hasErrors")]
        public bool HasErrors { get; set; }

        [JsonProperty("statusCode")]
        public int? StatusCode { get; set; }

    }
}
