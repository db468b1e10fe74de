/*
 * Resource types for files a package uses, each able to name itself, write XML, clone, and produce
 * its content as a stream. The cloud variants choose a connection: the one passed to GetStream if
 * it has the right type, else their own. Each downloads the file named by CloudResourceIndentifier
 * into a MemoryStream rewound to the start. FileResourceInfo reads from the package's temporary
 * resources folder instead, and DummyResourceInfo returns no stream. Apart from
 * GoogleDriveResource2Info, the ToXml overrides add a FileSource value naming the source. The
 * ToXmlElement overrides wrap base output in an element named after the type.
 */
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml;
using Obdenix.Designer.ConnectionManager;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Services;

namespace Obdenix.Designer.DataModels
{
    class GoogleDriveResourceInfo : CloudResourceInfo
    {
        [JsonIgnore]
        public override string VisibleName => Name + " (GoogleDrive)";
        [JsonIgnore]
        public override string VisibleFullPathName => "GoogleDrive / Resources/" + this.VisiblePath;
        [JsonIgnore]
        public GoogleDriveResourceConnectionInfo Connection { get => base.Connection as GoogleDriveResourceConnectionInfo; set => base.Connection = value; }

        /// <summary>
        /// Returns a blank instance so the clone keeps the concrete type; no values are set here.
        /// </summary>
        protected override object CloneOverride()
        {
            return new GoogleDriveResourceInfo();
        }

        public override void ToXml(XmlTextWriter writer)
        {
            // The callback first runs CloudResourceInfo.ToXml, which ends with Source, then adds
            // FileSource="GoogleDrive".
            ToXml(writer, () =>
            {
                base.ToXml(writer);
                writer.WriteAttributeString("FileSource", FileSourceType.GoogleDrive.ToString());
            });
        }

        public override void ToXmlElement(XmlTextWriter writer)
        {
            writer.WriteStartElement("GoogleDriveResource");
            base.ToXmlElement(writer);
            writer.WriteEndElement();
        }

        public async override Task<Stream> GetStream(CancellationToken cancellationToken, ConnectionInfo connection = null)
        {
            // Throws only when neither the argument nor the own connection has the right type. A
            // correctly typed argument takes precedence over the own connection.
            if (Connection == null && !(connection is GoogleDriveResourceConnectionInfo))
            {
                throw new ConnectionNotFoundException(typeof(GoogleDriveResourceInfo));
            }

            var conn = (connection as GoogleDriveResourceConnectionInfo) ?? Connection;

            var helper = new GoogleHelper();
            // The provider stream is copied fully into memory before the using block disposes it,
            // so the returned stream stays readable. The reset position lets the caller read from
            // the first byte.
            using (Stream contentStream = await helper.GetFileContentStreamAsync(conn.Token, CloudResourceIndentifier, cancellationToken).ConfigureAwait(false))
            {
                MemoryStream ms = new MemoryStream();
                await contentStream.CopyToAsync(ms).ConfigureAwait(false);
                ms.Position = 0;

                return ms;
            }
        }
    }


    class OneDriveResourceInfo : CloudResourceInfo
    {
        [JsonIgnore]
        public override string VisibleName => Name + " (OneDrive)";
        [JsonIgnore]
        public override string VisibleFullPathName => "OneDrive / Resources/" + this.VisiblePath;

        [JsonIgnore]
        public OneDriveResourceConnectionInfo Connection { get => base.Connection as OneDriveResourceConnectionInfo; set => base.Connection = value; }

        public override void ToXml(XmlTextWriter writer)
        {
            ToXml(writer, () =>
            {
                base.ToXml(writer);
                writer.WriteAttributeString("FileSource", FileSourceType.OneDrive.ToString());
            });
        }

        public override void ToXmlElement(XmlTextWriter writer)
        {
            writer.WriteStartElement("OneDriveResource");
            base.ToXmlElement(writer);
            writer.WriteEndElement();
        }

        protected override object CloneOverride()
        {
            return new OneDriveResourceInfo();
        }

        public async override Task<Stream> GetStream(CancellationToken cancellationToken, ConnectionInfo connection = null)
        {
            // Same selection rule as the other cloud types, checked against
            // OneDriveResourceConnectionInfo.
            if (Connection == null && !(connection is OneDriveResourceConnectionInfo))
            {
                throw new ConnectionNotFoundException(typeof(OneDriveResourceInfo));
            }

            var conn = (connection as OneDriveResourceConnectionInfo) ?? Connection;

            // Uses MicrosoftGraphHelper, the same helper SharePointResourceInfo uses, with the
            // token from the chosen connection.
            var helper = new MicrosoftGraphHelper();
            using (Stream contentStream = await helper.GetFileContentStreamAsync(conn.Token, CloudResourceIndentifier, cancellationToken).ConfigureAwait(false))
            {
                MemoryStream ms = new MemoryStream();
                await contentStream.CopyToAsync(ms).ConfigureAwait(false);
                ms.Position = 0;

                return ms;
            }
        }
    }

