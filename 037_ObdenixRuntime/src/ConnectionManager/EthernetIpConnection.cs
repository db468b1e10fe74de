/*
 * Wraps an EthernetIpDataClient for tag access and passes the current PlcAddress, Path and PlcType
 * on every call, so property changes take effect on the next read or write. InitializeAsync
 * returns ITag objects, which ReadTagsAsync later hands back to the client in bulk. ReadTagAsync
 * and WriteTagAsync address one tag by program and name. RockwellConnection adds no behavior; as a
 * distinct type it gets its own ElementTypeName.
 */
using Obdenix.Runtime.Json;

using System.Collections.Generic;
using System.Threading.Tasks;

using MoonSharp.Interpreter;
using Newtonsoft.Json;

using libplctag;

namespace Obdenix.Runtime.ConnectionManager
{
    public class EthernetIpConnection : Connection
    {
        private string _plcAddress;
        public string PlcAddress
        {
            get { return _plcAddress; }
            set { SetProperty(value ?? string.Empty, ref _plcAddress, nameof(PlcAddress)); }
        }

        private string _path;
        public string Path
        {
            get { return _path; }
            set { SetProperty(value, ref _path, nameof(Path)); }
        }

        private PlcType _plcType;
        public PlcType PlcType
        {
            get { return _plcType; }
            set { SetProperty(value, ref _plcType, nameof(PlcType)); }
        }

        private EthernetIpDataClient _dataClient;

        public EthernetIpConnection()
        {
            PlcAddress = string.Empty;
            // These are the settings used until configuration overrides them. PlcAddress starts
            // empty.
            Path = "1,0";
            PlcType = PlcType.ControlLogix;
            _dataClient = new EthernetIpDataClient();
        }

        public async Task<List<ITag>> InitializeAsync(EthernetIpTagCollection tagInfos, string programName = null)
        {
            // Like ReadTagAsync and WriteTagAsync, this method creates a client on demand if the
            // field is null.
            if (_dataClient == null)
            {
                _dataClient = new EthernetIpDataClient();
            }

            return await _dataClient.InitializeAsync(PlcAddress, Path, PlcType, tagInfos, programName).ConfigureAwait(false);
        }

        public async Task<object> ReadTagAsync(string programName, string tagName, int[] arrayDimension)
        {
            if (_dataClient == null)
            {
                _dataClient = new EthernetIpDataClient();
            }

            return await _dataClient.ReadTagAsync(PlcAddress, Path, PlcType, programName, tagName, arrayDimension).ConfigureAwait(false);
        }

        public async Task ReadTagsAsync(List<ITag> tags)
        {
            if (_dataClient == null)
            {
                // Unlike the other three methods, this one throws MessageException instead of
                // creating a client when none exists.
                throw new MessageException("Cannot read tags. Connection to plc is not initialized.");
            }

            await _dataClient.ReadTagsAsync(tags).ConfigureAwait(false);
        }

        public async Task WriteTagAsync(string programName, string tagName, object value)
        {
            if (_dataClient == null)
            {
                _dataClient = new EthernetIpDataClient();
            }

            await _dataClient.WriteTagAsync(PlcAddress, Path, PlcType, programName, tagName, value).ConfigureAwait(false);
        }
    }

    public class RockwellConnection : EthernetIpConnection
    {
        public RockwellConnection() : base()
        {
        }
    }
}
