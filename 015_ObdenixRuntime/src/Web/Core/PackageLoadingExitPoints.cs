using Newtonsoft.Json.Linq;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.DataReload;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime.Web.Core;

internal static class PackageLoadingExitPoints
{
    public static async Task<string> BeforeDeserializingObdenixAsync(string xml, JObject connectionsObject, ProductVersion version)
    {
        // call the generic exit point
        xml = await RuntimeApplication.ExitPoints.BeforeDeserializingObdenixAsync(xml, connectionsObject);

        // Each step runs only for packages older than the version that introduced the change, and
        // a missing version runs every step. The steps run in ascending version order because
        // later steps expect the element names produced by earlier ones.
        if (version == null || version <= new ProductVersion(2, 7))
        {
            // changes in content type names
            if (xml.StartsWith("<ObdeNix ", StringComparison.InvariantCulture))
            {
                // Plain text replacement, so the names are changed wherever they appear, including
                // attribute values and text content.
                xml = xml.Replace("controls:ObdeNix", "controls:Obdenix");
                xml = xml.Replace("using:ObdeNix.", "using:Obdenix.");
            }

            // change in image controls
            xml = xml.Replace("BackgroundImageSource", "Source");

            // changed content types
            xml = xml.Replace("<List ", "<ObdenixList ");
            xml = xml.Replace("</List>", "</ObdenixList>");
            xml = xml.Replace("<Boolean ", "<ObdenixBoolean ");
            xml = xml.Replace("</Boolean>", "</ObdenixBoolean>");
            xml = xml.Replace("<Number ", "<ObdenixNumber ");
            xml = xml.Replace("</Number>", "</ObdenixNumber>");
            xml = xml.Replace("<String ", "<ObdenixString ");
            xml = xml.Replace("</String>", "</ObdenixString>");
        }

        if (version == null || version < new ProductVersion(2, 8))
        {
            xml = UpdateWebDataSources(xml, connectionsObject);
        }

        if (version == null || version < new ProductVersion(2, 15, 2, 1, 331))
        {
            xml = UpdateExcelDataSource(xml, connectionsObject);
        }

        if (version == null || version < new ProductVersion(2, 16))
        {
            xml = SiemensS7Update(xml, connectionsObject);
        }

        if (version == null || version < new ProductVersion(2, 16, 0, 0, 78))
        {
            xml = ChangeTableGridLines(xml);
        }

        if (version == null || version < new ProductVersion(2, 18))
        {
            xml = AddObdenixEdgeAdc(xml);
        }

        // Before 3.8 the ReloadState doesn't exist for CSV lists.
        if (version == null || version < new ProductVersion(3, 8, 0, 0, 40))
        {
            xml = AddReloadState(xml);
        }

        // Before 3.10 the new ReloadState exists
        if (version == null || version < new ProductVersion(3, 10, 0, 1, 71))
        {
            // UpdateReloadState runs before UpdateReloadFlows, which removes
            // TriggerReloadFlowOnDataChange; reversed, QueryLists would lose the value used to
            // choose OnDataflowSource.
            xml = UpdateReloadState(xml);
            xml = UpdateReloadFlows(xml);
        }

        // Before 3.12.2, PDFs are always willingly set to interactive because this was the standard behaviour
        if (version == null || version < new ProductVersion(3, 12, 0, 2, 15))
        {
            xml = SetPdfViewerToInteractive(xml);
        }

        return xml;
    }