    class SharePointResourceInfo : CloudResourceInfo
    {
        public override string VisibleName => Name + " (SharePoint)";

        [JsonIgnore]
        public SharePointResourceConnectionInfo Connection { get => base.Connection as SharePointResourceConnectionInfo; set => base.Connection = value; }

        public override void ToXml(XmlTextWriter writer)
        {
            ToXml(writer, () =>
            {
                base.ToXml(writer);
                writer.WriteAttributeString("FileSource", FileSourceType.SharePoint.ToString());
            });
        }

        public override void ToXmlElement(XmlTextWriter writer)
        {
            writer.WriteStartElement("SharePointResource");
            base.ToXmlElement(writer);
            writer.WriteEndElement();
        }

        protected override object CloneOverride()
        {
            return new SharePointResourceInfo();
        }

        public async override Task<Stream> GetStream(CancellationToken cancellationToken, ConnectionInfo connection = null)
        {
            if (Connection == null && !(connection is SharePointResourceConnectionInfo))
            {
                throw new ConnectionNotFoundException(typeof(SharePointResourceInfo));
            }

            var conn = (connection as SharePointResourceConnectionInfo) ?? Connection;

            // The download is buffered into memory so the result outlives the disposed provider
            // stream.
            using (Stream contentStream = await new MicrosoftGraphHelper().GetFileContentStreamAsync(conn.Token, CloudResourceIndentifier, cancellationToken).ConfigureAwait(false))
            {
                MemoryStream ms = new MemoryStream();
                await contentStream.CopyToAsync(ms).ConfigureAwait(false);
                ms.Position = 0;

                return ms;
            }
        }
    }


    class DropboxResourceInfo : CloudResourceInfo
    {
        [JsonIgnore]
        public override string VisibleName => Name + " (Dropbox)";
        [JsonIgnore]
        public override string VisibleFullPathName => "Dropbox / Resources/" + this.VisiblePath;

        [JsonIgnore]
        public DropboxResourceConnectionInfo Connection { get => base.Connection as DropboxResourceConnectionInfo; set => base.Connection = value; }

        protected override object CloneOverride()
        {
            return new DropboxResourceInfo();
        }

        public override void ToXml(XmlTextWriter writer)
        {
            ToXml(writer, () =>
            {
                base.ToXml(writer);
                writer.WriteAttributeString("FileSource", FileSourceType.Dropbox.ToString());
            });
        }

        public override void ToXmlElement(XmlTextWriter writer)
        {
            writer.WriteStartElement("DropboxResource");
            base.ToXmlElement(writer);
            writer.WriteEndElement();
        }

        public async override Task<Stream> GetStream(CancellationToken cancellationToken, ConnectionInfo connection = null)
        {
            // Same selection rule, checked against DropboxResourceConnectionInfo.
            if (Connection == null && !(connection is DropboxResourceConnectionInfo))
            {
                throw new ConnectionNotFoundException(typeof(DropboxResourceInfo));
            }

            var conn = (connection as DropboxResourceConnectionInfo) ?? Connection;

            var helper = new DropboxHelper();
            using (Stream contentStream = await helper.GetFileContentStreamAsync(conn.Token, CloudResourceIndentifier, CancellationToken.None).ConfigureAwait(false))
            {
                MemoryStream ms = new MemoryStream();
                await contentStream.CopyToAsync(ms).ConfigureAwait(false);
                ms.Position = 0;

                return ms;
            }
        }
    }

    class DummyResourceInfo : ResourceInfo
    {
        /// <summary>
        /// Sets only the ID; every other value keeps its default.
        /// </summary>
        public DummyResourceInfo(string id)
        {
            ID = id;
        }

        public override string VisibleName => "Dummy Resource";

        /// <summary>
        /// A placeholder holds only the ID of a shared resource, so it has no content of its own.
        /// </summary>
        public override Task<Stream> GetStream(CancellationToken cancellationToken, ConnectionInfo connection = null) => Task.FromResult<Stream>(null);
    }

    class FileResourceInfo : ResourceInfo
    {
        /// <summary>
        /// CanRead and CanWrite are written as attributes only by ToXmlElement, not by ToXml.
        /// </summary>
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }

        [JsonIgnore]
        public override string VisibleName
        {
            get
            {
                return Name ?? "";
            }
        }

        [JsonIgnore]
        public override string VisibleFullPathName => "Local / Resources/" + this.VisiblePath;

        protected override object CloneOverride()
        {
            return new FileResourceInfo();
        }

