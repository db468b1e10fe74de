/*
 * Binds a list data source to a custom list supplied by an extension and turns the rows the
 * extension returns into list items. LoadDataFromXml reads the extension and list ids, the
 * Properties and the Parameter; SetupOverrideAsync resolves the extension's custom list and
 * definition and must run before reloads or function calls, which use the CustomList it stores.
 * Each setup, reload and function call builds a CustomListData from the Parameter, evaluated only
 * when it contains "#[", and the script-evaluated properties. Rows become ObjectElements by
 * matching columns to row keys, with values converted to the column's data type.
 */
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;
using Obdenix.Runtime.Web.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Designer;


namespace Obdenix.Runtime
{
    class WebCustomListElement : ReloadableListElement
    {
        public string ExtensionID { get; protected set; }

        public string CustomListID { get; protected set; }

        public string Parameter { get; protected set; }

        public PropertyCollection Properties { get; protected set; }


        public CustomListProxy CustomList { get; protected set; }

        public CustomListDefinition Definition { get; protected set; }

        public CustomListData Data { get; protected set; }

        protected override async Task SetupOverrideAsync()
        {
            // Each missing piece, whether manager, extension, custom list or definition, ends
            // setup with an InvalidOperationException naming the ids involved.
            var extensionManager = WebExtensionHost.Manager ?? throw new InvalidOperationException("No extension manager is available for the custom data source.");

            var extension = extensionManager.GetExtension(this.ExtensionID);

            if (extension == null)
            {
                throw new InvalidOperationException($"Extension with ID '{this.ExtensionID}' is not avialable.");
            }

            this.CustomList = extension.GetCustomList(this.CustomListID);

            if (this.CustomList == null)
            {
                throw new InvalidOperationException($"Custom list with ID '{this.CustomListID}' is not available for extension with ID '{this.ExtensionID}'.");
            }

            this.Definition = this.CustomList.Definition;

            if (this.Definition == null)
            {
                throw new InvalidOperationException($"Unable to retrieve definition of custom list with ID '{this.CustomListID}' for extension with ID '{this.ExtensionID}'.");
            }

            // For a list named Orders, baseID is "WebCustomListElement_Orders", so the parameter
            // is evaluated under the script id "WebCustomListElement_Orders_parameter".
            var baseID = this.GetType().Name + "_" + this.Name;

            var parameter = (this.Parameter?.Contains("#[") ?? false) ? ScriptHelper.EvalText(baseID + "_parameter", this.Parameter, true) : this.Parameter;

            // The data built here is kept in Data and handed to cleanup; reloads and function
            // calls build their own copies.
            this.Data = new CustomListData
            {
                ListName = this.Name,
                Parameter = parameter,
                Properties = this.Properties.ToEvaluatedPropertyCollection(this.Definition?.PropertyInputDefaults, baseID)
            };

            if (this.Definition.SupportsDynamicFunctions)
            {
                // Dynamic functions are fetched with the same data and merged into the definition
                // before the list's own setup runs.
                var dynamicFunctions = await this.CustomList.GetDynamicFunctionsAsync(this.Data);

                this.Definition.Functions.Refresh(dynamicFunctions);
            }

            await this.CustomList.SetupAsync(this.Data);

            await base.SetupOverrideAsync();
        }

        protected override async Task CleanupOverrideAsync()
        {
            // The null check lets cleanup run when setup failed before the custom list was
            // resolved.
            if (this.CustomList != null)
            {
                await this.CustomList.CleanupAsync(this.Data);
            }

            await base.CleanupOverrideAsync();
        }        

