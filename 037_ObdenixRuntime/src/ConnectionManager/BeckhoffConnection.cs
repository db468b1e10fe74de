/*
 * Reads and writes PLC variables over ADS. Each operation opens a fresh AdsClient and, when
 * UseRouter is set, first starts an in-process AMS TCP/IP router that maps AMSNetID to RemoteIPv4.
 * ReadVariableAsync and WriteVariableAsync call ConnectToPlc, make one symbol access, then dispose
 * the client and call StopRouter in a finally block, so every read or write is a full connect and
 * teardown. The router field links ConnectToPlc and StopRouter, and StopRouter acts on the router
 * from the latest connect.
 */
using MoonSharp.Interpreter;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using TwinCAT.Ads;
using TwinCAT.Ads.TcpRouter;

namespace Obdenix.Runtime.ConnectionManager
{
    public class BeckhoffConnection : Connection
    {
        /// <summary>
        /// Replaced by each ConnectToPlc call that has UseRouter set; StopRouter is the only other
        /// code that uses it.
        /// </summary>
        private AmsTcpIpRouter router;

        private string _amsNetID;
        public string AMSNetID
        {
            get
            {
                return this._amsNetID;
            }
            set
            {
                this.SetProperty(value ?? string.Empty, ref this._amsNetID, nameof(AMSNetID));
            }
        }

        private int _adsPort;
        public int ADSPort
        {
            get
            {
                return this._adsPort;
            }
            set
            {
                this.SetProperty(value, ref this._adsPort, nameof(ADSPort));
            }
        }

        private string _remoteIPv4;
        public string RemoteIPv4
        {
            get
            {
                return _remoteIPv4;
            }
            set
            {
                SetProperty(value, ref _remoteIPv4, nameof(RemoteIPv4));
            }
        }

        private string _localAmsNetID;
        public string LocalAMSNetID
        {
            get
            {
                return _localAmsNetID;
            }
            set
            {
                SetProperty(value, ref _localAmsNetID, nameof(LocalAMSNetID));
            }
        }

        private bool _useRouter;
        public bool UseRouter
        {
            get
            {
                return _useRouter;
            }
            set
            {
                SetProperty(value, ref _useRouter, nameof(UseRouter));
            }
        }

        public BeckhoffConnection()
        {
        }

        public async Task<AdsClient> ConnectToPlc()
        {
            if (UseRouter)
            {
                // LocalAMSNetID may hold script code, so it is evaluated first, with this
                // connection's Id as the script identifier, and the result becomes the router's
                // local AmsNetId.
                string local_amsnetid = await ScriptHelper.EvalTextAsync(this.Id, this.LocalAMSNetID).ConfigureAwait(false);
                router = new AmsTcpIpRouter(new AmsNetId(local_amsnetid));
                // The route is named "Route_" plus the target id and maps AMSNetID to one address.
                // IPAddress.Parse throws FormatException if RemoteIPv4 is not an IP literal,
                // before the router is started.
                router.AddRoute(new Route("Route_" + AMSNetID, new AmsNetId(AMSNetID), new[] { IPAddress.Parse(RemoteIPv4) }));
                router.StartAsync(CancellationToken.None);
            }
            var client = new AdsClient();
            // AMSNetID and ADSPort are used as stored, without the script evaluation that
            // LocalAMSNetID gets.
            client.Connect(AMSNetID, ADSPort);
            return client;
        }

        public void StopRouter()
        {
            // The guard matches the condition under which ConnectToPlc created the router.
            if (UseRouter)
            {
                router.Stop();
            }
        }

        public async Task<object> ReadVariableAsync(string programName, string variableName)
        {
            var client = this.ConnectToPlc().Result;
            try
            {
                // Builds the dotted symbol path, e.g. programName "MAIN" and variableName
                // "nCounter" give "MAIN.nCounter".
                var value = GetValueOfVariable(client, programName + "." + variableName);
                return value;
            }
            finally
            {
                // Disposal and router stop also run when the symbol access throws.
                client.Dispose();
                StopRouter();
            }
        }

        public async Task WriteVariableAsync(string programName, string variableName, object value)
        {
            var client = this.ConnectToPlc().Result;
            try
            {
                await SetValueOfVariableAsync(client, programName + "." + variableName, value);
            }
            finally
            {
                client.Dispose();
                StopRouter();
            }
        }

        public async Task<object> GetValueOfVariableAsync(AdsClient client, BeckhoffVariable variable)
        {
            return GetValueOfVariable(client, variable.Path);
        }

        public object GetValueOfVariable(AdsClient client, string variablePath)
        {
            // The path must be fully qualified, as ReadVariableAsync builds it or as
            // BeckhoffVariable.Path supplies it.
            var symbol = client.ReadSymbol(variablePath);
            if (symbol == null)
            {
                throw new Exception("test");
            }

            return client.ReadValue(symbol);
        }

        public async Task SetValueOfVariableAsync(AdsClient client, string variablePath, object value)
        {
            await client.WriteSymbolAsync(variablePath, value, CancellationToken.None);
        }
    }
}