        public override void ToXml(XmlTextWriter writer)
        {
            ToXml(writer, () =>
            {
                writer.WriteAttributeString("Source", new Uri(new Uri("ts-pbmxdata://Resources"), this.Path).ToString());
                writer.WriteAttributeString("FileSource", FileSourceType.File.ToString());
            });
        }

        public override void ToXmlElement(XmlTextWriter writer)
        {
            writer.WriteStartElement("FileResource");
            writer.WriteAttributeString("Source", new Uri(new Uri("ts-pbmxdata://Resources"), this.Path).ToString());
            writer.WriteAttributeString("CanRead", this.CanRead.ToString());
            writer.WriteAttributeString("CanWrite", this.CanWrite.ToString());
            base.ToXmlElement(writer);
            writer.WriteEndElement();
        }

        public async override Task<Stream> GetStream(CancellationToken cancellationToken, ConnectionInfo connection = null)
        {
            // Path.Combine drops the temporary folder if Path is rooted. The file is copied into
            // memory so it is closed before the stream is returned.
            string path = System.IO.Path.Combine(MainWindowViewModel.Current.TempPackageResourcesFolderPath, this.Path);

            using (FileStream file = File.OpenRead(path))
            {
                MemoryStream ms = new MemoryStream();
                await file.CopyToAsync(ms).ConfigureAwait(false);
                ms.Position = 0;
                return ms;
            }
        }

        public override BitmapImage CreateImage()
        {
            string path = System.IO.Path.Combine(MainWindowViewModel.Current.TempPackageResourcesFolderPath, this.Path);

            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            // With OnLoad, the file is read completely at EndInit and not held open.
            // IgnoreImageCache makes WPF reload a changed file instead of serving a cached image
            // for the same URI.
            bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.UriSource = new Uri(path);
            bmp.EndInit();
            return bmp;
        }

        public override bool CanCreateImageDirectly { get; } = true;
    }

    class GoogleDriveResource2Info : CloudResourceInfo
    {
        public GoogleDriveResource2Info() : base() { }

        public override string VisibleName => Name + " (Google Drive)";

        private string _mimeType;

        public string MimeType
        {
            get => _mimeType;
            // A null MIME type is stored as empty, so ToXmlElement then skips the attribute.
            set => SetProperty(value ?? string.Empty, ref _mimeType);
        }

        [System.Text.Json.Serialization.JsonIgnore]
        public GoogleDriveConnectionInfo Connection { get => base.Connection as GoogleDriveConnectionInfo; set => base.Connection = value; }

        public async override Task<Stream> GetStream(CancellationToken cancellationToken, ConnectionInfo connection = null)
        {
            if (Connection == null && !(connection is GoogleDriveConnectionInfo))
            {
                throw new ConnectionNotFoundException(typeof(GoogleDriveResource2Info));
            }

            var conn = (connection as GoogleDriveConnectionInfo) ?? Connection;

            // Runs before AccessToken is read on the next line, so the credential uses the token
            // as it stands after this call.
            await GoogleHelper.EnsureValidTokenAsync(conn.Token);

            var credential = GoogleCredential.FromAccessToken(conn.Token.AccessToken);

            var drive = new DriveService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = "WPF Universal App"
            });

            var fileRequest = drive.Files.Get(CloudResourceIndentifier);
            // SupportsAllDrives lets the Drive API find files that live on shared drives as well
            // as in the user's own drive.
            fileRequest.SupportsAllDrives = true;

            MemoryStream stream = new MemoryStream();

            // Downloads into memory and rewinds, so the caller reads the file from its first byte.
            await fileRequest.DownloadAsync(stream, cancellationToken);

            stream.Position = 0;

            return stream;
        }

        public override void ToXml(XmlTextWriter writer)
        {
            // Unlike the other cloud types, no FileSource attribute is added after the base
            // output.
            ToXml(writer, () =>
            {
                base.ToXml(writer);
            });
        }

        public override void ToXmlElement(XmlTextWriter writer)
        {
            writer.WriteStartElement("GoogleDriveResource2");
            // MimeType is written only when non-empty and comes before the base output, so it
            // lands on the GoogleDriveResource2 element.
            if (!string.IsNullOrEmpty(MimeType))
            {
                writer.WriteAttributeString("MimeType", MimeType);
            }
            base.ToXmlElement(writer);
            writer.WriteEndElement();
        }

        protected override object CloneOverride()
        {
            return new GoogleDriveResource2Info();
        }

        protected override object CloneProperties(object clone)
        {
            // Copies MimeType onto the clone, then passes it to the base chain, which copies the
            // identifier.
            return base.CloneProperties(clone.As<GoogleDriveResource2Info>(c =>
            {
                c.MimeType = this.MimeType;
            }));
        }
    }
}
