/*
 * Loads a list from the hub service into runtime objects and sends instruction sets back to it.
 * Setup prepares the SQL text once. A reload first resolves the filter's values: script values are
 * evaluated concurrently, and the others are copied or read from other runtime data elements. It
 * then posts columns, sort column, serialized filter and optional SQL to a variable-list or
 * flow-list endpoint, chosen by whether FlowListID is set. The JSON reply becomes a DataTable
 * whose rows are turned into ObjectElements shaped by the configured Columns, replacing Items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Common.Network.Http;

namespace Obdenix.Runtime
{
    public class ObdenixHUBDsListElement : ReloadableListElement
    {
        public bool IsAscendingOrder { get; set; }
        /// <summary>
        /// Created fresh by every LoadDataFromXml call; FlowListID stays null unless the XML holds
        /// an integer, and null selects the variable-list endpoint.
        /// </summary>
        internal ObdenixHUBDataSource DataSource { get; private set; }
        /// <summary>
        /// Its condition values are rewritten in place by SetDataFilterValues on each reload before
        /// the filter is serialized into the request.
        /// </summary>
        internal ObdenixHUBDataFilterModel DataFilter { get; private set; }
        internal string SortColumnName { get; private set; }
        internal string SqlScript { get; private set; }
        internal bool SelectWithSql { get; private set; }
        /// <summary>
        /// Stays null when the XML has no SelectedColumns element, in which case Columns is sent as
        /// null.
        /// </summary>
        internal List<string> SelectedColumns { get; private set; }

        /// <summary>
        /// Built once in SetupOverrideAsync from SqlScript; the reload evaluates it again on every
        /// call.
        /// </summary>
        private PreparedText PreparedSqlStatement { get; set; }

        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            RuntimeApplication.Current.CheckAccess(RA.ObdenixHubData);

            // Must finish before the body is built, because the filter is serialized together with
            // the RuntimeValue fields this step fills in.
            await SetDataFilterValues().ConfigureAwait(false);

#pragma warning disable CA1508 // Avoid dead conditional code
            string maxCountStr = string.Empty;
            // Zero means no row limit is sent; for example MaxItems 50 appends "&MaxRows=50".
            if (MaxItems != 0)
            {
                maxCountStr = $"&MaxRows={MaxItems}";
            }
#pragma warning restore CA1508 // Avoid dead conditional code
            // Trailing slashes are removed so that appending "/api/..." does not produce a double
            // slash.
            string url = RuntimeApplication.Current.ObdenixHubUrl.TrimEnd('/') ?? "";
            // With IsAscendingOrder true and MaxItems 50 the query ends in
            // "&IsAscendingOrder=True&MaxRows=50"; a set FlowListID is passed as ID to the flow
            // list endpoint, otherwise the data source name is passed as Name.
            if (!DataSource.FlowListID.HasValue)
            {
                //Is variable list
                // http://<address>/api/VariableListManager/GetVariableListData?Name=<DataSource.Name>
                url += $"/api/VariableListManager/GetVariableListData?Name={DataSource.Name}" + $"&IsAscendingOrder={IsAscendingOrder}" + $"{maxCountStr}";
            }
            else
            {
                //Is flow list
                // http://<address>/api/flowmanager/getflowlistdata?ID=<DataSource.FlowListID>
                url += $"/api/flowmanager/getflowlistdata?ID={DataSource.FlowListID}" + $"&IsAscendingOrder={IsAscendingOrder}" + $"{maxCountStr}";
            }


            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            // Each hub request carries the configured user group key in this header; Validate
            // rejects a blank key.
            request.Headers.Add("UserGroupKey", RuntimeApplication.Current.ObdenixHubUserGroupKey);

            //Create JSON Serialize data
            dynamic filterObject = new ExpandoObject();

            filterObject.Columns = SelectedColumns;
            filterObject.SortColumnName = SortColumnName;
            // The filter is serialized to a JSON string first, so the body's DataFilter field
            // holds a string of JSON rather than a nested object.
            filterObject.DataFilter = JsonConvert.SerializeObject(DataFilter);
            // The prepared SQL is evaluated on every reload, but its text is only sent when
            // SelectWithSql is true; otherwise SqlScript goes out as null.
            string query = await ScriptHelper.EvalPreparedTextAsync(PreparedSqlStatement).ConfigureAwait(true);

            filterObject.SqlScript = SelectWithSql ? query : null;

            string serializedJson = JsonConvert.SerializeObject(filterObject);

            request.Content = new StringContent(serializedJson);

            //Send request and read response
            using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, CancellationToken.None).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // An unauthorized reply throws with the data source name as the message; any
                    // other failing status throws a MessageException carrying the status code
                    // name, such as NotFound, and Items is left unchanged.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new Exception(DataSource.Name);
                    }
                    else
                    {
                        throw new MessageException(response.StatusCode.ToString());
                    }
                }

                //parse result to datatable and convert datatable to PB entity
                var jsonDefinition = new { Keys = new List<string>(), Data = new ObdenixHUBListDataSource() };
                string jsonToDeserialize = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Only the Data part of the reply is carried forward; it becomes the single entry
                // of ListData before conversion to a table limited by MaxItems.
                var deserializedValues = JsonConvert.DeserializeAnonymousType(jsonToDeserialize, jsonDefinition);
                ObdenixHUBDataReadResponse obdenixHUBDataReadResponse = new ObdenixHUBDataReadResponse
                {
                    //Deserialized values
                    ListData = [deserializedValues.Data]
                };

                DataTable dt = obdenixHUBDataReadResponse.ToDataTable(MaxItems);

                //concat list properties to ObjectElements
                ObjectElementCollection objects = new ();

                foreach (DataRow row in dt.Rows)
                {
                    // Each row is converted inside its own try, so a row with a cell that cannot
                    // be converted is logged and left out while the remaining rows are still
                    // added.
                    try
                    {
                        // Properties are added in the order of the configured Columns, not in the
                        // table's column order.
                        ObjectElement objElement = new ObjectElement();

                        //use xml definition to order elements
                        foreach (ListElementColumn col in Columns)
                        {
                            //check if column exists
                            bool found = false;
                            DataColumn matchedColumn = null;
                            // Captions are compared case-insensitively to the column name, and the
                            // loop does not stop at a match, so when two captions match, the later
                            // column is used.
                            foreach (DataColumn dc in dt.Columns)
                            {
                                if (dc.Caption.Equals(col.Name, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    found = true;
                                    matchedColumn = dc;
                                }
                            }

                            if (found)
                            {
                                // The column is matched by Caption against col.Name and read from
                                // the matched column.
                                objElement.Add(CreateObdenixDsProperty(col, row[matchedColumn]));
                            }
                            else
                            {
                                // A configured column missing from the reply still gets a
                                // property: an empty string for String columns, and null
                                // otherwise, which Convert turns into 0 for Number and false for
                                // Boolean.
                                objElement.Add(CreateObdenixDsProperty(col, col.DataType == ListElementColumnDataType.String ? string.Empty : null));
                            }
                        }

                        objects.Add(objElement);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }

                // The whole collection is replaced at once, so rows from a previous reload do not
                // remain.
                Items = objects;
                return true;
            }
        }

        private async Task SetDataFilterValues()
        {
            // There is nothing to resolve when there is no filter or both condition lists are
            // empty; conditions nested in Or blocks are collected along with the top-level And
            // conditions.
            if (DataFilter == null || (DataFilter.AndBlockConditionItems?.Count == 0 && DataFilter.OrBlockItems?.Count == 0))
            {
                return;
            }
            List<HubConditionBlockValueDataModel> scriptItems = new List<HubConditionBlockValueDataModel>();
            scriptItems.AddRange(DataFilter.AndBlockConditionItems.Where(a => a.RightValue.IsScript).Select(a => a.RightValue));
            scriptItems.AddRange(DataFilter.OrBlockItems.SelectMany(a => a.AndBlockConditionItems).Where(a => a.RightValue.IsScript).Select(a => a.RightValue));

            var scriptItemTasks = new List<Task>();
            foreach (HubConditionBlockValueDataModel hubConditionScriptBlockValue in scriptItems)
            {
                // Script values are evaluated concurrently, each task writing only its own
                // RuntimeValue; WhenAll rethrows a script failure to the reload.
                scriptItemTasks.Add(Task.Run(async () =>
                {
                    hubConditionScriptBlockValue.RuntimeValue = await ScriptHelper.EvalTextAsync(hubConditionScriptBlockValue.ID, hubConditionScriptBlockValue.RawValue).ConfigureAwait(false);
                }));
            }
            await Task.WhenAll(scriptItemTasks).ConfigureAwait(false);


            List<HubConditionBlockValueDataModel> nonScriptItems = new List<HubConditionBlockValueDataModel>();
            nonScriptItems.AddRange(DataFilter.AndBlockConditionItems.Where(a => a.RightValue.IsScript == false).Select(a => a.RightValue));
            nonScriptItems.AddRange(DataFilter.OrBlockItems.SelectMany(a => a.AndBlockConditionItems).Where(a => a.RightValue.IsScript == false).Select(a => a.RightValue));

            foreach (HubConditionBlockValueDataModel hubConditionBlockValue in nonScriptItems)
            {
                // Unparsed values are used literally; parsed ones are looked up in runtime data,
                // and a lookup that finds nothing leaves RuntimeValue null.
                if (!hubConditionBlockValue.IsParsed)
                {
                    hubConditionBlockValue.RuntimeValue = hubConditionBlockValue.RawValue;
                }
                else
                {
                    hubConditionBlockValue.RuntimeValue = GetValueFromDataSource(hubConditionBlockValue);
                }
            }
        }

        private string GetValueFromDataSource(HubConditionBlockValueDataModel contitionBlock)
        {
            RuntimeApplication.Current.CheckAccess(RA.Data);

            // The first data element whose name matches case-insensitively is used; no match gives
            // null.
            var ds = RuntimeApplication.Current.Data.Elements.FirstOrDefault(el => el.Name.Equals(contitionBlock.DataSourceName, StringComparison.OrdinalIgnoreCase));

            if (ds == null)
            {
                return null;
            }

            //ObdenixHUBDataSource is an element without list element
            if (!contitionBlock.IsListType)
            {
                // For a non-list condition the element's whole value is converted to text.
                return ds.Value?.ToString();
            }

            //The new data filter model use the rowindex parameter to get var assignment values from a flow list
            if (ds.Value is ObjectElementCollection)
            {
                ObjectElementCollection oec = (ObjectElementCollection)ds.Value;
                // RowIndex must fall inside the collection: with 3 rows, index 2 reads the third
                // row, while index 3 or -1 returns null. The value is then read from that row's
                // property named by DataSourceColumnName.
                if (contitionBlock.RowIndex >= 0 && oec.Count > contitionBlock.RowIndex)
                {
                    DataElement dataElement = oec[contitionBlock.RowIndex].Properties[contitionBlock.DataSourceColumnName];
                    if (dataElement != null)
                    {
                        return dataElement.Value?.ToString();
                    }
                }
            }

            return null;
        }

        protected override void Validate()
        {
            RuntimeApplication.Current.CheckAccess(false, RA.ObdenixHubData);
            // Checks the configuration before any request: a data source, a non-blank hub URL and
            // a non-blank user group key are required, otherwise an ArgumentException is thrown.
            if (DataSource == null)
            {
                throw new ArgumentException("Obdenix Hub List: Name of the data source is null or empty.");
            }

#pragma warning disable CA1508 // Avoid dead conditional code
            if (string.IsNullOrWhiteSpace(RuntimeApplication.Current.ObdenixHubUrl))
            {
                throw new ArgumentException("Obdenix Hub List: Url is null or empty.");
            }

            if (string.IsNullOrWhiteSpace(RuntimeApplication.Current.ObdenixHubUserGroupKey))
            {
                throw new ArgumentException("Obdenix Hub List: User Group Key is null or empty.");
            }
#pragma warning restore CA1508 // Avoid dead conditional code
        }

        public static ObdenixHUBDsListElement FromXml(XElement element)
        {
            return FromXml<ObdenixHUBDsListElement>(new ObdenixHUBDsListElement(), element, "ObdenixHUBDsList");
        }

        public override void LoadDataFromXml(XElement element)
        {
            // Base settings are read first; then each child element is matched by exact,
            // case-sensitive local name, and unknown names are ignored.
            base.LoadDataFromXml(element);
            DataSource = new ObdenixHUBDataSource();

            foreach (XElement el in element.Elements())
            {
                if (el.Name.LocalName.Equals("IsAscendingOrder", StringComparison.Ordinal))
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
                    // FormatException for other text.
                    IsAscendingOrder = Convert.ToBoolean(el.Value);
                }
                else if (el.Name.LocalName.Equals("DataSourceName", StringComparison.Ordinal))
                {
                    DataSource.Name = el.Value;
                }
                else if (el.Name.LocalName.Equals("FlowListID", StringComparison.Ordinal))
                {
                    // A non-integer FlowListID is skipped, leaving the list treated as a variable
                    // list.
                    if (int.TryParse(el.Value, out int flowListID))
                    {
                        DataSource.FlowListID = flowListID;
                    }
                }
                else if (el.Name.LocalName.Equals("DataFilter", StringComparison.Ordinal))
                {
                    if (el.Value != null)
                    {                        
                        // The element's text is JSON that the converter turns into the filter
                        // model.
                        DataFilter = ObdenixHUBDataFilterConverter.FromJsonRepresentation(el.Value);
                    }
                }
                else if (el.Name.LocalName.Equals("SortColumnName", StringComparison.Ordinal))
                {
                    if (el.Value != null)
                    {
                        SortColumnName = el.Value;
                    }
                }
                else if (el.Name.LocalName.Equals("SqlScript", StringComparison.Ordinal))
                {
                    if (el.Value != null)
                    {
                        SqlScript = el.Value;
                    }
                }
                else if (el.Name.LocalName.Equals("SelectWithSql", StringComparison.Ordinal))
                {
                    if (el.Value != null)
                    {
                        SelectWithSql = Convert.ToBoolean(el.Value);
                    }
                }
                else if (el.Name.LocalName.Equals("SelectedColumns", StringComparison.Ordinal))
                {
                    // Each SelectedColumns element starts a new list, keeping only ColumnName
                    // children in document order.
                    SelectedColumns = new List<string>();
                    foreach (XElement columnElement in el.Elements())
                    {
                        if (columnElement.Name.LocalName.Equals("ColumnName", StringComparison.Ordinal))
                        {
                            SelectedColumns.Add(columnElement.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Posts the instruction set to the save endpoint and reports only whether the status code
        /// was successful.
        /// </summary>
        internal async Task<bool> SendInstructionSetAsync(ObdenixHUBDataInstructionSet instructionSet)
        {
            RuntimeApplication.Current.CheckAccess(RA.ObdenixHubData);
            string url = RuntimeApplication.Current.ObdenixHubUrl.TrimEnd('/') + "/api/VariableListManager/SaveVariableListData";
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Headers.Add("UserGroupKey", RuntimeApplication.Current.ObdenixHubUserGroupKey);

            var serializedJson = JsonConvert.SerializeObject(instructionSet);

            request.Content = new StringContent(serializedJson);

            // These sends use SendAsync rather than the SendProxyAwareAsync call used by the
            // reload.
            using (var response = await HttpClientSingleton.Instance.SendAsync(request).ConfigureAwait(false))
            {
                return response.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Sends the same request as SendInstructionSetAsync but returns the reply body whatever
        /// the status, so callers judge success from its content.
        /// </summary>
        internal async Task<string> SendInstructionSetWithReturnAsync(ObdenixHUBDataInstructionSet instructionSet)
        {
            RuntimeApplication.Current.CheckAccess(RA.ObdenixHubData);
            string url = RuntimeApplication.Current.ObdenixHubUrl.TrimEnd('/') + "/api/VariableListManager/SaveVariableListData";
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Headers.Add("UserGroupKey", RuntimeApplication.Current.ObdenixHubUserGroupKey);

            var serializedJson = JsonConvert.SerializeObject(instructionSet);

            request.Content = new StringContent(serializedJson);

            using (var response = await HttpClientSingleton.Instance.SendAsync(request).ConfigureAwait(false))
            {
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds and sends the same request as SendInstructionSetWithReturnAsync and likewise
        /// returns the raw body.
        /// </summary>
        internal async Task<string> SendInstructionSetWithResponse(ObdenixHUBDataInstructionSet instructionSet)
        {
            RuntimeApplication.Current.CheckAccess(RA.ObdenixHubData);
            string url = RuntimeApplication.Current.ObdenixHubUrl.TrimEnd('/') + "/api/VariableListManager/SaveVariableListData";
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Headers.Add("UserGroupKey", RuntimeApplication.Current.ObdenixHubUserGroupKey);

            var serializedJson = JsonConvert.SerializeObject(instructionSet);

            request.Content = new StringContent(serializedJson);

            using (var response = await HttpClientSingleton.Instance.SendAsync(request).ConfigureAwait(false))
            {
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        protected override async Task SetupOverrideAsync()
        {
            // Prepares the SQL text once so that each reload only evaluates it; the reload reads
            // the PreparedSqlStatement set here.
            PreparedSqlStatement = await ScriptHelper.PrepareEvalTextAsync(SqlScript, true);
            await base.SetupOverrideAsync();
        }

        private static DataElement CreateObdenixDsProperty(ListElementColumn column, object value)
        {
            // Converts a cell to the element type of the configured column using invariant
            // culture, so "1.5" parses as 1.5 whatever the locale; any other column type throws
            // NotSupportedException, which the reload's per-row catch logs.
            switch (column.DataType)
            {
                case ListElementColumnDataType.Number:
                    var numberValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    return new NumberElement { Name = column.Name, Value = numberValue };
                case ListElementColumnDataType.Boolean:
                    var boolValue = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    return new BooleanElement { Name = column.Name, Value = boolValue };
                case ListElementColumnDataType.String:
                    return new StringElement { Name = column.Name, Value = value?.ToString() ?? string.Empty };
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
