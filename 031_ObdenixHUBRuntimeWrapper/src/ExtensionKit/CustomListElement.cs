/*
 * Binds a reloadable list element to a custom list supplied by an extension. XML loading fills the
 * extension ID, list ID, parameter and properties. Setup resolves the extension and its list,
 * builds the CustomListData and calls the extension's setup. Reload fetches items and turns each
 * one into typed number, boolean or string elements according to the column definitions. Reload,
 * cleanup and ExecuteFunction use the CustomList and Definition set during setup, so setup must
 * succeed first. The parameter and property values are evaluated again on every setup, reload and
 * function call, and pushed items enter through Add.
 */
using Obdenix.ExtensionKit.Hosting;
using Obdenix.ExtensionKit;
using Obdenix.HUB.RuntimeWrapper.Core;
using Obdenix.Runtime;
using System.Collections.Specialized;
using System.Xml.Linq;
using CustomListDefinition = Obdenix.ExtensionKit.CustomListDefinition;
using CustomListDataServicePushInfo = Obdenix.ExtensionKit.CustomListDataServicePushInfo;

namespace Obdenix.HUB.RuntimeWrapper.ExtensionKit;

internal class CustomListElement : ReloadableListElement
{
    #region Properties

    /// <summary>
    /// Read from the ExtensionID attribute; Validate rejects it when blank.
    /// </summary>
    public string ExtensionID { get; protected set; }

    public string CustomListID { get; protected set; }

    /// <summary>
    /// Null when the Parameter element is missing or empty. Text containing "#[" is passed to the
    /// script evaluator before each use.
    /// </summary>
    public string Parameter { get; protected set; }

    /// <summary>
    /// Never null after LoadDataFromXml, which substitutes an empty collection.
    /// </summary>
    public PropertyCollection Properties { get; protected set; }

    #endregion

    #region Runtime properties
    /// <summary>
    /// Null until SetupOverrideAsync has resolved it from the extension.
    /// </summary>
    public CustomListProxy CustomList { get; protected set; }

    public CustomListDefinition Definition { get; protected set; }

    /// <summary>
    /// Built during setup and passed to both SetupAsync and CleanupAsync; reload and function calls
    /// build their own fresh instances.
    /// </summary>
    public Obdenix.ExtensionKit.CustomListData Data { get; protected set; }
    #endregion

    /// <summary>
    /// Throws InvalidOperationException if the extension, the custom list or the list definition
    /// cannot be found, so a failed setup leaves no partly configured list behind the extension
    /// call.
    /// </summary>
    protected override async Task SetupOverrideAsync()
    {
        var extension = RuntimeApplicationData.ExtensionManager.GetExtension(ExtensionID);
        if (extension is null)
        {
            throw new InvalidOperationException("Extension with ID '" + ExtensionID + "' is not avialable.");
        }
        CustomList = extension.GetCustomList(CustomListID);
        if (CustomList is null)
        {
            throw new InvalidOperationException($"Custom list with ID '{CustomListID}' is not available for extension with ID '{ExtensionID}'.");
        }
        Definition = CustomList.Definition;
        if (Definition is null)
        {
            throw new InvalidOperationException($"Unable to retrieve definition of custom list with ID '{CustomListID}' for extension with ID '{ExtensionID}'.");
        }

        // For an element named Orders of this exact type, baseID is "CustomListElement_Orders" and
        // the parameter script ID becomes "CustomListElement_Orders_parameter".
        var baseID = this.GetType().Name + "_" + this.Name;
        // Only text with the "#[" marker goes through the evaluator; plain text and null are
        // passed on unchanged.
        var parameter = Parameter?.Contains("#[") is true ? ScriptHelper.EvalText(baseID + "_parameter", Parameter, true) : Parameter;
        this.Data = new Obdenix.ExtensionKit.CustomListData
        {
            ListName = this.Name,
            Parameter = parameter,
            Properties = this.Properties.ToEvaluatedPropertyCollection(this.Definition?.PropertyInputDefaults, baseID),
        };

        // Dynamic function definitions are fetched with the same data and replace the definition's
        // function list before the extension's own setup runs.
        if (this.Definition.SupportsDynamicFunctions)
        {
            Obdenix.ExtensionKit.CustomListFunctionDefinitionCollection? functions = await this.CustomList.GetDynamicFunctionsAsync(this.Data);
            this.Definition.Functions.Refresh(functions);
        }

        await this.CustomList.SetupAsync(this.Data);

        await base.SetupOverrideAsync();
    }

    /// <summary>
    /// Uses the same Data instance that setup passed to the extension, then runs the base cleanup.
    /// </summary>
    protected override async Task CleanupOverrideAsync()
    {
        await this.CustomList.CleanupAsync(this.Data);

        await base.CleanupOverrideAsync();
    }