    private static string SetPdfViewerToInteractive(string xml)
    {
        using TextReader reader = new StringReader(xml);
        XElement document = XElement.Load(reader);

        // Namespace zwischenspeichern
        XNamespace ns = document.GetDefaultNamespace();

        // After package version 3.12.2 the default value of the attribute IsInteractive is "False". Before every PDF was treated interactively and the attribute doesn't exist.
        bool hasChanges = false;
        // Only screens directly under the root element are searched; PDF viewers anywhere inside a
        // screen's View are found.
        foreach (XElement screen in document.Elements(ns + "Screen"))
        {
            XElement view = screen.Element(ns + "View");
            if (view != null)
            {
                foreach (XElement element in view.Descendants().Where(e => e.Name.LocalName == "ObdenixPDFViewer"))
                {
                    XAttribute isInteractive = element.Attribute("IsInteractive");
                    // Any value other than the exact text "True" is overwritten, which keeps older
                    // PDFs interactive under the new default of False.
                    if (isInteractive == null || !(isInteractive.Value == "True"))
                    {
                        element.SetAttributeValue("IsInteractive", "True");
                        hasChanges = true;
                    }
                }
            }
        }

        // Check if modifications were made, before returning the document, to avoid unnecessary data binding etc..
        // If nothing was changed, return the original XML data
        return hasChanges ? document.ToString() : xml;
    }

    private static string UpdateWebDataSources(string xml, JObject connectionsObject)
    {
        using var reader = new StringReader(xml);
        var xDocument = XElement.Load(reader);

        var ns = xDocument.GetDefaultNamespace();
        var dataElement = xDocument.Element(ns + "Data");
        if (dataElement == null)
        {
            return xml;
        }

        var dataChanged = false;
        foreach (var element in dataElement.Elements())
        {
            switch (element.Name.LocalName)
            {
                case "JSonList":
                case "CsvList":
                case "XmlList":
                    {
                        var uriAttribute = element.Attribute("Uri");
                        // Only absolute URIs are moved onto a connection; relative or missing Uri
                        // values keep the element unchanged.
                        if (uriAttribute == null || !Uri.TryCreate(uriAttribute.Value, UriKind.Absolute, out var uri))
                        {
                            break;
                        }

                        var dataElementName = (string)element.Attribute("Name") ?? element.Name.LocalName;

                        var connection = new UrlResourceConnection
                        {
                            Id = "url-" + dataElementName,
                            Name = dataElementName,
                            Host = $"{uri.Scheme}://{uri.Host}:{uri.Port}"
                        };
                        connectionsObject[connection.Id] = JObject.FromObject(connection);

                        uriAttribute.Remove();
                        element.SetAttributeValue("FileSource", FileSourceType.URL.ToString());
                        element.SetAttributeValue("ConnectionId", connection.Id);
                        element.SetAttributeValue("UrlPath", uri.PathAndQuery);
                        element.SetElementValue(ns + "HttpMethod", "GET");
                        element.SetElementValue(ns + "SkipRows", "0");
                        // Existing headers are kept; a default User-Agent is added only when there
                        // is no Headers element.
                        if (element.Element(ns + "Headers") == null) { element.Add(new XElement(ns + "Headers", new XElement(ns + "User-Agent", "Obdenix"))); }

                        dataChanged = true;
                        break;
                    }
            }
        }

        // Check if modifications were made, before returning the document, to avoid unnecessary data binding etc..
        // If nothing was changed, return the original XML data
        return dataChanged ? xDocument.ToString() : xml;
    }

    private static string UpdateExcelDataSource(string xml, JObject connectionsObject)
    {
        using var reader = new StringReader(xml);
        var xDocument = XElement.Load(reader);

        var ns = xDocument.GetDefaultNamespace();
        var dataElement = xDocument.Element(ns + "Data");
        if (dataElement == null)
        {
            return xml;
        }
        var connections = Runtime.Helpers.JsonHelper.DeserializeConnections(connectionsObject.ToString());

        var dataChanged = false;
        foreach (var element in dataElement.Elements(ns + "ExcelList"))
        {
            var connectionIdElement = element.Element(ns + "ConnectionId");
            if (connectionIdElement == null)
                continue;

            // Skips lists whose connection id is unknown or of another type. The exact type check
            // also excludes subclasses of ExcelConnection.
            if (!(connections?[connectionIdElement.Value] is ExcelConnection connection))
                continue;

            if (connection.GetType() != typeof(ExcelConnection))
                continue;

            element.SetAttributeValue("Source", connection.FileIdentifier);
            element.SetAttributeValue("FileSource", FileSourceType.File.ToString());

            connectionIdElement.Remove();
            // The connection is removed from the JSON once its file is inlined. A second list
            // sharing the same connection still converts because the lookup uses the dictionary
            // deserialized before the loop.
            connectionsObject.Remove(connection.Id);

            dataChanged = true;
        }

        // Check if modifications were made, before returning the document, to avoid unnecessary data binding etc..
        // If nothing was changed, return the original XML data
        return dataChanged ? xDocument.ToString() : xml;
    }