        protected override void Validate()
        {
            // Validation requires an extension id and at least one column, and every column needs
            // both a Name and an ElementName.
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

        protected async override Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            var baseID = this.GetType().Name + "_" + this.Name;

            // Unlike setup, the parameter is evaluated asynchronously here, and the data is
            // rebuilt on every reload so changed script values are picked up.
            var parameter = (this.Parameter?.Contains("#[") ?? false) ? await ScriptHelper.EvalTextAsync(baseID + "_parameter", this.Parameter, true).ConfigureAwait(false) : this.Parameter;

            var data = new CustomListData
            {
                ListName = this.Name,
                Parameter = parameter,
                Properties = this.Properties.ToEvaluatedPropertyCollection(this.Definition?.PropertyInputDefaults, baseID)
            };

            // This relies on the CustomList stored by setup; a null result throws, while an empty
            // collection leaves the list with no items.
            var customListItems = await this.CustomList.GetItemsAsync(data);

            if (customListItems == null)
            {
                throw new InvalidOperationException($"Unable to load items for custom list with ID '{this.CustomListID}' of extension with ID '{this.ExtensionID}'.");
            }
            
            this.Items = this.CreateItemsFrom(customListItems);

            return true;
        }

        /// <summary>
        /// Builds one ObjectElement per row; a column whose name is blank, or which no row key
        /// matches, is left out of that element.
        /// </summary>
        protected ObjectElementCollection CreateItemsFrom(CustomListObjectElementCollection customListItems)
        {
            var elementCollection = new ObjectElementCollection();
            var nameCache = new System.Collections.Specialized.NameValueCollection();

            foreach (var customListItem in customListItems)
            {
                // A row that throws while being converted is logged and skipped, and the remaining
                // rows are still converted.
                try
                {
                    var element = new ObjectElement();

                    foreach (var column in this.Columns)
                    {
                        if (column != null && column.Name.IsNotNullOrWhiteSpace())
                        {
                            if (customListItem.TryGetValue(column.Name, out object value))
                            {
                                element.Add(this.CreateItemProperty(column, value));
                            }
                            else
                            {
                                // When no key equals the column name, a key whose
                                // ConvertToValidName form equals it is used; the first match is
                                // cached by column name for the rest of this call, so later rows
                                // use the same key, while columns with no match are searched again
                                // for each row.
                                var convertedColumnName = nameCache[column.Name];

                                if (convertedColumnName == null)
                                {
                                    foreach (var key in customListItem.Keys)
                                    {
                                        var convertedKey = ConvertHelper.ConvertToValidName(key);

                                        if (convertedKey == column.Name)
                                        {
                                            nameCache.Add(column.Name, convertedColumnName = key);

                                            break;
                                        }
                                    }
                                }

                                if (convertedColumnName != null && customListItem.TryGetValue(convertedColumnName, out value))
                                {
                                    element.Add(this.CreateItemProperty(column, value));
                                }
                            }
                        }
                    }

                    elementCollection.Add(element);
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                }
            }

            return elementCollection;
        }


        private DataElement CreateItemProperty(ListElementColumn column, object value)
        {
            switch (column.DataType)
            {
                case ListElementColumnDataType.Number:
                    {
                        if (value == null)
                        {
                            value = 0.0;
                        }
                        else
                        {
                            // Null becomes 0.0; a non-double is parsed from its text with
                            // double.TryParse using the current culture, so the int 5 becomes 5.0,
                            // and text that fails to parse, like "abc", is kept unchanged.
                            if (!(value is double) && double.TryParse(value.ToString(), out double parsedValue))
                            {
                                value = parsedValue;
                            }
                        }
                    }

                    return new NumberElement { Name = column.Name, Value = value };

                case ListElementColumnDataType.Boolean:
                    {
                        if (value == null)
                        {
                            value = false;
                        }
                        else
                        {
                            // Null becomes false; bool.TryParse accepts "True" or "false" in any
                            // casing, and anything else keeps its original value.
                            if (!(value is bool) && bool.TryParse(value.ToString(), out bool parsedValue))
                            {
                                value = parsedValue;
                            }
                        }
                    }

                    return new BooleanElement { Name = column.Name, Value = value };

                default:
                    {
                        // Any other data type is stored as text: null becomes an empty string and
                        // other values their ToString form.
                        if (value == null)
                        {
                            value = string.Empty;
                        }
                        else
                        {
                            if (!(value is string))
                            {
                                value = value.ToString();
                            }
                        }
                    }

                    return new StringElement { Name = column.Name, Value = value };
            }            
        }