    /// <summary>
    /// Checks the extension ID and requires at least one column, with every column having both a
    /// Name and an ElementName.
    /// </summary>
    protected override void Validate()
    {
        if (this.ExtensionID.IsNullOrWhiteSpace())
        {
            throw new InvalidOperationException("No valid type ID defined for the custom data source.");
        }

        if (this.Columns.Count == 0)
        {
            throw new InvalidOperationException("No columns are defined for the custom data source.");
        }

        if (this.Columns.Any(c => c.Name.IsNullOrWhiteSpace() || c.ElementName.IsNullOrWhiteSpace()))
        {
            throw new InvalidOperationException("At least one columns is not valid for the custom data source.");
        }
    }

    /// <summary>
    /// Evaluates the parameter with the asynchronous evaluator, then fetches items from the
    /// extension. A null result throws instead of clearing the current items.
    /// </summary>
    protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = default(Guid?))
    {
        string baseID = this.GetType().Name + "_" + this.Name;
        var parameter = Parameter?.Contains("#[") is true ? await ScriptHelper.EvalTextAsync(baseID + "_parameter", Parameter, true).ConfigureAwait(false) : Parameter;
        var data = new Obdenix.ExtensionKit.CustomListData
        {
            ListName = this.Name,
            Parameter = parameter,
            Properties = this.Properties.ToEvaluatedPropertyCollection(this.Definition?.PropertyInputDefaults, baseID),
        };
        Obdenix.ExtensionKit.CustomListObjectElementCollection? listItems = await CustomList.GetItemsAsync(data);

        if (listItems is null)
        {
            throw new InvalidOperationException($"Unable to load items for custom list with ID '{CustomListID}' of extension with ID '{ExtensionID}'.");
        }

        // Replaces Items as a whole, so any items added earlier by pushes are dropped.
        this.Items = this.CreateItemsFrom(listItems);

        return true;
    }

    /// <summary>
    /// Converts each extension item into an ObjectElement with one typed element for each column
    /// found in it. A column with no matching key is left out of that item rather than filled with
    /// a default.
    /// </summary>
    protected ObjectElementCollection CreateItemsFrom(Obdenix.ExtensionKit.CustomListObjectElementCollection customListItems)
    {
        var result = new ObjectElementCollection();
        // Maps a column name to the item key whose valid-name conversion matched it. Once a match
        // is found, later items reuse it, so the key search does not run again for that column.
        var columnsByNameAndObjectName = new NameValueCollection();
        foreach (var listItem in customListItems)
        {
            // An exception on one item is logged and that item skipped; the other items are still
            // converted.
            try
            {
                var item = new ObjectElement();
                foreach (var column in Columns)
                {
                    // Null columns and columns without a name are skipped.
                    if (column != null && column.Name.IsNotNullOrWhiteSpace())
                    {
                        if (listItem.TryGetValue(column.Name, out object value))
                        {
                            // Prio 1: check item value with same name as column name
                            item.Add(CreateItemProperty(column, value));
                        }
                        else
                        {
                            // otherwise check item value whose key converted to a valid name matches the column name
                            var alternateItemValueKey = columnsByNameAndObjectName[column.Name];
                            // No cached match yet: scan this item's keys, and cache the first one
                            // that converts to the column name.
                            if (alternateItemValueKey is null)
                            {
                                foreach (var itemValueKey in listItem.Keys)
                                {
                                    if (ConvertHelper.ConvertToValidName(itemValueKey) == column.Name)
                                    {
                                        columnsByNameAndObjectName.Add(column.Name, alternateItemValueKey = itemValueKey);
                                        break;
                                    }
                                }
                            }
                            if (alternateItemValueKey != null && listItem.TryGetValue(alternateItemValueKey, out value))
                            {
                                item.Add(CreateItemProperty(column, value));
                            }
                        }
                    }
                }
                result.Add(item);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("Create items for extension '" + Name + "' failed.", ex);
            }
        }

        return result;
    }

    /// <summary>
    /// Coerces a raw value to the column's type. For Number, null becomes 0.0 and text such as "42"
    /// becomes 42.0, while text that does not parse, such as "abc", stays a string. For Boolean,
    /// null becomes false and "True" becomes true, while "yes" stays a string. Any other column
    /// type produces a string element, with null becoming "".
    /// </summary>
    private DataElement CreateItemProperty(ListElementColumn column, object value)
    {
        switch (column.DataType)
        {
            case ListElementColumnDataType.Number:
                if (value is null)
                {
                    value = 0.0;
                }
                else if (!(value is double) && double.TryParse(value.ToString(), out double x))
                {
                    value = x;
                }
                return new NumberElement
                {
                    Name = column.Name,
                    Value = value,
                };
            case ListElementColumnDataType.Boolean:
                if (value is null)
                {
                    value = false;
                }
                else if (!(value is bool) && bool.TryParse(value.ToString(), out bool x))
                {
                    value = x;
                }
                return new BooleanElement
                {
                    Name = column.Name,
                    Value = value,
                };
            default:
                if (value is null)
                {
                    value = "";
                }
                else if (!(value is string))
                {
                    value = value.ToString();
                }
                return new StringElement
                {
                    Name = column.Name,
                    Value = value,
                };
        }
    }

    /// <summary>
    /// Appends the converted items to the existing Items without reloading; a null or empty
    /// collection is ignored. ExtensionPushManager calls this for Add pushes.
    /// </summary>
    public void Add(Obdenix.ExtensionKit.CustomListObjectElementCollection customListItems)
    {
        if (customListItems is not null && customListItems.Count > 0)
        {
            foreach (var item in CreateItemsFrom(customListItems))
            {
                this.Items.Add(item);
            }
        }
    }

    /// <summary>
    /// Reads the ExtensionID and CustomListID attributes and the Properties and Parameter child
    /// elements, matching local names case-sensitively.
    /// </summary>
    public override void LoadDataFromXml(XElement element)
    {
        base.LoadDataFromXml(element);

        this.ExtensionID = element.AttributeValueOrDefault("ExtensionID");
        this.CustomListID = element.AttributeValueOrDefault("CustomListID");

        // If Properties or Parameter appears more than once, the last one read wins.
        foreach (var subElement in element.Elements())
        {
            if (subElement.Name.LocalName.Equals("Properties", StringComparison.Ordinal))
            {
                this.Properties = PropertyCollection.FromXml(subElement);
            }
            else if (subElement.Name.LocalName.Equals("Parameter", StringComparison.Ordinal))
            {
                this.Parameter = subElement?.Value;
            }
        }

        if (this.Properties is null)
        {
            this.Properties = new PropertyCollection();
        }

        if (this.Parameter.IsNullOrEmpty())
        {
            this.Parameter = null;
        }
    }

    /// <summary>
    /// Passes "CustomList" to the generic helper as the element name to expect.
    /// </summary>
    public static CustomListElement FromXml(XElement element)
    {
        return FromXml<CustomListElement>(new CustomListElement(), element, "CustomList");
    }

    /// <summary>
    /// Calls an extension function and waits for it synchronously. It checks the name, copies the
    /// allowed parameters into the context, rebuilds the list data, and returns the converted
    /// result values.
    /// </summary>
    public IReadOnlyList<object> ExecuteFunction(string functionName, IList<object> parameters)
    {
        if (functionName.IsNullOrWhiteSpace())
        {
            throw new MessageException($"Function name not defined for custom list with ID '{this.CustomListID}' of extension with ID '{this.ExtensionID}'.");
        }

        var context = new Obdenix.ExtensionKit.CustomListExecuteParameterContext
        {
            FunctionName = functionName,
            ListName = this.Name,
        };

        if (parameters is not null && parameters.Count > 0)
        {
            foreach (var p in parameters)
            {
                // Accepts null, strings, primitive types such as int or double, single custom list
                // items and item collections. Any other value, such as a decimal or a DateTime,
                // aborts the whole call before the extension is invoked.
                if (p is null || p is string || p?.GetType().IsPrimitive is true || p is Obdenix.ExtensionKit.CustomListObjectElement || p is Obdenix.ExtensionKit.CustomListObjectElementCollection)
                {
                    context.AddValue(p);
                }
                else
                {
                    throw new MessageException("Only primitive data types, tables and lists are allowed as parameter types.");
                }
            }
        }

        string baseID = this.GetType().Name + "_" + this.Name;
        var parameter = Parameter?.Contains("#[") is true ? ScriptHelper.EvalText(baseID + "_parameter", Parameter, true) : Parameter;
        var data = new Obdenix.ExtensionKit.CustomListData
        {
            ListName = this.Name,
            Parameter = parameter,
            Properties = this.Properties.ToEvaluatedPropertyCollection(this.Definition?.PropertyInputDefaults, baseID),
        };

        var task = this.CustomList.ExecuteFunctionAsync(data, context);
        // Blocks the calling thread for up to 10000 ms. On timeout the extension task keeps
        // running, because no cancellation is passed to it. A faulted task surfaces through Wait
        // as an AggregateException.
        if (!task.Wait(10000))
        {
            throw new TimeoutException($"Timeout while executing function '{functionName}' for custom list with ID '{this.CustomListID}' of extension with ID '{this.ExtensionID}'.");
        }
        var returnContext = task.Result;

        // A null return context gives an empty array and a warning instead of an exception.
        if (returnContext is null)
        {
            Serilog.Log.Warning($"The function '{functionName}' for the custom list with ID '{this.CustomListID}' of the extension with ID '{this.ExtensionID}' should always return a return context.");
            return Array.Empty<object>();
        }

        var results = returnContext.Values.GetConvertedValues();

        // The reload is started without being awaited, so results come back before the list is
        // refreshed and reload errors are not seen by this caller.
        if (returnContext.ReloadAfterExecution)
        {
            _ = this.ReloadAsync();
        }

        return results;
    }
}
