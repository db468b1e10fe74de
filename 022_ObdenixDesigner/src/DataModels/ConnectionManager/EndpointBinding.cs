/*
 * Wraps an OPC UA endpoint description so it can be listed by a readable name and ordered by
 * security level.
 */
using System.Linq;
using Opc.Ua;

namespace Obdenix.Designer.DataModels.ConnectionManager
{
    public class EndpointBinding : System.IComparable<EndpointBinding>
    {
        public EndpointDescription? EndpointDescription { get; }

        /// <summary>
        /// Joins the security mode, the policy's display name and the last '/' segment of the
        /// normalized transport profile URI, and gives "Unknown" when there is no description.
        /// </summary>
        public string? Name => EndpointDescription != null ?
            "{0} : {1} : {2}".ReplaceWith(
                EndpointDescription.SecurityMode,
                SecurityPolicies.GetDisplayName(EndpointDescription.SecurityPolicyUri),
                Profiles.NormalizeUri(EndpointDescription.TransportProfileUri).Split('/').Last())
            : "Unknown";

        public EndpointBinding(EndpointDescription? endpointDescription)
        {
            EndpointDescription = endpointDescription;
        }

        public override string? ToString()
        {
            return Name;
        }

        /// <summary>
        /// Sorts ascending by SecurityLevel, so this at 3 against another at 1 gives 1. A null
        /// argument also gives 1, and both descriptions must be non-null.
        /// </summary>
        public int CompareTo(EndpointBinding? compareBinding)
        {
            if(compareBinding == null)
                return 1;

            return compareBinding.EndpointDescription!.SecurityLevel.CompareTo(EndpointDescription!.SecurityLevel) * -1;
        }
    }
}
