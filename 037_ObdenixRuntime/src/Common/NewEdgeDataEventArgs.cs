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

        public JObject DataJson { get; }

        public List<string> Changes { get; }
    }
}
