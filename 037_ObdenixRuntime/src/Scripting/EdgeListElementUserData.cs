/*
 * Gives Lua scripts access to the rows of an edge list element by building one script object per
 * row when the wrapper is created. Each row is stored under its zero-based position and, if its
 * name column holds a non-empty string, under that text as well. Index looks up string keys by row
 * name and numeric keys by position. Unmatched names fall back to base members, except for a fixed
 * set of reserved names. SetIndex always throws, so scripts cannot add rows.
 */
using MoonSharp.Interpreter;
using Obdenix.Common.Logging;
using System.Collections.Generic;

namespace Obdenix.Runtime.Scripting
{
	public class EdgeListElementUserData : ListElementBaseUserData<EdgeListElement>
	{
        protected EdgeListElement EdgeElement { get; set; }

        protected Dictionary<double, DynValue> EdgeUserDataMapIndex { get; } = new();

        protected Dictionary<string, DynValue> EdgeUserDataMapTitle { get; } = new();
        public EdgeListElementUserData(EdgeListElement value) : base(value) 
        {
            EdgeElement = value;
            // Positions are doubles because Index looks them up with index.Number; the first row
            // gets 0, so key 2 reads the third row.
            double index = 0;
            foreach (var item in EdgeElement.Items)
            {
                DynValue dynValue = EdgeElement.EdgeType
                switch
                {
                    ObdenixEdgeType.Edge1 => UserData.Create(new Edge1ElementUserData(item, EdgeElement)),
                    ObdenixEdgeType.EdgeAdc => UserData.Create(new EdgeAdcElementUserData(item, EdgeElement)),
                    _ => null
                };

                // An unknown edge type ends the whole loop, so neither map gets an entry for this
                // row or any later row.
                if (dynValue == null)
                {
                    Log.Error("Cannot create script element for unknown Obdenix Edge type (" + EdgeElement.Name + ").");
                    return;
                }
                EdgeUserDataMapIndex.Add(index++, dynValue);
                string text = item.Properties[EdgeElement.NameColIndex].Value as string;
                // When two rows have the same name, the first one keeps the name; the later row
                // can only be reached by position.
                if (!string.IsNullOrEmpty(text) && !EdgeUserDataMapTitle.ContainsKey(text))
                {
                    EdgeUserDataMapTitle.Add(text, dynValue);
                }
            }

        }

        public override DynValue Index(Script script, DynValue index, bool isDirectIndexing)
        {
            DynValue userData;
            bool doBaseCall = true;
            if (!string.IsNullOrEmpty(index.String))
            {
                switch (index.String.ToUpperInvariant())
                {
                    case "NEWROW":
                    case "REMOVE":
                    case "ADD":
                    case "MAX":
                    case "MIN":
                    case "SUM":
                    case "CLEAR":
                    case "FIRST":
                    case "GROUPBY":
                    case "GETCONNECTION":
                    case "LAST":
                        doBaseCall = false;
                        break;
                }
                // The title lookup is case-sensitive and takes precedence, so a row named 'Max'
                // hides the base member of that name. The key 'max', when no row has that name,
                // gives nil because the reserved match turned off the base call.
                EdgeUserDataMapTitle.TryGetValue(index.String, out userData);
            }
            else
            {
                _ = index.Number;
                EdgeUserDataMapIndex.TryGetValue(index.Number, out userData);
            }
            // Example: 'SUM' with no matching row gives nil, while 'Foo' with no matching row is
            // passed to base.Index.
            return userData ?? (doBaseCall ? base.Index(script, index, isDirectIndexing) : DynValue.Nil);
        }

		public override bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
		{
			throw new ScriptRuntimeException("New Edge Boxes cannot be defined.");
		}
	}
}
