using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a hub resource file.
    /// </summary>
    public class HubResource : ReloadableResource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HubResource"/> class.
        /// </summary>
        public HubResource()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HubResource"/> class.
        /// </summary>
        /// <param name="source">
        /// The full path of the local file.
        /// </param>
        public HubResource(string source)
            : base(source)
        {
        }

        public override string GetNormalizedSource()
        {
            return this.Source;
        }

        /// <summary>
        /// The element name "HubResource" must match the serialized tag.
        /// </summary>
        public static new HubResource FromXml(XElement element)
        {
            return Resource.FromXml<HubResource>(new HubResource(), element, "HubResource");
        }

        /// <summary>
        /// Loads the state of the <see cref="Resource"/> from the specified
        /// XML element.
        /// </summary>
        /// <param name="element">
        /// The XML element for loading the state of the <see cref="Resource"/>.
        /// </param>
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            // Source is taken from FullPath after base loading, so it replaces whatever the base
            // set.
            this.Source = element.AttributeValueOrDefault("FullPath");

        }

        /// <summary>
        /// Downloads from the hub's file manager endpoint. The user group key is sent as a header.
        /// </summary>
        protected override async Task<byte[]> GetContentAsync()
        {
            RuntimeApplication.Current.CheckAccess(RA.ObdenixHubData);

            var httpClient = new HttpClient();
            // Source is escaped and appended to the query. A trailing slash on the hub URL is
            // trimmed, so the path never holds a double slash.
            var downloadUri = RuntimeApplication.Current.ObdenixHubUrl.TrimEnd('/') + "/api/FileManager/Download?path=" + Uri.EscapeDataString(this.Source ?? string.Empty);
            httpClient.DefaultRequestHeaders.Add("UserGroupKey", RuntimeApplication.Current.ObdenixHubUserGroupKey);
            var response = await httpClient.GetAsync(downloadUri);
            // Any status outside the success range throws HttpRequestException instead of
            // returning error bytes.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }
    }
}
