/*
 * Turns OData response bodies in either XML (Atom) or JSON form into an ObjectElementCollection
 * and pulls error text out of failed responses. Both public entry points detect the format by
 * trying a parse: XML first, then JSON. Each then hands the body to the matching private reader,
 * so a valid body is parsed twice. Only properties whose names match a column are kept, and each
 * value goes through that column's CreateProperty. A body that neither parser accepts yields null.
 */
using System;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime;

/// <summary>
/// Provides helper methods for handling OData data.
/// </summary>
public static class ODataDataHelper
{
    /// <summary>
    /// Converts the body of a HTTP response into an <see cref="ObjectElementCollection"/>
    /// according to the provided <see cref="ListElementColumn"/>s.
    /// </summary>
    public static ObjectElementCollection? GetData(string responseBody, ListElementColumnCollection columns)
    {
        // XML is tried before JSON, and a body that is neither returns null instead of throwing.
        if (IsXmlFormat(responseBody))
        {
            return GetXmlData(responseBody, columns);
        }
        else if (IsJsonFormat(responseBody))
        {
            return GetJsonData(responseBody, columns);
        }
        return null;
    }

    /// <summary>
    /// Every m:properties node anywhere in the document becomes one ObjectElement. Its child nodes
    /// are matched to columns by local name, so the namespace prefix is ignored.
    /// </summary>
    private static ObjectElementCollection? GetXmlData(string responseBody, ListElementColumnCollection columns)
    {
        var result = new ObjectElementCollection();
        try
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(responseBody);

            var nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
            nsmgr.AddNamespace("m", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");
            nsmgr.AddNamespace("d", "http://schemas.microsoft.com/ado/2007/08/dataservices");

            foreach (XmlNode properties in xmlDocument.SelectNodes("//m:properties", nsmgr))
            {
                var element = new ObjectElement();
                foreach (XmlNode propertyNode in properties)
                {
                    // The name comparison is exact and case-sensitive. Child nodes with no
                    // matching column are dropped, and columns missing from the node get no
                    // property.
                    if (columns.Any(x => x.Name == propertyNode.LocalName))
                    {
                        if(!string.IsNullOrEmpty(propertyNode.InnerText.ToString()))
                            element.Add(columns.First(x => x.Name == propertyNode.LocalName).CreateProperty(propertyNode.InnerText));
                        else
                            element.Add(columns.First(x => x.Name == propertyNode.LocalName).CreateProperty(string.Empty));
                    }
                    
                }
                // An element is added even when nothing matched, so the row count equals the
                // number of m:properties nodes.
                result.Add(element);
            }

            return result;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Reads rows from "value" when present, otherwise from "d". If the JSON root is not an object,
    /// JObject.Parse throws even though IsJsonFormat accepted the body.
    /// </summary>
    private static ObjectElementCollection? GetJsonData(string responseBody, ListElementColumnCollection columns)
    {
        var result = new ObjectElementCollection();
        try
        {
            var responseJson = JObject.Parse(responseBody);
            var items = responseJson.SelectToken("value") ?? responseJson.SelectToken("d");
            if (items is null)
                return null;
            // An object under "d" is unwrapped to its "results" array if it has one. Otherwise it
            // is wrapped as a single row, so {"d":{"Id":1}} gives one element.
            if (items is JObject)
                items = items["results"] as JArray ?? new JArray(items);

            foreach (JToken item in items)
            {
                var element = new ObjectElement();
                // Children of a JSON object are JProperty tokens. Metadata properties such as
                // "__metadata" are not filtered here and only drop out when no column has that
                // name.
                foreach (JToken prop in item.Children())
                {
                    // Any property whose name contains "odata" is skipped.
                    if (prop.Type != JTokenType.Property || ((JProperty)prop).Name.Contains("@odata") ||
                        ((JProperty)prop).Name.Contains("odata"))
                        continue;
                    var property = prop as JProperty;
                    if (columns.Any(x => x.Name == property!.Name))
                    {
                        // A JSON null converts to an empty string. A nested object or array is
                        // passed on as its JSON text.
                        if(!string.IsNullOrEmpty(property!.Value.ToString()))
                            element.Add(columns.First(x => x.Name == property.Name).CreateProperty(property.Value.ToString()));
                        else
                            element.Add(columns.First(x => x.Name == property.Name).CreateProperty(string.Empty));
                    }
                }

                result.Add(element);
            }

            return result;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Extracts the error message from a HTTP response body.
    /// </summary>
    public static string? GetErrorMessage(string responseBody)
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

    /// <summary>
    /// Checks "odata.error", then "error", then a top-level "message", and the first key present
    /// wins. A message can be a plain value or an object whose "value" holds the text. An object
    /// without "value" is returned as its JSON text. If none of the keys exists, the result is
    /// null.
    /// </summary>
    private static string? GetErrorMessageFromJson(string responseBody)
    {
        string? errorMessage = null;
        var responseJson = JObject.Parse(responseBody);
        if (responseJson.ContainsKey("odata.error"))
        {
            // The cast throws InvalidCastException if "odata.error" is not a JSON object. The same
            // applies to "error" and to non-primitive "message" values below.
            var error = (JObject)responseJson["odata.error"]!;
            if (error.ContainsKey("message"))
            {
                if (error["message"] is JValue)
                {
                    errorMessage = error["message"]!.ToString();
                }
                else
                {
                    var message = (JObject)error["message"]!;
                    if (message.ContainsKey("value"))
                        errorMessage = message["value"]!.ToString();
                    else
                        errorMessage = message.ToString();
                }
            }
        }
        else if (responseJson.ContainsKey("error"))
        {
            var error = (JObject)responseJson["error"]!;
            if (error.ContainsKey("message"))
            {
                if (error["message"] is JValue)
                {
                    errorMessage = error["message"]!.ToString();
                }
                else
                {
                    var message = (JObject)error["message"]!;
                    if (message.ContainsKey("value"))
                        errorMessage = message["value"]!.ToString();
                    else
                        errorMessage = message.ToString();
                }
            }
        }
        else if (responseJson.ContainsKey("message"))
        {
            if (responseJson["message"] is JValue)
            {
                errorMessage = responseJson["message"]!.ToString();
            }
            else
            {
                var message = (JObject)responseJson["message"]!;
                if (message.ContainsKey("value"))
                    errorMessage = message["value"]!.ToString();
                else
                    errorMessage = message.ToString();
            }
        }
        return errorMessage;
    }

    /// <summary>
    /// Returns an empty string, not null, when no message node exists. Each appended line ends with
    /// Environment.NewLine.
    /// </summary>
    private static string? GetErrorMessageFromXml(string responseBody)
    {
        var errorMessageText = new System.Text.StringBuilder();
        var xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(responseBody);

        var nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
        nsmgr.AddNamespace("m", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");
        nsmgr.AddNamespace("d", "http://schemas.microsoft.com/ado/2007/08/dataservices");

        // Takes the first m:message in document order anywhere in the body.
        var errorMessage = xmlDocument.SelectSingleNode("//m:message", nsmgr)?.InnerText;
        if (errorMessage.IsNullOrEmpty() == false)
            errorMessageText.AppendLine(errorMessage);
        var errorInnerMessage = xmlDocument.SelectSingleNode("//m:innererror/m:message", nsmgr)?.InnerText;
        // The inner message is added only when it differs from the outer one, so the same text is
        // not repeated.
        if (errorInnerMessage.IsNullOrEmpty() == false && errorInnerMessage != errorMessage)
            errorMessageText.AppendLine(errorInnerMessage);
        return errorMessageText.ToString();
    }

    /// <summary>
    /// Accepts any JSON token, including a bare number or quoted string, not just objects.
    /// </summary>
    private static bool IsJsonFormat(string data)
    {
        try
        {
            JToken.Parse(data);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// XElement.Parse needs exactly one root element, so plain text and multi-root fragments count
    /// as not XML.
    /// </summary>
    private static bool IsXmlFormat(string data)
    {
        try
        {
            System.Xml.Linq.XElement.Parse(data);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