    private static string AddObdenixEdgeAdc(string xml)
    {
        using var reader = new StringReader(xml);
        var xDocument = XElement.Load(reader);

        var ns = xDocument.GetDefaultNamespace();
        var dataElement = xDocument.Element(ns + "Data");
        if (dataElement == null)
        {
            return xml;
        }

        var dataChanged = false;
        foreach (var element in dataElement.Elements(ns + "EdgeList"))
        {
            // A missing EdgeType attribute means an Edge1 device.
            if (!element.Attributes("EdgeType").Any())
            {
                element.SetAttributeValue("EdgeType", "Edge1");
                dataChanged = true;
            }

            var edgeDevicesElement = element.Element(ns + "ObdenixEdgeDevices");

            if (edgeDevicesElement != null)
            {
                var edgeDevicesMappingElement = new XElement(ns + "ObdenixEdgeDevicesMapping");
                foreach (var edgeDevice in edgeDevicesElement.Elements(ns + "EdgeDevice"))
                {
                    var ipAddress = edgeDevice.Element(ns + "IPAddress")?.Value ?? string.Empty;

                    var mappingElement = new XElement(ns + "ObdenixEdgeMappingInfoObject");
                    mappingElement.SetAttributeValue("Name", edgeDevice.Element(ns + "Name")?.Value ?? string.Empty);
                    // These child elements are created without the default namespace, unlike the
                    // mapping element itself.
                    mappingElement.SetElementValue("Hostname", edgeDevice.Element(ns + "Hostname")?.Value ?? string.Empty);
                    mappingElement.SetElementValue("IPAddress", ipAddress);
                    // The old device lists had no separate id, so the IP address doubles as EdgeId
                    // and UseIpAddress is set to True.
                    mappingElement.SetElementValue("EdgeId", ipAddress);
                    mappingElement.SetElementValue("Password", edgeDevice.Element(ns + "Password")?.Value ?? string.Empty);
                    mappingElement.SetElementValue("Username", "Administrator");
                    mappingElement.SetElementValue("EdgeType", "Edge1");
                    mappingElement.SetElementValue("UseIpAddress", "True");

                    edgeDevicesMappingElement.Add(mappingElement);
                }

                edgeDevicesElement.Remove();
                element.Add(edgeDevicesMappingElement);
                dataChanged = true;
            }
        }

        return dataChanged ? xDocument.ToString() : xml;
    }

