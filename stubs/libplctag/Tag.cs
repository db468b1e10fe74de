// Stand-in for the libplctag .NET wrapper (Allen-Bradley EtherNet/IP tags). The PLC behind it is a
// device this machine lacks and is not rebuilt: a tag keeps the settings the caller gives it, and
// every read, write or initialize reports that no PLC answered (Status.ErrTimeout).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace libplctag
{
    public enum Protocol { ab_eip, modbus_tcp }

    public enum PlcType { ControlLogix, Plc5, Slc500, LogixPccc, Micro800, MicroLogix, Omron }

    public enum Status
    {
        Pending = 1, Ok = 0, ErrAbort = -1, ErrBadConfig = -2, ErrBadConnection = -3, ErrBadData = -4,
        ErrBadDevice = -5, ErrBadGateway = -6, ErrBadParam = -7, ErrBadReply = -8, ErrBadStatus = -9,
        ErrClose = -10, ErrCreate = -11, ErrDuplicate = -12, ErrEncode = -13, ErrMutexDestroy = -14,
        ErrMutexInit = -15, ErrMutexLock = -16, ErrMutexUnlock = -17, ErrNotAllowed = -18, ErrNotFound = -19,
        ErrNotImplemented = -20, ErrNoData = -21, ErrNoMatch = -22, ErrNoMem = -23, ErrNoResources = -24,
        ErrNullPtr = -25, ErrOpen = -26, ErrOutOfBounds = -27, ErrRead = -28, ErrRemoteErr = -29,
        ErrThreadCreate = -30, ErrThreadJoin = -31, ErrTimeout = -32, ErrTooLarge = -33, ErrTooSmall = -34,
        ErrUnsupported = -35, ErrWinsock = -36, ErrWrite = -37, ErrPartial = -38, ErrBusy = -39,
        // The names the Designer's EtherNet/IP client uses for the same codes.
        ErrorNotFound = ErrNotFound, ErrorTimeout = ErrTimeout, ErrorNotAllowed = ErrNotAllowed,
        ErrorOutOfBounds = ErrOutOfBounds, ErrorBadParam = ErrBadParam
    }

    public class LibPlcTagException : Exception
    {
        public LibPlcTagException(Status status) : base(status.ToString()) { }
    }

    public interface ITag : IDisposable
    {
        string Name { get; set; }
        string Gateway { get; set; }
        string Path { get; set; }
        PlcType? PlcType { get; set; }
        Protocol? Protocol { get; set; }
        int[] ArrayDimensions { get; set; }
        TimeSpan Timeout { get; set; }
        void Initialize();
        Task InitializeAsync(CancellationToken token = default);
        object Read();
        Task<object> ReadAsync(CancellationToken token = default);
        void Write();
        Task WriteAsync(CancellationToken token = default);
    }

    public class Tag<M, T> : ITag where M : new()
    {
        public string Name { get; set; }
        public string Gateway { get; set; }
        public string Path { get; set; }
        public PlcType? PlcType { get; set; }
        public Protocol? Protocol { get; set; }
        public int[] ArrayDimensions { get; set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(5);
        public T Value { get; set; }

        public void Initialize() => throw new LibPlcTagException(Status.ErrTimeout);
        public Task InitializeAsync(CancellationToken token = default) => Task.FromException(new LibPlcTagException(Status.ErrTimeout));
        public T Read() => throw new LibPlcTagException(Status.ErrTimeout);
        object ITag.Read() => Read();
        public Task<T> ReadAsync(CancellationToken token = default) => Task.FromException<T>(new LibPlcTagException(Status.ErrTimeout));
        async Task<object> ITag.ReadAsync(CancellationToken token) => await ReadAsync(token).ConfigureAwait(false);
        public void Write() => throw new LibPlcTagException(Status.ErrTimeout);
        public Task WriteAsync(CancellationToken token = default) => Task.FromException(new LibPlcTagException(Status.ErrTimeout));
        public void Dispose() { }
    }
}
