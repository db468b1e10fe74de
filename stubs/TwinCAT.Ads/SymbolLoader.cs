// Stand-in for the symbol loading part of Beckhoff's TwinCAT ADS client (TwinCAT.Ads.TypeSystem,
// TwinCAT.TypeSystem). No TwinCAT target answers on this machine: loading the symbols reports
// TargetMachineNotFound with no value, as the real loader does for an unreachable target.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TwinCAT.Ads;
using TwinCAT.TypeSystem;

namespace TwinCAT
{
    public sealed class SymbolLoaderSettings
    {
        public static SymbolLoaderSettings Default { get; } = new SymbolLoaderSettings();
    }
}

namespace TwinCAT.TypeSystem
{
    public interface IDataType
    {
        string Name { get; }
        DataTypeCategory Category { get; }
    }

    public interface IDimension
    {
        int LowerBound { get; }
        int UpperBound { get; }
    }

    public class Dimension : IDimension
    {
        public Dimension(int lowerBound, int upperBound)
        {
            LowerBound = lowerBound;
            UpperBound = upperBound;
        }

        public int LowerBound { get; }
        public int UpperBound { get; }
    }

    public class ResultSymbols
    {
        public ResultSymbols(AdsErrorCode errorCode, IList<ISymbol> symbols)
        {
            ErrorCode = errorCode;
            Value = symbols;
        }

        public AdsErrorCode ErrorCode { get; }
        public IList<ISymbol> Value { get; }
        public IList<ISymbol> Symbols => Value ?? new List<ISymbol>();
    }
}

namespace TwinCAT.Ads.TypeSystem
{
    public interface ISymbolLoader
    {
        Task<ResultSymbols> GetSymbolsAsync(CancellationToken cancel);
    }

    public static class SymbolLoaderFactory
    {
        public static ISymbolLoader Create(AdsClient client, SymbolLoaderSettings settings) => new SymbolLoader(client);

        private sealed class SymbolLoader : ISymbolLoader
        {
            private readonly AdsClient _client;

            public SymbolLoader(AdsClient client) => _client = client;

            public Task<ResultSymbols> GetSymbolsAsync(CancellationToken cancel) =>
                Task.FromResult(new ResultSymbols(_client.IsConnected ? AdsErrorCode.TargetMachineNotFound : AdsErrorCode.ClientPortNotOpen, null));
        }
    }

    /// <summary>An array symbol: its element type and bounds.</summary>
    public class ArrayInstance : ISymbol
    {
        public string InstancePath { get; set; }
        public string InstanceName { get; set; }
        public string TypeName { get; set; }
        public DataTypeCategory Category => DataTypeCategory.Array;
        public IDataType DataType { get; set; }
        public IDataType ElementType { get; set; }
        public IList<IDimension> Dimensions { get; } = new List<IDimension>();
        public IList<ISymbol> SubSymbols { get; } = new List<ISymbol>();
    }
}
