// Stand-in for Beckhoff's TwinCAT ADS client (TwinCAT.Ads, TwinCAT.Ads.TcpRouter,
// TwinCAT.TypeSystem). The TwinCAT PLC and its AMS router are devices this machine lacks and are
// not rebuilt: connecting keeps the address, and reading or writing a symbol reports that the
// target did not answer (AdsErrorException, TargetMachineNotFound). The in-process AMS TCP/IP
// router is not rebuilt either: it adds no route and its start fails, as nothing listens.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using TwinCAT.TypeSystem;

namespace TwinCAT.Ads
{
    public enum AdsErrorCode
    {
        NoError = 0,
        TargetPortNotFound = 6,
        TargetMachineNotFound = 7,
        ClientPortNotOpen = 1864,
        DeviceSymbolNotFound = 1808,
    }

    public class AdsErrorException : Exception
    {
        public AdsErrorException(string message) : base(message)
        {
        }
    }

    public sealed class AmsNetId
    {
        private readonly byte[] _bytes;

        public AmsNetId(string netId)
        {
            var parts = (netId ?? string.Empty).Split('.');
            if (parts.Length != 6)
            {
                throw new FormatException($"'{netId}' is not an AMS Net ID (six dotted bytes).");
            }
            _bytes = Array.ConvertAll(parts, byte.Parse);
        }

        public override string ToString() => string.Join(".", _bytes);
    }

    public class AdsClient : IDisposable
    {
        public AmsNetId Address { get; private set; }
        public int Port { get; private set; }
        public bool IsConnected => Address != null;

        public void Connect(string netId, int port)
        {
            Address = new AmsNetId(netId);
            Port = port;
        }

        public ISymbol ReadSymbol(string symbolPath) => throw NotFound();

        public object ReadValue(ISymbol symbol) => throw NotFound();

        /// <summary>No target answers here: the result carries no symbol and the error code.</summary>
        public Task<ResultSymbol> ReadSymbolAsync(string symbolPath, CancellationToken cancel) =>
            Task.FromResult(new ResultSymbol { ErrorCode = AdsErrorCode.TargetMachineNotFound });

        public Task<ResultWrite> WriteSymbolAsync(string symbolPath, object value, CancellationToken cancel) => Task.FromException<ResultWrite>(NotFound());

        private AdsErrorException NotFound() =>
            new AdsErrorException($"No TwinCAT target answered at {Address}:{Port} ({AdsErrorCode.TargetMachineNotFound}).");

        public void Dispose() => Address = null;
    }

    public class ResultWrite
    {
    }

    public class ResultSymbol
    {
        public AdsErrorCode ErrorCode { get; set; }
        public ISymbol Value { get; set; }
    }
}

namespace TwinCAT.Ads.TcpRouter
{
    using TwinCAT.Ads;

    public class Route
    {
        public Route(string name, AmsNetId netId, IPAddress[] addresses)
        {
        }
    }

    /// <summary>The in-process AMS router; not rebuilt, so it never listens.</summary>
    public class AmsTcpIpRouter
    {
        public AmsTcpIpRouter(AmsNetId localNetId)
        {
        }

        /// <summary>No router runs to carry the route: it is not added.</summary>
        public bool AddRoute(Route route) => false;

        /// <summary>The router does not listen: the start fails at once.</summary>
        public Task StartAsync(CancellationToken cancel) =>
            Task.FromException(new InvalidOperationException("The AMS TCP/IP router is not rebuilt here: it does not listen."));

        public void Stop()
        {
        }
    }
}

namespace TwinCAT.TypeSystem
{
    public enum DataTypeCategory
    {
        Unknown = 0, Primitive = 1, Alias = 2, Enum = 3, Array = 4, Struct = 5, FunctionBlock = 6,
        Program = 7, Function = 8, SubRange = 9, String = 10, Bitset = 12, Pointer = 13, Union = 14, Reference = 15,
    }

    public interface ISymbol
    {
        string InstancePath { get; }
        string TypeName { get; }
        DataTypeCategory Category { get; }
        string InstanceName { get; }
        IDataType DataType { get; }
        IList<ISymbol> SubSymbols { get; }
    }
}
