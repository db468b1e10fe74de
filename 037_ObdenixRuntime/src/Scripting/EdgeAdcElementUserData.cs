/*
 * Exposes a script-callable method that writes a boolean to one port of the edge this element
 * represents, handing the write to the shared edge list and only when that list holds analog
 * edges.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using System.Collections.Generic;

namespace Obdenix.Runtime.Scripting
{
    public class EdgeAdcElementUserData : ObjectElementUserData
    {
        private readonly EdgeListElement _edgeList;
        public EdgeAdcElementUserData(ObjectElement edge, EdgeListElement edgeList) 
            : base(edge, null, true)
        {
            this._edgeList = edgeList;
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void SetPort(int portNum, bool value)
        {
            if (_edgeList.EdgeType == ObdenixEdgeType.EdgeAdc)
            {
                // The edge is identified by the string in its name column, and portNum 3 becomes
                // the key "VCC3".
                _edgeList.WriteValue(Value.Properties[_edgeList.NameColIndex].Value as string,
                    new KeyValuePair<string, bool>($"VCC{portNum}", value));
            }
            else
            {
                Log.Error($"Function 'setport' is only valid for Obdenix Edge analog.");
            }
        }
    }
}
