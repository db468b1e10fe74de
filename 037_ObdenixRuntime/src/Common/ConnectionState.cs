using System;

namespace Obdenix.Common.Core.DataClients
{
    /// <summary>State of a data client's connection to its device.</summary>
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Error
    }

    /// <summary>A device connection changed its state.</summary>
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public string EdgeId { get; set; }

        public int? Port { get; set; }

        public ConnectionState OldConnectionState { get; set; }

        public ConnectionState NewConnectionState { get; set; }
    }
}
