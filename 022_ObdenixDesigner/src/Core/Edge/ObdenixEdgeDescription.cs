using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core.Edge
{
    /// <summary>
    /// Beschreibt einen verbundenen Obdenix EDGE.
    /// </summary>
    internal class ObdenixEdgeDescription : JsonResult
    {
        /// <summary>
        /// Ruft die jeweilige Version des Obdenix EDGE ab.
        /// </summary>
        [JsonIgnore]
        public ObdenixEdgeType EdgeType
        {
            get
            {
                if (string.IsNullOrEmpty(this.EdgeServiceVersion))
                {
                    return ObdenixEdgeType.Unknown;
                }

                // Split always yields at least one part, so the length check below never triggers.
                var parts = this.EdgeServiceVersion.Split('.');
                if (parts.Length < 1)
                {
                    return ObdenixEdgeType.Unknown;
                }

                // Only the major part decides the type: "1.x" is Edge1, "2.x" is EdgeAdc, anything
                // else is Unknown.
                if (parts[0].Equals("1"))
                {
                    return ObdenixEdgeType.Edge1;
                }

                if (parts[0].Equals("2"))
                {
                    return ObdenixEdgeType.EdgeAdc;
                }

                return ObdenixEdgeType.Unknown;
            }
        }


        /// <summary>
        /// Gets or sets the edge service version.
        /// </summary>
        public string EdgeServiceVersion { get; set; }

        /// <summary>
        /// Gets or sets the management service version.
        /// </summary>
        public string ManagementServiceVersion { get; set; }

        /// <summary>
        /// Gets or sets the web service version.
        /// </summary>
        public string WebServiceVersion { get; set; }

        /// <summary>
        /// Gets or sets the edge service identifier.
        /// </summary>
        public string EdgeId { get; set; }

        /// <summary>
        /// Gets or sets the host node name.
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Parst die übergebene HttpResponsMessage und gibt eine
        /// Instance von <see cref="ObdenixEdgeDescription" /> zurück,
        /// wenn der Aufruf erfolgreich war.
        /// </summary>
        /// <param name="response">
        /// Anworttext, der als JSON zu <see cref="ObdenixEdgeDescription" />
        /// analysiert wird.</param>
        /// <returns>
        /// Die Intance von <see cref="ObdenixEdgeDescription" />,
        /// wenn der Aufruf erfolgreich war, ansonsten wird <code>null</code> zurückgegeben.
        /// </returns>
        public static async Task<ObdenixEdgeDescription> ParseAsync(HttpResponseMessage response)
        {
            // The HTTP status is not checked here; any body is handed to the deserializer.
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The deserializer's result is returned unchanged, so callers must handle null as
            // failure.
            return JsonHelper.DeserializeResult<ObdenixEdgeDescription>(content);
        }
    }
}
