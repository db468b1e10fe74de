/*
 * Holds a list of row objects described by a column collection, and reports changes to the running
 * application. Change detection compares a hash of the current items with the last stored hash.
 * Both the Changed event of the items and the Update methods refresh that stored hash, raise
 * notifications, and start flows tied to the list. Items and Value point to the same collection
 * after construction and after a detected change. The class also writes the rows as CSV,
 * deep-copies itself, and reads its columns from XML.
 */
using System.Text;
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class ListElement : DataElement<ObjectElementCollection>, IListElement
{
  private ObjectElementCollection? _items;
  /// <summary>
  /// Starts at -1, so the first hash comparison reports a change unless the computed hash happens
  /// to be -1.
  /// </summary>
  private int _lastItemsHash;

  public ListElementColumnCollection Columns { get; set; }

  /// <summary>
  /// The items of this list.
  /// </summary>
  public ObjectElementCollection? Items
  {
    get => _items;
    set
    {
      // Carries the TriggerChangedEvent setting of the old collection over to the new one; if
      // there was no old collection, the new one keeps its own setting.
      bool? triggerChangedEvent = null;
      if (_items != null) {
        _items.Changed -= OnItemsChanged;
        triggerChangedEvent = _items.TriggerChangedEvent;
      }

      _items = value;
      if (_items != null) {
        _items.Changed += OnItemsChanged;
        if (triggerChangedEvent != null) {
          _items.TriggerChangedEvent = triggerChangedEvent.Value;
        }
      }
    }
  }
  private void OnItemsChanged(object? sender, EventArgs e)
  {
    // If the access check for data and conditional formatting fails, the handler returns quietly
    // without updating the stored hash or starting flows.
    if (!RuntimeApplication.Current.CheckAccess(abort: false, log: false, flags: [RA.Data, RA.ConditionalFormatting]))
      return;

    var hasDataChanged = HasDataChanged(out var itemsHash);
    // The hash is stored even when nothing changed, so the next event compares against the latest
    // state.
    _lastItemsHash = itemsHash;

    if (hasDataChanged) {
      RuntimeApplication.Current.Data.ReportChangesFor(Name, true, false);
      RuntimeApplication.Current.Data.ReloadQueryListElementsDependingOn(Name);

      //Apply ConditionalFormattingRules
      RuntimeApplication.Current.ApplyRulesByChangedDatasourceForConditionalFormattingAction(Name);
    }

    // Flows are started on every Changed event that passes the access check, and they receive
    // whether the data actually changed.
    RuntimeApplication.Current.FlowManager.StartFlowsTriggeredByList(this, hasDataChanged);
  }

  public ObjectElement this[int index] => Items[index];

  /// <summary>
  /// Creates a CSV string out of the data.
  ///
  /// Each value is delimited with a comma.
  /// Each row is delimited with a new line character, except for the last row.
  /// </summary>
  public virtual string CreateCsv()
  {
    var builder = new StringBuilder();

    // The header row is always followed by a line break, even with no items; rows are separated by
    // line breaks with none after the last. For example, columns A,B and one row (1, "x,y") give
    // A,B, a newline, then 1,"x,y".
    var columnCount = Columns.Count;
    var itemCount = Items!.Count;

    for (var i = 0; i < columnCount; i++) {
      var valName = Columns[i].Name;
      if (i != columnCount - 1) {
        valName = valName + ",";
      }

      builder.Append(valName);
    }

    builder.AppendLine();

    for (var i = 0; i < itemCount; i++) {
      var item = Items[i];

      for (var j = 0; j < columnCount; j++) {
        var col = Columns[j];
        object? val = EscapeCsvValue(item[col.Name].Value);

        if (j != columnCount - 1) {
          val = val + ",";
        }

        builder.Append(val);
      }

      if (i != itemCount - 1) {
        builder.AppendLine();
      }
    }

    return builder.ToString();
  }

  private static string EscapeCsvValue(object? value)
  {
    // A null value becomes an empty field. A value is quoted only if it contains a comma, quote,
    // CR or LF, and inner quotes are doubled, so a"b becomes "a""b".
    var text = value?.ToString() ?? string.Empty;
    if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) {
      return text;
    }
    return "\"" + text.Replace("\"", "\"\"") + "\"";
  }

  public ListElement()
  {
    Items = [];
    Value = Items;
    _lastItemsHash = -1;
    Columns = [];
  }

  private bool ValidateItemsConstraints(ObjectElement item)
  {
    foreach (var column in Columns) {
      // Columns missing from the item's properties are skipped, so only properties that are
      // present are checked against their column constraint.
      if (item.Properties[column.Name] is { } property && !ValidateConstrains(property.Value, column.Constraint)) {
        return false;
      }
    }
    return true;
  }

  public void Add(ObjectElement item)
  {
    // An item that fails a constraint is dropped without an error; Insert adds items without this
    // check.
    if (ValidateItemsConstraints(item)) {
      Items.Add(item);
    }
  }

  public void Insert(int idx, ObjectElement item)
  {
    Items.Insert(idx, item);
  }

  public void Clear()
  {
    Items.Clear();
  }

  public virtual void RemoveAt(int index)
  {
    Items.RemoveAt(index);
  }

  public virtual void Remove(ObjectElement item)
  {
    Items.Remove(item);
  }

  public virtual void Update(DataElementPropertyChangedEventArgs e)
  {
    Update(e, null);
  }

  public virtual void Update(Guid? flowID)
  {
    Update(null, flowID);
  }

  public virtual void Update(DataElementPropertyChangedEventArgs? e = null, Guid? flowID = null)
  {
    // When the data changed, Value is pointed at Items; otherwise Items is reset from Value, and a
    // Value that is not an ObjectElementCollection leaves Items null.
    var hasDataChanged = HasDataChanged(out var itemsHash);

    if (hasDataChanged) {
      Value = Items;
    }
    else {
      Items = Value as ObjectElementCollection;
    }

    _lastItemsHash = itemsHash;

    // With event args, the change flag and the refresh-script setting are written into them before
    // they are raised.
    if (e != null) {
      e.HasChanges = hasDataChanged;
      e.TriggerRefreshScript = TriggerRefreshScriptOnLoad;
      RaisePropertyChanged(e);
    }
    else {
      RaisePropertyChanged(Name, hasDataChanged);
    }

    TriggerFlow(flowID, hasDataChanged);
  }

  public virtual bool HasDataChanged(out int itemsHash)
  {
    itemsHash = Items!.CalculateItemsHash();
    return _lastItemsHash != itemsHash;
  }

  public virtual ObjectElement Create()
  {
    return Columns.CreateObjectElement();
  }

  public override DataElement Copy()
  {
    // The copy starts with fresh Columns and Items from the constructor and a stored hash of -1;
    // items are copied through their own Copy method.
    var copy = new ListElement
    {
      Name = Name
    };

    if (Columns != null) {
      foreach (var col in Columns) {
        copy.Columns.Add(new ListElementColumn
        {
          Name = col.Name,
          ElementName = col.ElementName,
          DataType = col.DataType,
          Constraint = col.Constraint,
        });
      }
    }

    if (Items != null) {
      foreach (var item in Items.OfType<ObjectElement>()) {
        copy.Items.Add(item.Copy() as ObjectElement);
      }
    }

    if (Events != null) {
      copy.Events ??= [];
      foreach (var evt in Events) {
        copy.Events.Add(new Event
        {
          Name = evt.Name,
          Script = evt.Script,
        });
      }
    }

    return copy;
  }

  protected override async Task SetupOverrideAsync()
  {
    await base.SetupOverrideAsync().ConfigureAwait(false);
  }

  protected override async Task CleanupOverrideAsync()
  {
    await base.CleanupOverrideAsync().ConfigureAwait(false);
  }

  public void TriggerFlow(Guid? flowID, bool dataChanged)
  {
    if (FlowManager.Current is { } flowManager) {
      // A null flowID starts the triggered flows only. Guid.Empty does nothing at all. Any other
      // id starts the triggered flows and then continues that flow.
      if (flowID == null || flowID != Guid.Empty) {
        flowManager.StartFlowsTriggeredByList(this, dataChanged);
      }
      if (flowID != null && flowID != Guid.Empty) {
        flowManager.ContinueFlow(flowID.Value, dataChanged);
      }
    }
  }

  public override void LoadDataFromXml(XElement element)
  {
    base.LoadDataFromXml(element);

    foreach (var child in element.Elements()) {
      // Each Columns child replaces the whole collection, so when there are several, the last one
      // wins.
      if (child.Name.LocalName.Equals("Columns", StringComparison.InvariantCulture)) {
        Columns = ListElementColumnCollection.FromXml(child)!;
      }
    }
  }
}
