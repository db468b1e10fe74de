/*
 * Describes a file stored on an Obdenix hub server, downloaded over HTTP. GetStream and
 * GetStreamFromUserHub share one private download routine, which differs only in which hub
 * settings it reads: the package's or the view model's own. That routine reads the hub URL and key
 * on the UI dispatcher, sends a GET to the hub's download endpoint and buffers the whole response
 * in memory. Cloning and XML output follow the base-class chain, adding FullPath at this level.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;
using Path = System.IO.Path;
using Task = System.Threading.Tasks.Task;

namespace Obdenix.Designer.DataModels
{
    class HubResourceInfo : ReloadableResourceInfo
    {

        /// <summary>
        /// Hub-side path of the file with forward slashes, for example "folder/sub/logo.png"; the
        /// display and Path properties below derive from it.
        /// </summary>
        public string FullPath { get; set; }

        [JsonIgnore]
        public override string VisibleName
        {
            get
            {
                return Name;
            }
        }

        [JsonIgnore]
        public override string VisibleFullPathName
        {
            get
            {
                // For "folder/sub/logo.png", GetDirectoryName gives "folder\sub" and the Replace
                // turns it back into "folder/sub", so this shows "Hub folder/sub".
                return "Hub " + System.IO.Path.GetDirectoryName(this.FullPath).Replace("\\", "/");
            }
        }

        public override string Path
        {
            get
            {
                // Flattens the hub path into one segment: "folder/sub/logo.png" becomes
                // "folder_sub_logo.png".
                return FullPath.Replace("/", "_");
            }
        }

        public async override Task<Stream> GetStream(CancellationToken cancellationToken, ConnectionInfo connection = null)
        {
            return await this.GetStream(cancellationToken, usePackageHub: true);
        }

        public async Task<Stream> GetStreamFromUserHub(CancellationToken cancellationToken)
        {
            return await this.GetStream(cancellationToken, usePackageHub: false);
        }

        private async Task<Stream> GetStream(CancellationToken cancellationToken, bool usePackageHub = true)
        {
            string url = null;

            using var httpClient = new HttpClient();

            // The view model is read on the dispatcher thread; the URL and the header are set
            // inside the closure and used after it returns.
            MainWindow.Current.TryRunWithDispatcher(() =>
            {

                var hubInfo = usePackageHub ? MainWindow.Current.ViewModel.Package.ObdenixHubInfo : MainWindow.Current.ViewModel.ObdenixHubInfo;

                // EscapeDataString also escapes the slashes, so "a b/c.png" is sent as
                // "a%20b%2Fc.png" inside one query value.
                var escapedResourcePath = Uri.EscapeDataString(this.FullPath);

                url = $"{hubInfo.HubUrl.TrimEnd('/')}/api/FileManager/Download?path={escapedResourcePath}";

                httpClient.DefaultRequestHeaders.Add("UserGroupKey", hubInfo.UserGroupKey);
            });

            var response = await httpClient.GetAsync(url);

            // A non-success status code throws HttpRequestException here, so no stream is
            // returned.
            response.EnsureSuccessStatusCode();

            // The body is copied into memory because the HttpClient is disposed when this method
            // returns; the position is reset so the caller reads from the start.
            var memoryStream = new MemoryStream();
            await response.Content.CopyToAsync(memoryStream);
            memoryStream.Position = 0;
            return memoryStream;
        }

        protected override object CloneOverride()
        {
            return new HubResourceInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Copies FullPath onto the new instance made by CloneOverride, then hands it on so the
            // base classes copy their own fields.
            return base.CloneProperties(clone.As<HubResourceInfo>(c => {
                c.FullPath = FullPath;
            }));
        }

        public override void ToXml(XmlTextWriter writer)
        {
            // If the resource resolves to a package entry with an ID, only a ResourceID attribute
            // is written; otherwise the lambda writes FullPath and the Hub source type inline.
            ToXml(writer, () =>
            {
                writer.WriteAttributeString("FullPath", FullPath);
                writer.WriteAttributeString("FileSource", FileSourceType.Hub.ToString());
            });
        }

        public override void ToXmlElement(XmlTextWriter writer)
        {
            writer.WriteStartElement("HubResource");
            writer.WriteAttributeString("FullPath", FullPath);
            // The base chain adds the reload attributes, ID and Name inside the same HubResource
            // element.
            base.ToXmlElement(writer);
            writer.WriteEndElement();
        }

        public HubResourceInfo()
        {
        }
    }
}