        /// <summary>
        /// Appends converted rows to the current items without reloading; a null or empty
        /// collection changes nothing. The push manager uses this for add actions.
        /// </summary>
        public void Add(CustomListObjectElementCollection customListItems)
        {
            if (customListItems != null && customListItems.Count > 0)
            {
                var elements = this.CreateItemsFrom(customListItems);

                foreach (var element in elements)
                {
                    this.Items.Add(element);
                }
            }
        }


        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            this.ExtensionID = element.AttributeValueOrDefault("ExtensionID");
            this.CustomListID = element.AttributeValueOrDefault("CustomListID");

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

            // Missing Properties become an empty collection so the evaluated properties are never
            // null, and an empty Parameter becomes null so the "#[" check skips it; a
            // whitespace-only Parameter is kept.
            if (this.Properties == null)
            {
                this.Properties = new PropertyCollection();
            }

            if (this.Parameter.IsNullOrEmpty())
            {
                this.Parameter = null;
            }
        }

        public static WebCustomListElement FromXml(XElement element)
        {
            // Passes CustomList as the element name to the generic loader.
            return FromXml<WebCustomListElement>(new WebCustomListElement(), element, "CustomList");
        }


        public IReadOnlyList<object> ExecuteFunction(string functionName, IList<object> parameters)
        {
            if (functionName.IsNullOrWhiteSpace())
            {
                throw new MessageException($"Function name not defined for custom list with ID '{this.CustomListID}' of extension with ID '{this.ExtensionID}'.");
            }

            var executionContext = new CustomListExecuteParameterContext
            {
                FunctionName = functionName,
                ListName = this.Name,                
            };

            if (parameters != null && parameters.Count > 0)
            {
                foreach (var value in parameters)
                {
                    // Allowed values are null, strings, primitive types and custom list rows or
                    // row collections; decimal and DateTime are not primitive and are rejected
                    // with a MessageException.
                    if (value == null || value is string || value?.GetType().IsPrimitive == true || value is CustomListObjectElement || value is CustomListObjectElementCollection)
                    {
                        executionContext.AddValue(value);
                    }
                    else
                    {
                        throw new MessageException("Only primitive data types, tables and lists are allowed as parameter types.");
                    }
                }
            }

            var baseID = this.GetType().Name + "_" + this.Name;

            // The parameter and properties are evaluated synchronously here, as the method itself
            // is not async.
            var parameter = (this.Parameter?.Contains("#[") ?? false) ? ScriptHelper.EvalText(baseID + "_parameter", this.Parameter, true) : this.Parameter;

            var data = new CustomListData
            {
                ListName = this.Name,
                Parameter = parameter,
                Properties = this.Properties.ToEvaluatedPropertyCollection(this.Definition?.PropertyInputDefaults, baseID)
            };

            var executionTask = this.CustomList.ExecuteFunctionAsync(data, executionContext);

            // The calling thread blocks for at most 10,000 ms; if the task is not done by then a
            // TimeoutException is thrown, and a faulted task surfaces as an AggregateException
            // from Wait.
            if (!executionTask.Wait(10_000))
            {
                throw new TimeoutException($"Timeout while executing function '{functionName}' for custom list with ID '{this.CustomListID}' of extension with ID '{this.ExtensionID}'.");
            }

            var executionResult = executionTask.Result;

            if (executionResult == null)
            {
                // A null result is logged and treated as no values rather than as an error.
                Log.Warning($"The function '{functionName}' for the custom list with ID '{this.CustomListID}' of the extension with ID '{this.ExtensionID}' should always return a return context.");

                return Array.Empty<object>();
            }

            var result = CustomListExecuteFunctionValueCollectionExtensions.GetConvertedValues(executionResult.Values);

            // When the function result asks for it, a reload of the list is started before the
            // converted values are returned.
            if (executionResult.ReloadAfterExecution)
            {
                this.ReloadAsync();
            }

            return result;
        }
    }
}
