using System;
using System.Collections.Generic;
using ERPConnect.NW;

namespace ERPConnect
{
    /// <summary>
    /// An RFC server program: the function modules it offers to SAP callers and the ones it accepts and
    /// ignores.
    /// </summary>
    public sealed class RFCServer
    {
        public IList<RFCServerFunction> RegisteredFunctions { get; } = new List<RFCServerFunction>();

        /// <summary>Names of functions that are answered without running anything.</summary>
        public IList<string> IgnoredFunctions { get; } = new List<string>();

        public SAPEncodingInfo SAPEncodingInfo { get; set; } = SAPEncodingInfo.DefaultLittleEndian;

        /// <summary>Byte order of a non-Unicode partner.</summary>
        public bool NonUnicodeIsBigEndian { get; set; }

        public string LogDir { get; set; } = string.Empty;

        /// <summary>
        /// The registered function of that name, compared ignoring case; null when there is none, and then
        /// <paramref name="isIgnored"/> tells whether the name is among <see cref="IgnoredFunctions"/>.
        /// </summary>
        internal RFCServerFunction FindFunction(string name, out bool isIgnored)
        {
            foreach (var function in RegisteredFunctions)
            {
                if (string.Equals(function.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    isIgnored = false;
                    return function;
                }
            }

            isIgnored = false;
            foreach (var ignored in IgnoredFunctions)
            {
                if (string.Equals(ignored, name, StringComparison.OrdinalIgnoreCase))
                {
                    isIgnored = true;
                    break;
                }
            }

            return null;
        }

        internal void Log(string message) => Global.AppendLogEntry(message, LogDir);
    }

    /// <summary>
    /// A function module an <see cref="RFCServer"/> offers: its parameters and the handler that runs it.
    /// </summary>
    public sealed class RFCServerFunction : IRFCFunction
    {
        internal NwFunction implementation;

        public RFCServerFunction(string name, Action<RFCServerFunction> callback)
        {
            Name = (name ?? string.Empty).Trim().ToUpperInvariant();
            Callback = callback ?? throw new ArgumentNullException(nameof(callback));
        }

        public string Name { get; }

        public Action<RFCServerFunction> Callback { get; }

        public RFCParameterCollection Imports { get; } = new RFCParameterCollection();

        public RFCParameterCollection Exports { get; } = new RFCParameterCollection();

        public RFCTableCollection Tables { get; } = new RFCTableCollection();

        /// <summary>
        /// Creates the library-side implementation on first use.
        /// </summary>
        internal void CheckImplementation(RFCServer server)
        {
            if (this.implementation == null)
            {
                this.implementation = new NwServerFunction(this, server);
            }
        }
    }
}
