/*
 * One user group from a login reply, mapped from the short JSON keys orgId and orgName. The
 * organization id may be null.
 */
using Newtonsoft.Json;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    public class ObdenixHubLoginUserGroupResponse
    {
        [JsonProperty("orgId")]
        public int? OrganizationId { get; set; }

        [JsonProperty("orgName")]
        public string OrganizationName { get; set; }

        [JsonProperty("userGroupKey")]
        public string UserGroupKey { get; set; }
    }
}
