// Stand-in for the OPC UA .NET stack's endpoint discovery and directory certificate store
// (assembly Opc.Ua.Core, namespace Opc.Ua). No OPC UA server is rebuilt: discovery reports that
// no server answered. The certificate store reads the certificate files of its folder for real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Opc.Ua
{
    public class StringCollection : List<string>
    {
    }

    public class EndpointDescriptionCollection : List<EndpointDescription>
    {
    }

    /// <summary>The type tree of a server's address space, as a session knows it.</summary>
    public interface ITypeTable
    {
        bool IsTypeOf(ExpandedNodeId subTypeId, NodeId superTypeId);
    }

    public class DiscoveryClient : IDisposable
    {
        private bool _closed;

        private DiscoveryClient(Uri url)
        {
            Endpoint = new EndpointDescription { EndpointUrl = url?.ToString() };
        }

        public EndpointDescription Endpoint { get; }

        public static DiscoveryClient Create(Uri discoveryUrl) => new DiscoveryClient(discoveryUrl);

        public IAsyncResult BeginGetEndpoints(RequestHeader requestHeader, string endpointUrl, StringCollection localeIds,
            StringCollection profileUris, AsyncCallback callback, object asyncState)
        {
            var task = Task.Factory.StartNew(_ => { }, asyncState, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            task.ContinueWith(t => callback?.Invoke(t), TaskScheduler.Default);
            return task;
        }

        public ResponseHeader EndGetEndpoints(IAsyncResult result, out EndpointDescriptionCollection endpoints)
        {
            endpoints = null;
            if (_closed)
            {
                throw new ObjectDisposedException(nameof(DiscoveryClient));
            }

            throw new ServiceResultException(StatusCodes.BadNotConnected, $"No OPC UA server answered at {Endpoint.EndpointUrl}.");
        }

        public void Close() => _closed = true;

        public void Dispose() => Close();
    }

    /// <summary>A certificate store kept as files in a folder (certificates in its "certs" subfolder).</summary>
    public class DirectoryCertificateStore : IDisposable
    {
        public string Directory { get; private set; }

        public void Open(string location, bool noPrivateKeys)
        {
            Directory = location;
        }

        public void Close() => Directory = null;

        public void Dispose() => Close();

        public Task<X509Certificate2Collection> Enumerate()
        {
            var certificates = new X509Certificate2Collection();
            var folder = Directory == null ? null : Path.Combine(Directory, "certs");
            if (folder != null && System.IO.Directory.Exists(folder))
            {
                foreach (var file in System.IO.Directory.GetFiles(folder, "*.der").Concat(System.IO.Directory.GetFiles(folder, "*.cer")))
                {
                    certificates.Add(X509CertificateLoader.LoadCertificateFromFile(file));
                }
            }

            return Task.FromResult(certificates);
        }
    }
}