    private static string SiemensS7Update(string xml, JObject connectionsObject)
    {
        using var reader = new StringReader(xml);
        var xDocument = XElement.Load(reader);

        var ns = xDocument.GetDefaultNamespace();
        var dataElement = xDocument.Element(ns + "Data");
        if (dataElement == null)
        {
            return xml;
        }

        var dataChanged = false;
        foreach (var element in dataElement.Elements())
        {
            // A list that already has a ConnectionId was converted before, so running this step
            // again leaves it alone.
            if (!element.Name.Equals(ns + "S7List") || element.Element(ns + "ConnectionId") != null)
            {
                continue;
            }

            var plcElement = element.Element(ns + "Plc");
            var connection = new S7Connection
            {
                Ip = plcElement?.Element(ns + "Ip")?.Value ?? string.Empty,
                Rack = ParsePlcNumber(plcElement?.Element(ns + "Rack")?.Value),
                Slot = ParsePlcNumber(plcElement?.Element(ns + "Slot")?.Value),
            };
            plcElement?.Remove();

            // Move structs into primitives node. Structs are handled the same as primitives since a multiline node is not supported by the variable filter
            var structElement = element.Element(ns + "Structs");
            if (structElement != null)
            {
                var primitivesElement = element.Element(ns + "Primitives");
                if (primitivesElement == null)
                {
                    primitivesElement = new XElement(ns + "Primitives");
                    element.Add(primitivesElement);
                }

                foreach (var structNode in structElement.Elements())
                {
                    // Struct primitives are appended to the Primitives element, which is created
                    // above when the list has none.
                    foreach (var primitive in structNode.Element(ns + "Primitives")?.Elements() ?? [])
                    {
                        primitivesElement.Add(primitive);
                    }
                }

                structElement.Remove();
            }


            var elementName = element.Element(ns + "Name")?.Value ?? element.Name.LocalName;
            // The connection id comes from the list name, so lists with equal names overwrite one
            // connection.
            connection.Id = "s7-" + elementName;
            connection.Name = elementName;
            connectionsObject[connection.Id] = JObject.FromObject(connection);

            element.Add(new XElement(ns + "ConnectionId", connection.Id));

            dataChanged = true;
        }

        // Check if modifications were made, before returning the document, to avoid unnecessary data binding etc..
        // If nothing was changed, return the original XML data
        return dataChanged ? xDocument.ToString() : xml;
    }
    private static short ParsePlcNumber(string value)
    {
        // Missing or unparsable rack or slot values fall back to 0.
        return short.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) ? parsed : (short)0;
    }


    /**
     * PERFORMANCE: WARNING - Long-running operation
     * 
     * This method can take a significant amount of time to execute for apps with many 
     * CsvList elements.
     * We use System.Xml.Linq.XElement.Load() which parses the ENTIRE XML document into
     * memory as a tree structure. For apps with large XML files and many elements, this can
     * take several seconds and consume significant memory.
     *
     * ReloadState was added to handle the different types of triggers for data reloading.
     */
    private static string AddReloadState(string xml)
    {
        using (var reader = new StringReader(xml))
        {
            var xDocument = XElement.Load(reader);
            var ns = xDocument.GetDefaultNamespace();
            var dataChanged = false;
            var dataElement = xDocument.Element(ns + "Data");

            if (dataElement != null)
            {
                foreach (var csvListElement in dataElement.Elements(ns + "CsvList"))
                {
                    var reloadIntervalElement = csvListElement.Element(ns + "ReloadInterval");
                    var reloadStateElement = csvListElement.Element(ns + "ReloadState");

                    // Only lists that have a ReloadInterval get a ReloadState, and an existing
                    // ReloadState is never overwritten.
                    if (reloadIntervalElement != null && reloadStateElement == null)
                    {
                        dataChanged = true;
                        csvListElement.Add(new XElement(ns + "ReloadState", 0));
                    }
                }
            }

            if (dataChanged)
                xml = xDocument.ToString();
        }

        return xml;
    }

    /**
     * PERFORMANCE: WARNING - Long-running operation
     * 
     * This method can take a significant amount of time to execute for apps with many 
     * screens, data elements, or schemata.
     * We use System.Xml.Linq.XElement.Load() which parses the ENTIRE XML document into
     * memory as a tree structure. For apps with large XML files and many elements, this can
     * take several seconds and consume significant memory.
     */
    private static string UpdateReloadState(string xml)
    {
        using (var reader = new StringReader(xml))
        {
            var xDocument = XElement.Load(reader);
            var ns = xDocument.GetDefaultNamespace();
            var dataChanged = false;
            var dataElement = xDocument.Element(ns + "Data");

            if (dataElement != null)
            {
                // Despite the variable name, every child of Data is visited, not only CsvList
                // elements.
                foreach (var csvListElement in dataElement.Elements())
                {
                    var reloadStateElement = csvListElement.Element(ns + "ReloadState");
                    var reloadInterval = csvListElement.Element(ns + "ReloadInterval")?.Value;
                    var triggerReloadFlowOnDataChange = csvListElement.Element(ns + "TriggerReloadFlowOnDataChange")?.Value;
                    if (reloadStateElement == null)
                    {
                        // the 'QueryList' is the only datasource, that has these attributes
                        // starting with this version only, if the ReloadState is set to 'OnStartup' these two attributes will
                        // always cause a reload at startup
                        var elementName = csvListElement.Name.LocalName;
                        // Only a QueryList that triggered its reload flow on data change is mapped
                        // to OnDataflowSource; this check comes before the interval check so such
                        // a list never becomes Interval.
                        if (elementName == "QueryList" && triggerReloadFlowOnDataChange == "True")
                        {
                            csvListElement.Add(new XElement(ns + "ReloadState", (int)ReloadState.OnDataflowSource));
                            dataChanged = true;
                        }
                        else if (reloadInterval != null)
                        {
                            // A zero interval meant "load once", so it becomes OnStartup; any
                            // other parsable value becomes Interval.
                            var reloadIntervalNum = ParseReloadInterval(reloadInterval);
                            if (reloadIntervalNum == 0)
                            {
                                csvListElement.Add(new XElement(ns + "ReloadState", (int)ReloadState.OnStartup));
                            }
                            else
                            {
                                csvListElement.Add(new XElement(ns + "ReloadState", (int)ReloadState.Interval));
                            }

                            dataChanged = true;
                        }
                    }
                    else
                    {
                        // These rewrites replace the stored text with the enum name and set
                        // dataChanged, so the document is reserialized even when the text is
                        // unchanged.
                        if (reloadStateElement.Value == "OnStartup")
                        {
                            reloadStateElement.Value = ReloadState.OnStartup.ToString();
                            dataChanged = true;
                        }
                        else if (reloadStateElement.Value == "OnReloadFlow")
                        {
                            reloadStateElement.Value = ReloadState.OnReloadFlow.ToString();
                            dataChanged = true;
                        }
                        else if (reloadStateElement.Value == "OnDataflowSource")
                        {
                            reloadStateElement.Value = ReloadState.OnDataflowSource.ToString();
                            dataChanged = true;
                        }
                    }
                }
            }

            if (dataChanged)
                xml = xDocument.ToString();
        }

        return xml;
    }

    /// <summary>
    /// Returns a value that is only compared against zero by the caller: milliseconds for plain
    /// integers, ticks for TimeSpan text, and 1 or 0 for other numbers. For example "5000" gives
    /// 5000, "00:00:05" gives 50,000,000 ticks, "0.5" gives 1 and "abc" gives 0.
    /// </summary>
    private static long ParseReloadInterval(string value)
    {
        // In previous versions the ReloadInterval value was stored as a number (== ms). In newer versions it was switched to TimeSpan.
        // Therefore we have to check if before String.Parse() the value to a TimeSpan. If it fails use the old parsing method.

        // first try to parse a long => previous version logic
        if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
            return result;

        // OK, no long found => try to parse a TimeSpan
        if (TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var timeSpan))
            return timeSpan.Ticks;

        // no TimeSpan either => legacy: try to parse a double
        return (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) && number != 0) ? 1 : 0;
    }

    private static string UpdateReloadFlows(string xml)
    {
        using (var reader = new StringReader(xml))
        {
            var xDocument = XElement.Load(reader);
            var ns = xDocument.GetDefaultNamespace();
            var dataChanged = false;
            var dataElement = xDocument.Element(ns + "Data");

            if (dataElement != null)
            {
                var reloadFlowSettingCollection = dataElement.Element(ns + "ReloadFlowSettingsCollection");

                if (reloadFlowSettingCollection != null)
                {
                    // key = id of the reload flow
                    var dataElementsToReloadFlowTargets = new Dictionary<Guid, Dictionary<string, string>>();
                    var dataElementToTriggerReloadFlowOnDataChange = new Dictionary<string, bool>();

                    foreach (var dataElemet in dataElement.Elements())
                    {
                        if (dataElemet == reloadFlowSettingCollection)
                            continue;

                        // Every child of Data other than the settings collection is expected to
                        // carry a Name attribute; one without it throws here and aborts the whole
                        // load.
                        var dataElementName = dataElemet.Attribute("Name").Value;

                        bool triggerReloadFlowOnDataChange = false;
                        var triggerReloadFlowOnDataChangeElement = dataElemet.Element(ns + "TriggerReloadFlowOnDataChange");
                        if (triggerReloadFlowOnDataChangeElement != null)
                        {
                            if (triggerReloadFlowOnDataChangeElement.Value == "True")
                                triggerReloadFlowOnDataChange = true;

                            triggerReloadFlowOnDataChangeElement.Remove();
                        }
                        // Add throws on a duplicate name, so two data elements with the same Name
                        // make the migration fail rather than silently pick one.
                        dataElementToTriggerReloadFlowOnDataChange.Add(dataElementName, triggerReloadFlowOnDataChange);


                        var reloadFlowTargets = dataElemet.Element(ns + "ReloadFlowTargets");

                        if (reloadFlowTargets != null)
                        {
                            foreach (var target in reloadFlowTargets.Elements())
                            {
                                if (target.Name.LocalName == "Target")
                                {
                                    // FlowId must be a valid Guid; a malformed value throws
                                    // instead of skipping the target.
                                    var flowId = Guid.Parse(target.Attribute("FlowId").Value);
                                    var flowTargetDataElementName = target.Attribute("DataElementName").Value;

                                    if (!dataElementsToReloadFlowTargets.TryGetValue(flowId, out var targetDataElements))
                                    {
                                        targetDataElements = new Dictionary<string, string>();
                                        dataElementsToReloadFlowTargets.Add(flowId, targetDataElements);
                                    }
                                    // Keeps only the first target a data element names for a given
                                    // flow, so duplicate Target entries from the same source
                                    // element cannot fork the chain built below.
                                    if (!targetDataElements.ContainsKey(dataElementName))
                                        targetDataElements.Add(dataElementName, flowTargetDataElementName);
                                }
                            }
                            reloadFlowTargets.Remove();
                        }
                    }

                    var reloadFlows = new XElement(ns + "Flows");
                    foreach (var flowElement in reloadFlowSettingCollection.Elements())
                    {
                        if (flowElement.Name.LocalName == "ReloadFlowSettings")
                        {
                            var flowId = Guid.Parse(flowElement.Attribute("ID").Value);
                            var flowName = flowElement.Attribute("Name").Value;
                            var flowIsEnabled = flowElement.Attribute("IsEnabled").Value == "True";
                            var dataElementName = flowElement.Attribute("StartElement").Value;

                            // A flow without a start element cannot be expressed as a trigger, so
                            // it is logged and dropped from the new Flows list; its targets are
                            // discarded with the old collection.
                            if (string.IsNullOrWhiteSpace(dataElementName))
                            {
                                Log.Error("ReloadFlow '" + flowName + "' is not defined correctly (StartElement is invalid).");
                                continue;
                            }

                            // Start elements that were never seen among the data elements default
                            // to triggering on every reload, not only on data change.
                            if (!dataElementToTriggerReloadFlowOnDataChange.TryGetValue(dataElementName, out var startDataElementTriggerFlowOnDataChange))
                                startDataElementTriggerFlowOnDataChange = false;

                            var flow = new XElement(ns + "Flow");
                            flow.Add(new XAttribute("ID", flowId));
                            flow.Add(new XAttribute("Name", flowName));
                            flow.Add(new XAttribute("IsEnabled", flowIsEnabled));

                            var triggers = new XElement(ns + "Triggers");
                            var startLoadList = new XElement(ns + "List");
                            startLoadList.Add(new XAttribute("Name", dataElementName));
                            startLoadList.Add(new XAttribute("TriggerOnlyOnDataChange", startDataElementTriggerFlowOnDataChange));
                            triggers.Add(startLoadList);
                            flow.Add(triggers);

                            var steps = new XElement(ns + "Steps");

                            if (dataElementsToReloadFlowTargets.TryGetValue(flowId, out var reloadFlowTargetCollection))
                            {
                                // Walks the chain start element -> target -> target for this flow,
                                // one LoadList step per hop. Each element name maps to at most one
                                // target per flow (the first one seen wins, see the ContainsKey
                                // check), so the chain is linear; a cycle such as A -> B -> A
                                // ends the walk before an element would be visited again.
                                var visitedDataElements = new HashSet<string> { dataElementName };
                                while (reloadFlowTargetCollection.TryGetValue(dataElementName, out var nextTargetKey) && visitedDataElements.Add(nextTargetKey))
                                {
                                    dataElementName = nextTargetKey;

                                    if (!dataElementToTriggerReloadFlowOnDataChange.TryGetValue(dataElementName, out var reloadDataElementTriggerFlowOnDataChange))
                                        reloadDataElementTriggerFlowOnDataChange = false;

                                    var reloadStepList = new XElement(ns + "LoadList");
                                    reloadStepList.Add(new XAttribute("Name", dataElementName));
                                    reloadStepList.Add(new XAttribute("ContinueOnlyOnDataChange", reloadDataElementTriggerFlowOnDataChange));
                                    steps.Add(reloadStepList);
                                }
                            }

                            flow.Add(steps);

                            reloadFlows.Add(flow);
                        }
                    }

                    // The old collection is removed and the new Flows element is placed as a
                    // sibling after Data, not inside it, even when no flow could be converted.
                    reloadFlowSettingCollection.Remove();
                    dataElement.AddAfterSelf(reloadFlows);

                    dataChanged = true;
                }
            }

            if (dataChanged)
                xml = xDocument.ToString();
        }

        return xml;
    }
    /**
     * PERFORMANCE: WARNING - Long-running operation
     * 
     * This method can take a significant amount of time to execute for apps with many 
     * TableGrid elements.
     * We use System.Xml.Linq.XElement.Load() which parses the ENTIRE XML document into
     * memory as a tree structure. For apps with large XML files and many elements, this can
     * take several seconds and consume significant memory.
     * 
     * Handles the following attribute changes
     * - ShowRowGridLines Attribute deleted. 
     * - Adds ShowBorder, ShowHorizontalLines, ShowVerticalLines = ShowRowGridLines
     */
    private static string ChangeTableGridLines(string xml)
    {
        using (var reader = new StringReader(xml))
        {
            var xDocument = XElement.Load(reader);

            var ns = xDocument.GetDefaultNamespace();
            var dataChanged = false;
            var screens = xDocument.Elements(ns + "Screen");

            foreach (var screen in screens)
            {
                var view = screen.Element(ns + "View");

                if (view != null)
                {
                    // Only direct children of the first element in the View are checked, so table
                    // grids nested deeper keep ShowRowGridLines.
                    var firstChildOfView = view.Elements().FirstOrDefault();

                    if (firstChildOfView != null)
                    {
                        var allControlsInView = firstChildOfView.Elements();

                        foreach (var control in allControlsInView)
                        {
                            if (control.Name?.LocalName != "ObdenixTableGrid")
                            {
                                continue;
                            }

                            var gridLinesAttribute = control.Attribute("ShowRowGridLines");
                            if (gridLinesAttribute != null)
                            {
                                // Any value other than the exact text "True", for example "true",
                                // is treated as False.
                                var attributeBool = gridLinesAttribute.Value.Equals("True") ? "True" : "False";
                                // Add throws if the grid already carries one of these attributes;
                                // that would mean the package was already half-converted.
                                control.Add(new XAttribute("ShowBorder", attributeBool));
                                control.Add(new XAttribute("ShowHorizontalLines", attributeBool));
                                control.Add(new XAttribute("ShowVerticalLines", attributeBool));

                                gridLinesAttribute.Remove();
                                dataChanged = true;
                            }
                        }
                    }
                }
            }
            if (dataChanged)
                xml = xDocument.ToString();
        }

        return xml;
    }
}
