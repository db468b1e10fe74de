/*
 * Binds a runtime list to a custom list that an extension supplies, and turns the extension's rows
 * into typed runtime list items. LoadDataFromXml reads the extension ID, list ID, optional
 * parameter and properties. SetupOverrideAsync then resolves the extension, its list proxy and its
 * definition, and calls the proxy's setup. Reload, cleanup and function calls all go through
 * CustomList, so setup has to run first. Reloads and function calls each build a new
 * CustomListData whose parameter goes through the script evaluator when it contains "#[". Rows
 * become ObjectElements matched to columns by name, with each value converted to the column's data
 * type.
 */
using Obdenix.Common.Logging;
using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents lists of data provided by custom extensions.
    /// </summary>
    internal class CustomListElement : ReloadableListElement
    {
        /// <summary>
        /// Gets the ID of the extension that provides the custom list.
        /// </summary>
        public string ExtensionID { get; protected set; }

        /// <summary>
        /// Gets the ID of the custom list that is used for this runtime list.
        /// </summary>
        public string CustomListID { get; protected set; }

        /// <summary>
        /// Gets optionally paremeter.
        /// </summary>
        public string Parameter { get; protected set; }

        /// <summary>
        /// Gets the properties for the list.
        /// </summary>
        public PropertyCollection Properties { get; protected set; }


        /// <summary>
        /// Proxy returned by the extension; it stays null until SetupOverrideAsync succeeds.
        /// </summary>
        public CustomListProxy CustomList { get; protected set; }

        /// <summary>
        /// Taken from the proxy during setup; when dynamic functions are supported, its function
        /// set is refreshed there.
        /// </summary>
        public CustomListDefinition Definition { get; protected set; }

        /// <summary>
        /// Built once during setup and passed again to CleanupAsync, so cleanup receives the same
        /// parameter and properties that setup used.
        /// </summary>
        public CustomListData Data { get; protected set; }


        /// <summary>
        /// Each lookup throws InvalidOperationException when it yields null. In that case the
        /// proxy's setup and the base setup are never reached.
        /// </summary>
        protected override async Task SetupOverrideAsync()
        {
            var extension = RuntimePage.Current.ExtensionManager.GetExtension(ExtensionID);
            if (extension == null)
            {
                throw new InvalidOperationException($"Extension with ID '{ExtensionID}' is not avialable.");
            }


            CustomList = extension.GetCustomList(CustomListID);
            if (CustomList == null)
            {
                throw new InvalidOperationException($"Custom list with ID '{CustomListID}' is not available for extension with ID '{ExtensionID}'.");
            }


            Definition = CustomList.Definition;
            if (Definition == null)
            {
                throw new InvalidOperationException($"Unable to retrieve definition of custom list with ID '{CustomListID}' for extension with ID '{ExtensionID}'.");
            }

            // For example, a list named "Orders" gives "CustomListElement_Orders", which prefixes
            // the script IDs used for evaluating the parameter and properties.
            var baseID = GetType().Name + "_" + Name;

            string param;

            // Only a parameter that contains "#[" is evaluated as script text; a null or plain
            // parameter is used unchanged.
            if (Parameter?.Contains("#[") ?? false)
            {
                param = ScriptHelper.EvalText(id: baseID + "_parameter", Parameter, returnTextOnError: true);
            }
            else
            {
                param = Parameter;
            }


            Data = new CustomListData
            {
                ListName = Name,
                Parameter = param,
                Properties = Properties.ToEvaluatedPropertyCollection(Definition?.PropertyInputDefaults, baseID),
            };


            // Dynamic functions are fetched with the same data that setup uses and merged into the
            // definition before the proxy's SetupAsync runs.
            if (Definition.SupportsDynamicFunctions)
            {
                var dynamicFunctions = await CustomList.GetDynamicFunctionsAsync(Data);

                Definition.Functions.Refresh(dynamicFunctions);
            }


            await CustomList.SetupAsync(Data);

            // The base setup runs only after the proxy has been set up.
            await base.SetupOverrideAsync();
        }

        protected override async Task CleanupOverrideAsync()
        {
            await CustomList.CleanupAsync(Data);

            await base.CleanupOverrideAsync();
        }


        /// <summary>
        /// Requires an extension ID, at least one column, and a Name and ElementName on every
        /// column; otherwise it throws InvalidOperationException.
        /// </summary>
        protected override void Validate()
        {
            if (ExtensionID.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException("No valid type ID defined for the custom data source.");
            }

            if (Columns.Count == 0)
            {
                throw new InvalidOperationException("No columns are defined for the custom data source.");
            }

            if (Columns.Any(c => c.Name.IsNullOrWhiteSpace() ||
                                 c.ElementName.IsNullOrWhiteSpace()))
            {
                throw new InvalidOperationException("At least one columns is not valid for the custom data source.");
            }
        }


        /// <summary>
        /// Builds new data on every call, so script-driven parameters and properties are
        /// re-evaluated on each reload. A null item result throws instead of clearing the list, and
        /// success returns true.
        /// </summary>
        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            var baseID = GetType().Name + "_" + Name;

            string param;

            if (Parameter?.Contains("#[") ?? false)
            {
                param = await ScriptHelper.EvalTextAsync(id: baseID + "_parameter", Parameter, returnTextOnError: true).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                param = Parameter;
            }


            var data = new CustomListData
            {
                ListName = Name,
                Parameter = param,
                Properties = Properties.ToEvaluatedPropertyCollection(Definition?.PropertyInputDefaults, baseID),
            };


            var items = await CustomList.GetItemsAsync(data);
            if (items == null)
            {
                throw new InvalidOperationException($"Unable to load items for custom list with ID '{CustomListID}' of extension with ID '{ExtensionID}'.");
            }

            // Replaces the whole item collection instead of merging into it.
            Items = CreateItemsFrom(items);

            return true;
        }


        /// <summary>
        /// Builds one ObjectElement per row, holding a property for each column whose key is found.
        /// A row that throws is logged and skipped, and the remaining rows are still added.
        /// </summary>
        protected ObjectElementCollection CreateItemsFrom(CustomListObjectElementCollection customListItems)
        {
            var elements = new ObjectElementCollection();

            // Maps a column name to the raw row key found for it; it lives only for this call and
            // is shared across all its rows.
            var namesCache = new NameValueCollection();

            foreach (var customListItem in customListItems)
            {
                try
                {
                    var element = new ObjectElement();

                    foreach (var column in Columns)
                    {
                        if (column != null && column.Name.IsNotNullOrWhiteSpace())
                        {
                            object value;
                            // An exact key match is tried first.
                            if (customListItem.TryGetValue(column.Name, out value))
                            {
                                element.Add(CreateItemProperty(column, value));
                            }
                            else
                            {
                                // the column name may be a converted form of the original key,
                                // so the matching key is searched once and cached
                                var key = namesCache[column.Name];
                                // Row keys are scanned only when the cache has no entry. A key K
                                // matches when ConvertHelper.ConvertToValidName(K) equals the
                                // column name, and the first match is cached for later rows. If
                                // nothing matches, nothing is cached, the next row scans again,
                                // and the column is left out of this element.
                                if (key == null)
                                {
                                    foreach (var k in customListItem.Keys)
                                    {
                                        if (ConvertHelper.ConvertToValidName(k) == column.Name)
                                        {
                                            namesCache.Add(column.Name, key = k);
                                            break;
                                        }
                                    }
                                }

                                if (key != null && customListItem.TryGetValue(key, out value))
                                {
                                    element.Add(CreateItemProperty(column, value));
                                }
                            }
                        }
                    }

                    elements.Add(element);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            return elements;
        }

        /// <summary>
        /// Number: null becomes 0, and a non-double is parsed from its ToString text; if parsing
        /// fails, as with "abc", the original value is kept. Boolean: null becomes false, and text
        /// such as "True" or "false" is parsed, but "1" fails and stays as it is. Any other data
        /// type is handled as a string.
        /// </summary>
        private DataElement CreateItemProperty(ListElementColumn column, object value)
        {
            switch (column.DataType)
            {
                case ListElementColumnDataType.Number:
                    if (value == null)
                    {
                        value = 0d;
                    }
                    else if (!(value is double) && double.TryParse(value.ToString(), out double d))
                    {
                        value = d;
                    }
                    return new NumberElement { Name = column.Name, Value = value };
                case ListElementColumnDataType.Boolean:
                    if (value == null)
                    {
                        value = false;
                    }
                    else if (!(value is bool) && bool.TryParse(value.ToString(), out bool b))
                    {
                        value = b;
                    }
                    return new BooleanElement { Name = column.Name, Value = value };
                default: // ListElementColumnDataType.String
                    if (value == null)
                    {
                        value = string.Empty;
                    }
                    else if (!(value is string))
                    {
                        value = value.ToString();
                    }
                    return new StringElement { Name = column.Name, Value = value };
            }
        }

        /// <summary>
        /// Appends converted rows to the current Items without a reload. Null or empty input is
        /// ignored.
        /// </summary>
        public void Add(CustomListObjectElementCollection customListItems)
        {
            if (customListItems != null && customListItems.Count > 0)
            {
                foreach (var item in CreateItemsFrom(customListItems))
                {
                    Items.Add(item);
                }
            }
        }


        /// <summary>
        /// Loads the data for the custom list.
        /// </summary>
        public override void LoadDataFromXml(XElement element)
        {
            // The base class reads the list settings it shares with other lists first.
            base.LoadDataFromXml(element);

            ExtensionID = element.AttributeValueOrDefault("ExtensionID");

            CustomListID = element.AttributeValueOrDefault("CustomListID");

            foreach (var subelement in element.Elements())
            {
                if (subelement.Name.LocalName.Equals("Properties", StringComparison.Ordinal))
                {
                    Properties = PropertyCollection.FromXml(subelement);
                }
                else if (subelement.Name.LocalName.Equals("Parameter", StringComparison.Ordinal))
                {
                    // If several Parameter elements are present, the last one wins.
                    Parameter = subelement?.Value;
                }
            }

            // Properties is never null after loading, so later calls to
            // ToEvaluatedPropertyCollection always have a collection.
            if (Properties == null)
            {
                Properties = new PropertyCollection();
            }

            // An empty parameter is stored as null, which skips the "#[" script check later.
            if (Parameter.IsNullOrEmpty())
            {
                Parameter = null;
            }
        }
        public static CustomListElement FromXml(XElement element) => FromXml<CustomListElement>(new CustomListElement(), element, "CustomList");

        /// <summary>
        /// Runs a function of the custom list synchronously. Allowed parameters are null, strings,
        /// primitives, CustomListObjectElement and CustomListObjectElementCollection; anything
        /// else, such as decimal or DateTime (not primitive), throws MessageException.
        /// </summary>
        public IReadOnlyList<object> ExecuteFunction(string functionName, IList<object> parameters)
        {
            if (functionName.IsNullOrWhiteSpace())
            {
                throw new MessageException($"Function name not defined for custom list with ID '{CustomListID}' of extension with ID '{ExtensionID}'.");
            }

            CustomListExecuteParameterContext context = new CustomListExecuteParameterContext()
            {
                FunctionName = functionName,
                ListName = Name,
            };

            if (parameters != null && parameters.Count > 0)
            {
                foreach (object param in parameters)
                {
                    if (param == null ||
                        param is string ||
                        param?.GetType().IsPrimitive == true ||
                        param is CustomListObjectElement ||
                        param is CustomListObjectElementCollection)
                    {
                        context.AddValue(param);
                    }
                    else
                    {
                        throw new MessageException("Only primitive data types, tables and lists are allowed as parameter types.");
                    }
                }
            }

            var baseID = GetType().Name + "_" + Name;

            string evaluatedParameter;

            if (Parameter?.Contains("#[") ?? false)
            {
                evaluatedParameter = ScriptHelper.EvalText(id: baseID + "_parameter", Parameter, returnTextOnError: true);
            }
            else
            {
                evaluatedParameter = Parameter;
            }


            var data = new CustomListData
            {
                ListName = Name,
                Parameter = evaluatedParameter,
                Properties = Properties.ToEvaluatedPropertyCollection(Definition?.PropertyInputDefaults, baseID),
            };

            var result = CustomList.ExecuteFunctionAsync(data, context);

            // Blocks for up to 10000 ms (10 seconds). On timeout a TimeoutException is thrown;
            // Wait does not cancel the task.
            if (!result.Wait(10000))
            {
                throw new TimeoutException($"Timeout while executing function '{functionName}' for custom list with ID '{CustomListID}' of extension with ID '{ExtensionID}'.");
            }

            var returnContext = result.Result;
            // A null return context is logged as a warning and produces an empty list.
            if (returnContext == null)
            {
                Log.Warning($"The function '{functionName}' for the custom list with ID '{CustomListID}' of the extension with ID '{ExtensionID}' should always return a return context.");

                return Array.Empty<object>();
            }

            var values = returnContext.Values.GetConvertedValues();
            // The reload is started but not awaited, so the values can return before the reload
            // has finished.
            if (returnContext.ReloadAfterExecution)
            {
                ReloadAsync();
            }

            return values;
        }
    }
}
