using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Signs in to a network share (UNC path) with the given credentials for as long as the
    /// object lives. Network shares are a Windows feature: elsewhere no connection is made and the
    /// path is used as it is.
    /// </summary>
    public sealed class NetworkConnection : IDisposable
    {
        private readonly string _networkName;
        private bool _connected;

        public NetworkConnection(string networkName, NetworkCredential credentials)
        {
            _networkName = networkName;
            if (!OperatingSystem.IsWindows())
            {
                return;
            }

            var resource = new NetResource { Scope = 2, ResourceType = 1, DisplayType = 3, RemoteName = networkName };
            var userName = string.IsNullOrEmpty(credentials?.Domain) ? credentials?.UserName : $"{credentials.Domain}\\{credentials.UserName}";
            int result = WNetAddConnection2(resource, credentials?.Password, userName, 0);
            if (result != 0)
            {
                throw new Win32Exception(result, $"Error connecting to network share '{networkName}'.");
            }
            _connected = true;
        }

        /// <summary>The share's network name (UNC path) once <see cref="InitializeNetworkNameAsync"/> ran.</summary>
        public string NetworkName { get; private set; }

        /// <summary>Takes the network name of the share the connection was made to.</summary>
        public System.Threading.Tasks.Task InitializeNetworkNameAsync()
        {
            NetworkName = _networkName;
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public void Dispose()
        {
            if (_connected)
            {
                WNetCancelConnection2(_networkName, 0, true);
                _connected = false;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NetResource
        {
            public int Scope;
            public int ResourceType;
            public int DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);
    }
}
