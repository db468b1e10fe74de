/*
 * Reads a file from a network share, or from any path the process can open, into an in-memory
 * stream. FilePath may hold script code, which ScriptHelper evaluates before the path is used,
 * both in FileName and in GetStream. GetStream picks a connection, then on a worker task either
 * opens a NetworkConnection with the connection's credentials or reads the file directly. Any file
 * that cannot be found ends in a MessageException with a localized text. For XML, FilePath is
 * written as the Source attribute, and GetSourceValue exposes it for lookups by source value in
 * the resource collection.
 */
using Newtonsoft.Json;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using NetworkConnection = Obdenix.Runtime.NetworkConnection;

namespace Obdenix.Designer.DataModels
{
    class NetworkShareFileDirectResourceInfo : ReloadableResourceInfo
    {
        private string _filePath;

        [JsonIgnore]
        public override string VisibleName
        {
            get
            {
                return $"{Name} (Network)";
            }
        }

        [JsonIgnore]
        public override string VisibleFullPathName
        {
            get
            {
                return "Network / Resources/" + VisiblePath;
            }
        }

        /// <summary>
        /// Uses the evaluated path when FilePath holds script code, so the file name shown can
        /// differ from the stored text.
        /// </summary>
        public override string FileName => System.IO.Path.GetFileName(ScriptHelper.ContainsCode(_filePath) ? ScriptHelper.EvalText(_filePath) : _filePath);

        public string FilePath
        {
            get
            {
                // Never returns null; a null backing field reads as an empty string.
                return _filePath ?? string.Empty;
            }

            set
            {
                // Null is stored as an empty string. FileName is computed from the backing field,
                // so listeners are told separately that it and VisibleName may have changed.
                SetProperty(value ?? string.Empty, ref _filePath);
                RaisePropertyChanged(nameof(FileName));
                RaisePropertyChanged(nameof(VisibleName));
            }
        }

        [JsonIgnore]
        public new NetworkShareFileDirectResourceConnectionInfo Connection
        {
            get => base.Connection as NetworkShareFileDirectResourceConnectionInfo;
            set => base.Connection = value;
        }

        public override Task<Stream> GetStream(CancellationToken cancellationToken, ConnectionInfo connection = null)
        {
            // At least one connection is needed: either a
            // NetworkShareFileDirectResourceConnectionInfo argument or a stored Connection.
            if (Connection == null && !(connection is NetworkShareFileDirectResourceConnectionInfo))
            {
                throw new NullReferenceException("UrlResourceInfo no connection found.");
            }

            NetworkShareFileDirectResourceConnectionInfo shareDirectConnection;
            // A suitable connection passed by the caller takes priority over the stored one.
            if (connection is NetworkShareFileDirectResourceConnectionInfo c)
            {
                shareDirectConnection = c;
            }
            else
            {
                shareDirectConnection = Connection;
            }

            // The script in the path is evaluated here on the calling thread, before the worker
            // task starts.
            var filePath = ScriptHelper.ContainsCode(FilePath) ? ScriptHelper.EvalText(FilePath) : FilePath;

            // Task.Run observes the token only before the task starts; once it is running, the
            // copy is not interrupted by cancellation.
            return Task.Run(async () =>
            {
                // Credentials are used only when both user name and password are set; if either is
                // empty, the file is read with the process's own identity.
                if (!shareDirectConnection.UserName.IsNullOrEmpty() && !shareDirectConnection.Password.IsNullOrEmpty())
                {
                    // Credentials from connection
                    UserHelper.TryGetUserNameAndDomain(shareDirectConnection.UserName, out var userName, out var domain);
                    // The network connection is opened for the file's directory, not for the file
                    // itself.
                    var path = System.IO.Path.GetDirectoryName(filePath);

                    var userNameCredentials = new NetworkCredential(userName, shareDirectConnection.Password, domain);

                    try
                    {
                        using (var connection = new NetworkConnection(path, userNameCredentials))
                        {
                            await connection.InitializeNetworkNameAsync().ConfigureAwait(false);
                            // The file is copied fully while the network connection is still open,
                            // so the returned stream stays readable after the connection is
                            // disposed. A file that does not exist falls through to the final
                            // throw.
                            if (File.Exists(filePath))
                            {
                                // FileShare.ReadWrite lets the read succeed while other processes
                                // have the file open for writing.
                                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    var content = new MemoryStream();
                                    fileStream.CopyTo(content);
                                    content.Position = 0;
                                    // The cast makes the lambda's inferred return type Stream
                                    // rather than MemoryStream, so Task.Run yields the
                                    // Task<Stream> this method returns.
                                    return (Stream)content;
                                }
                            }
                        }
                    }
                    catch (Win32Exception e)
                    {
                        // A Win32 error while opening the connection or reading is rethrown as a
                        // user-facing message about an invalid network name, with the original
                        // exception as the inner one.
                        throw new MessageException(ResourcesHelper.GetValue("NetworkShareFileDirectResourceInfo_NetworkNameInvalidPleaseProvideAValidNetworkName"), e);
                    }
                }
                else if (File.Exists(filePath))
                {
                    using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        var content = new MemoryStream();
                        fileStream.CopyTo(content);
                        content.Position = 0;
                        return content;
                    }
                }

                // Reached when no branch returned a stream, with the evaluated path in the
                // message.
                throw new MessageException(ResourcesHelper.GetValue("NetworkShareFileDirectResourceInfo_File_0_DoesNotExists",filePath));
            }, cancellationToken);
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<NetworkShareFileDirectResourceInfo>(c =>
            {
                c.FilePath = this.FilePath;
            }));
        }

        /// <summary>
        /// The unevaluated FilePath is the source value that the resource collection's indexer
        /// compares against.
        /// </summary>
        public override string GetSourceValue()
        {
            return FilePath;
        }

        protected override object CloneOverride()
        {
            return new NetworkShareFileDirectResourceInfo();
        }

        public override void ToXml(XmlTextWriter writer)
        {
            // The fallback writes the source type and the raw path when no package entry with an
            // ID is found.
            ToXml(writer, () =>
            {
                writer.WriteAttributeString("FileSource", FileSourceType.NetworkShareFileDirect.ToString());
                writer.WriteAttributeString("Source", GetSourceValueForXml());
            });
        }

        public override void ToXmlElement(XmlTextWriter writer)
        {
            writer.WriteStartElement("NetworkShareFileDirectResource");
            writer.WriteAttributeString("Source", GetSourceValueForXml());
            base.ToXmlElement(writer);
            writer.WriteEndElement();
        }

        private string GetSourceValueForXml()
        {
            // The result is the same text as FilePath, which is never null.
            var res = new StringBuilder(FilePath);
            return res.ToString();
        }
    }
}
