/*
 * Carries the state of one run of a named list element: a new identifier per instance, the
 * parameters, the produced items and columns, and flags for item-only runs and edit mode.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime;

public class QueryListElementExecutionContext
{
    public string ID { get; }
    public string Name { get; }
    public Dictionary<string, object> Parameters { get; protected set; }
    public bool GetOnlyItems { get; set; }
    public bool EditMode { get; set; }
    public ObjectElementCollection Items { get; set; }
    public ListElementColumnCollection Columns { get; set; }

    public QueryListElementExecutionContext(string name, Dictionary<string, object> parameters = null)
    {
        ID = Guid.NewGuid().ToString("N");
        Name = name;
        // A null dictionary is replaced by an empty one here and in SetParameters, so Parameters
        // is not null after either call.
        Parameters = parameters ?? new Dictionary<string, object>();
        Items = new ObjectElementCollection();
        Columns = new ListElementColumnCollection();
    }

    public void SetParameters(Dictionary<string, object> parameters)
    {
        Parameters = parameters ?? new Dictionary<string, object>();
    }

    public void CheckEditMode()
    {
        // Throws instead of returning a flag, so an edit-only step can be guarded with a single
        // call.
        if (!EditMode)
        {
            throw new InvalidOperationException($"Dataflow element '{Name}' is not in edit mode.");
        }
    }
}
