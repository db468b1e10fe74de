/*
 * Describes an edge device by type, version, ID and host name, deserialised from an HTTP response
 * body as JSON. ParseAsync reads only the body and does not look at the response status.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obdenix.Runtime.WPF.Core.Edge
{
    public class ObdenixEdgeDescription
    {
        public string EdgeType { get; set; }
        public string EdgeVersion { get; set; }
        public string EdgeId { get; set; }
        public string HostName { get; set; }

        public static async Task<ObdenixEdgeDescription> ParseAsync(HttpResponseMessage response)
        {
            var edgeDescription = JsonConvert.DeserializeObject<ObdenixEdgeDescription>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

            return edgeDescription;
        }
    }
}
