/*
 * Turns an OData service response body into a DataTable or into an error message, accepting either
 * an XML body or a JSON body. The public GetData and GetErrorMessage each test the body as XML
 * first, then as JSON, and return null when it parses as neither. The data readers build one typed
 * column per selected property, then add one row per entity, copying only properties that are
 * selected and have non-empty text, so other properties are dropped and missing ones stay DBNull.
 * The error readers look for a message in several nested shapes and fall back to the message
 * object's JSON text.
 */
using Obdenix.Designer.DataModels.Data.OData;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using System;
using System.Xml;
using System.Xml.Linq;

namespace Obdenix.Designer.Helpers
{
    internal static class ODataDataHelper
    {
        public static DataTable GetData(string responseBody, ODataEntityPropertyInfoCollection selectedProperties)
        {
            if (IsXmlFormat(responseBody))
            {
                return GetXmlData(responseBody, selectedProperties);
            }
            else if (IsJsonFormat(responseBody))
            {
                return GetJsonData(responseBody, selectedProperties);
            }

            // Returning null here, rather than throwing, tells the caller that the body was
            // neither XML nor JSON.
            return null;
        }

        private static DataTable GetXmlData(string responseBody, ODataEntityPropertyInfoCollection selectedProperties)
        {
            // The table is named RESULT and is disposed before any exception leaves the method, so
            // callers get either the filled table or the exception.
            var dt = new DataTable("RESULT");

            try
            {               
                var doc = new XmlDocument();
                doc.LoadXml(responseBody);

                var namespaceManager = new XmlNamespaceManager(doc.NameTable);
                // The m and d prefixes map to the OData data-services namespaces so that the XPath
                // query below can select m:properties elements.
                namespaceManager.AddNamespace("m", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");
                namespaceManager.AddNamespace("d", "http://schemas.microsoft.com/ado/2007/08/dataservices");

                dt.Columns.AddRange(CreateDataTableColumns(selectedProperties));

                // Each m:properties element holds one entity's values, so each match becomes one
                // row; a body with no matches yields a table with columns but no rows.
                var properties = doc.SelectNodes("//m:properties", namespaceManager);

                foreach (XmlNode prop in properties)
                {
                    var row = dt.NewRow();

                    foreach (XmlNode propertyNode in prop)
                    {
                        // LocalName drops the d: prefix so it can match the selected property
                        // name; an empty element is skipped and its cell stays DBNull.
                        if (selectedProperties.Any(x => x.Name == propertyNode.LocalName) &&
                            !string.IsNullOrEmpty(propertyNode.InnerText))
                        {
                            // The text is stored into a column typed by CreateDataTableColumns, so
                            // for Boolean and Number properties it has to convert to bool or
                            // double, or the call throws and the table is disposed.
                            row.SetField(propertyNode.LocalName, propertyNode.InnerText);
                        }
                    }

                    dt.Rows.Add(row);
                }

                return dt;
            }
            catch
            {
                dt.Dispose();
                throw;
            }
        }

        private static DataTable GetJsonData(string responseBody, ODataEntityPropertyInfoCollection selectedProperties)
        {
            var dt = new DataTable("RESULT");

            try
            {
                var json = JObject.Parse(responseBody);
                dt.Columns.AddRange(CreateDataTableColumns(selectedProperties));

                // value holds the entity list in the newer JSON form and d wraps it in the older
                // verbose form; a body with neither key gives null, as GetData gives for text it
                // cannot parse.
                var data = json.SelectToken("value") ?? json.SelectToken("d");
                if (data == null)
                {
                    return null;
                }

                if (data is JObject)
                {
                    // Under d, a collection arrives as an object whose results array holds the
                    // entities, and a single entity arrives as the object itself, which is wrapped
                    // in a one-item array so the loop handles both. Example:
                    // {"d":{"results":[a,b]}} gives two rows, {"d":{"Id":1}} gives one.
                    data = data["results"] as JArray ?? new JArray(data);
                }

                // Each array item is one entity and becomes one row; its child tokens are the
                // entity's properties.
                foreach (JToken token in data)
                {
                    var row = dt.NewRow();

                    foreach (var prop in token.Children())
                    {
                        // This tests the property's name only. Any property whose name contains
                        // "odata" is therefore skipped.
                        if (prop.Type == JTokenType.Property &&
                            !((JProperty)prop).Name.Contains("@odata") &&
                            !((JProperty)prop).Name.Contains("odata"))
                        {
                            var property = prop as JProperty;
                            if (selectedProperties.Any(x => x.Name == property.Name) &&
                                !string.IsNullOrEmpty(property.Value.ToString()))
                            {
                                // Values are passed as text, so a JSON true becomes "True" before
                                // the bool column converts it, and a nested object or array is
                                // stored as its JSON text.
                                row.SetField(property.Name, property.Value.ToString());
                            }
                        }
                    }

                    dt.Rows.Add(row);
                }

                return dt;
            }
            catch
            {
                dt.Dispose();
                throw;
            }
        }

        private static DataColumn[] CreateDataTableColumns(ODataEntityPropertyInfoCollection properties)
        {
            // One column per property, in collection order; repeated names make AddRange throw,
            // because a DataTable rejects duplicate column names.
            var clmns = new DataColumn[properties.Count];

            for (var i = 0; i < properties.Count; i++)
            {
                switch (properties[i].Type)
                {
                    case ListElementColumnInfoDataType.Boolean:
                        clmns[i] = new DataColumn(properties[i].Name, typeof(bool));
                        break;
                    case ListElementColumnInfoDataType.Number:
                        clmns[i] = new DataColumn(properties[i].Name, typeof(double));
                        break;
                    case ListElementColumnInfoDataType.String:
                        clmns[i] = new DataColumn(properties[i].Name, typeof(string));
                        break;
                    // Any type other than Boolean, Number or String also becomes a string column,
                    // so its values are kept as text.
                    default:
                        clmns[i] = new DataColumn(properties[i].Name, typeof(string));
                        break;
                }
            }

            return clmns;
        }

        public static string GetErrorMessage(string responseBody)
        {
            if (IsXmlFormat(responseBody))
            {
                return GetErrorMessageFromXml(responseBody);
            }
            else if (IsJsonFormat(responseBody))
            {
                return GetErrorMessageFromJson(responseBody);
            }

            return null;
        }

        private static string GetErrorMessageFromJson(string responseBody)
        {
            string result = null;

            var jsonObject = JObject.Parse(responseBody);

            // The keys are checked in the order odata.error, error, then a top-level message; the
            // first one found decides, and a body with none of them returns null. The casts to
            // JObject throw if a key holds something other than an object.
            if (jsonObject.ContainsKey("odata.error"))
            {
                var odataErrJObject = (JObject)jsonObject["odata.error"];
                if (odataErrJObject.ContainsKey("message"))
                {
                    // message may be a plain value or an object whose value member holds the text,
                    // as in {"lang":"en-US","value":"Not found"}; an object without value is
                    // returned as its whole JSON text.
                    if (odataErrJObject["message"] is JValue)
                    {
                        result = odataErrJObject["message"].ToString();
                    }
                    else
                    {
                        var messageJObject = (JObject)odataErrJObject["message"];
                        if (messageJObject.ContainsKey("value"))
                        {
                            result = messageJObject["value"].ToString();
                        }
                        else
                        {
                            result = messageJObject.ToString();
                        }
                    }
                }
            }
            else if (jsonObject.ContainsKey("error"))
            {
                var errorJObject = (JObject)jsonObject["error"];
                if (errorJObject.ContainsKey("message"))
                {
                    if (errorJObject["message"] is JValue)
                    {
                        result = errorJObject["message"].ToString();
                    }
                    else
                    {
                        var msgJObject = (JObject)errorJObject["message"];
                        if (msgJObject.ContainsKey("value"))
                        {
                            result = msgJObject["value"].ToString();
                        }
                        else
                        {
                            result = msgJObject.ToString();
                        }
                    }
                }
            }
            else if (jsonObject.ContainsKey("message"))
            {
                // A top-level message follows the same plain-or-object rule as the nested ones.
                if (jsonObject["message"] is JValue)
                {
                    result = jsonObject["message"].ToString();
                }
                else
                {
                    var msgJObject = (JObject)jsonObject["message"];
                    if (msgJObject.ContainsKey("value"))
                    {
                        result = msgJObject["value"].ToString();
                    }
                    else
                    {
                        result = msgJObject.ToString();
                    }
                }
            }

            return result;
        }

        private static string GetErrorMessageFromXml(string responseBody)
        {
            var info = new System.Text.StringBuilder();

            var doc = new XmlDocument();
            doc.LoadXml(responseBody);

            var namespaceManager = new XmlNamespaceManager(doc.NameTable);
            namespaceManager.AddNamespace("m", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");
            namespaceManager.AddNamespace("d", "http://schemas.microsoft.com/ado/2007/08/dataservices");

            // The first m:message in document order is taken as the main message; the ?. operator
            // yields null when no element matches.
            var exptMessage = doc.SelectSingleNode("//m:message", namespaceManager)?.InnerText;
            if (!exptMessage.IsNullOrEmpty())
            {
                info.AppendLine(exptMessage);
            }

            var innerMessage = doc.SelectSingleNode("//m:innererror/m:message", namespaceManager)?.InnerText;
            // The inner-error message is added only when it differs, so a body whose only
            // m:message sits inside m:innererror gives that text once, because both queries find
            // the same element. Each kept message ends with a line break, and with none found the
            // result is an empty string.
            if (!innerMessage.IsNullOrEmpty() && innerMessage != exptMessage)
            {
                info.AppendLine(innerMessage);
            }

            return info.ToString();
        }

        private static bool IsJsonFormat(string data)
        {
            try
            {
                // Parsing is only a test here: the token is discarded and the reader parses the
                // body again, so a body is parsed twice on its way to a result.
                JToken.Parse(data);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsXmlFormat(string data)
        {
            try
            {
                // Any parse error, of any exception type, counts as "not XML", and the caller then
                // tries JSON.
                XElement.Parse(data);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
