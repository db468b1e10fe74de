/*
 * Holds the runtime state for running a query-list element and the extra data sources the element
 * can read. The execution context gets a new ID, a name, a parameter dictionary and empty item and
 * column collections. CheckEditMode blocks operations unless EditMode was set. An extra source is
 * a single source name that fails validation when blank, and its collection clones each element
 * into a new collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using ActiproSoftware.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.BuildingBlocks;
using Obdenix.Common;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;
using Obdenix.Localization;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels;

internal class QueryListElementExecutionContext
{
    public string ID { get; }
    public string Name { get; }
    public Dictionary<string, object> Parameters { get; protected set; }

    /// <summary>
    /// Should get only items as QueryResult (no message like success, runtime etc.)
    /// </summary>
    public bool GetOnlyItems { get; set; }

    /// <summary>
    /// Set true if query is in edit mode (called from dialog)
    /// </summary>
    public bool EditMode { get; set; }

    public ObjectElementInfoCollection Items { get; set; }

    public ListElementColumnInfoCollection Columns { get; set; }


    public QueryListElementExecutionContext(string name, Dictionary<string, object> parameters = null)
    {
        // The "N" format gives 32 hex digits without hyphens, and each context gets a new one.
        ID = Guid.NewGuid().ToString("N");
        Name = name;
        // Null becomes an empty dictionary, both here and in SetParameters, so Parameters is not
        // null after either call.
        Parameters = parameters ?? new Dictionary<string, object>();
        Items = new ObjectElementInfoCollection();
        Columns = new ListElementColumnInfoCollection();
    }


    /// <summary>
    /// Sets parameters for the execute function
    /// Reset if null
    /// </summary>
    public void SetParameters(Dictionary<string, object> parameters)
    {
        Parameters = parameters ?? new Dictionary<string, object>();
    }

    /// <summary>
    /// throws exception if not in edit mode
    /// </summary>
    public void CheckEditMode()
    {
        if (!EditMode)
        {
            // The element's Name is included in the message so the caller can tell which element
            // failed.
            throw new InvalidOperationException("Dataflow element '" + Name + "' is not in edit mode.");
        }
    }
}

internal class QueryListElementExtraSourceInfo : InfoObject
{
    private string _source;

    public string Source
    {
        get => _source;
        set => SetProperty(value, ref _source);
    }

    protected override object CloneOverride()
    {
        // The copy is built and filled in one step, with Source set in the object initializer.
        return new QueryListElementExtraSourceInfo
        {
            Source = Source
        };
    }


    public override void Validate(ValidationResultCollection messages)
    {
        // A null, empty or whitespace-only Source adds one error. Nothing else is checked.
        if (Source.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue(
                "QueryListElementExtraSourceInfo_SourceIsNotValidAsExtraSource_"));
        }
    }
}

internal class QueryListElementExtraSourceInfoCollection : InfoObjectCollection<QueryListElementExtraSourceInfo>
{
    protected override object CloneOverride()
    {
        var clone = new QueryListElementExtraSourceInfoCollection();

        foreach (var extraSource in this)
        {
            // Each element is cloned before it is added. The as cast yields null if Clone returns
            // a different type.
            clone.Add(extraSource.Clone() as QueryListElementExtraSourceInfo);
        }

        return clone;
    }
}
