using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Obdenix.Common.Core.DataClients.ObdenixEdge
{
    /// <summary>An edge device sent data: the whole message and the names of the fields that changed.</summary>
    public class NewEdgeDataEventArgs : EventArgs
    {
        public NewEdgeDataEventArgs(JObject dataJson, List<string> changes)
        {
            DataJson = dataJson;
            Changes = changes ?? new List<string>();
        }

        /// <summary>An edge device sent one parsed record (an ADC edge's port values).</summary>
        public NewEdgeDataEventArgs(ObdenixEdgeData data) : this(null, null)
        {
            Data = data;
        }

        public JObject DataJson { get; }

        /// <summary>The parsed record, when the device sent one; null for raw messages.</summary>
        public ObdenixEdgeData Data { get; }

        public List<string> Changes { get; }
    }
}
