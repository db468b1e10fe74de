using System;

namespace Obdenix.Runtime
{
    /// <summary>
    /// This is just a marker to indicate that we may only have one Obdenix node broadcast at a time.
    /// This is necessary because some libraries (e.g. Opc.Ua.Client) do not support concurrent broadcasts.
    /// Simply inject it in a node that needs to get exclusive access to the network channel.
    /// </summary>
    /// <remarks>Do not dispose the lock until you don't need exclusive access anymore.</remarks>
    public interface INetworkBroadcastLock
    {
        /// <summary>
        /// Tries to acquire a lock for exclusive network broadcast. If it's already locked by another thread, it will block until the lock is released.
        /// </summary>
        /// <param name="tag">You may give a tag to this lock for better debugging</param>
        /// <returns>An <see cref="IDisposable"/> for using the lock with the using-statement.</returns>
        IDisposable Acquire(string tag);
    }
}
