/*
 * Pairs a function name with a handler that receives this same object, so the handler can read and
 * fill the parameter and table collections, which start empty for each instance.
 */
using System;

namespace ERPConnect
{
    public sealed class RFCCallbackFunction : IRFCFunction
    {
        public string Name { get; }

        public Action<RFCCallbackFunction> Callback { get; }

        public RFCParameterCollection Imports { get; } = new RFCParameterCollection();

        public RFCParameterCollection Exports { get; } = new RFCParameterCollection();

        public RFCTableCollection Tables { get; } = new RFCTableCollection();

        /// <summary>
        /// Neither argument is checked, so a null name or callback is stored as given.
        /// </summary>
        public RFCCallbackFunction(string name, Action<RFCCallbackFunction> callback)
        {
            Name = name;
            Callback = callback;
        }
    }
}
