/*
 * Adds login credentials and the chosen organization's id and name to the inherited token fields.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    public class ObdenixHubAuthenticationInfo : ObdenixHubBaseAuthenticationInfo
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public int? OrganizationId { get; set; }

        public string OrganizationName { get; set; }
    }
}
