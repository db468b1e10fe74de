/*
 * Decodes a Base64 UTF-8 block document once and keeps it as plain XML text in Xml. Each public
 * Replace method parses that text, walks the block and field elements, edits matching ones in
 * place and writes the tree back unformatted. ReplaceList and ReplaceColumn find list and column
 * fields through two static tables keyed by block type. ReplaceText and its screen-checked variant
 * rewrite field values and the data or Base64 JSON state attributes of blocks.
 * ReplaceReloadFlowLoadBlock converts reload-flow blocks and chains a flow-start block after each
 * one. Every call reads the Xml left by the previous call, so calls can be chained, and each
 * reports whether anything changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Obdenix.Designer;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks
{
    internal class BlocksXmlUpdater
    {
        /// <summary>
        /// Block types whose list name is held in a single field; the value is that field's name,
        /// which is LIST for every entry. Only ReplaceList consults this table, and it is checked
        /// before _typeName2ListColumnMap, so a type listed in both would use this entry.
        /// </summary>
        private readonly static Dictionary<string, string> _typeName2ListMap = new Dictionary<string, string>
        {
            {"pb_add_listitem_fix","LIST"},
            {"pb_box_clear_listitems","LIST"},
            {"pb_box_add_listitem_fix","LIST"},
            {"pb_box_insert_listitem_fix","LIST"},
            {"pb_box_remove_listitem_fix","LIST"},
            {"pb_box_set_listitem_fix","LIST"},
            {"pb_edge_get_list_count","LIST"},
            {"pb_edge_get_listitem_boolean_column","LIST"},
            {"pb_edge_get_listitem_string_column","LIST"},
            {"pb_edge_playsound","LIST"},
            {"pb_edge_setoutputpin","LIST"},
            {"pb_export_csv_obdenixlistelement","LIST"},
            {"pb_get_list","LIST"},
            {"pb_get_listitem","LIST"},
            {"pb_get_listitem_index","LIST" },
            {"pb_hublist_add_listitem_fix","LIST"},
            {"pb_hublist_add_listitem_fix_with_return","LIST"},
            {"pb_hublist_add_variablelist","LIST"},
            {"pb_hublist_clear_list","LIST"},
            {"pb_hublist_remove_listitem_fix","LIST"},
            {"pb_hublist_set_listitem_fix","LIST"},
            {"pb_hub_send_alert_fix","LIST"},
            {"pb_insert_listitem_fix","LIST"},
            {"pb_list_addlist","LIST"},
            {"pb_box_clear_copytolist","LIST"},
            {"pb_list_count","LIST"},
            {"pb_list_member","LIST"},
            {"pb_list_method","LIST"},
            {"pb_remove_listitem_all","LIST"},
            {"pb_remove_listitem","LIST"},
            {"pb_s7_set_variable","LIST"},
            {"pb_set_list_property","LIST"},
            {"pb_microsoft_sharepoint_add_entry","LIST"},
            {"pb_microsoft_sharepoint_add_entry_with_return_value","LIST"},
            {"pb_microsoft_sharepoint_remove_entry","LIST"},
            {"pb_microsoft_sharepoint_set_entry","LIST"},
        };

        /// <summary>
        /// Block types that carry both a list field and a column field. ReplaceList uses only
        /// ListField from here, while ReplaceColumn uses both so that a column is renamed only
        /// inside blocks that refer to the named list.
        /// </summary>
        private readonly static Dictionary<string, (string ListField, string ColumnField)> _typeName2ListColumnMap = new Dictionary<string, (string, string)>()
        {
            {"pb_box_set_boolean_index", ("LIST","COLUMN") },
            {"pb_box_set_number_index", ("LIST","COLUMN") },
            {"pb_box_set_string_index", ("LIST", "COLUMN") },
            {"pb_edge_get_listitem_inputoutput",("LIST","COLUMN")},
            {"pb_get_listitem_boolean_column",("LIST","COLUMN")},
            {"pb_get_listitem_boolean_column_index",("LIST","COLUMN")},
            {"pb_get_listitem_column",("LIST","COLUMN")},
            {"pb_get_listitem_column_index",("LIST","COLUMN")},
            {"pb_get_listitem_number_column",("LIST","COLUMN")},
            {"pb_get_listitem_number_column_index",("LIST","COLUMN")},
            {"pb_get_listitem_string_column",("LIST","COLUMN")},
            {"pb_get_listitem_string_column_index",("LIST","COLUMN")},
            {"pb_list_aggregate_method_fix",("LIST","COLUMN")},
            {"pb_list_contains",("LIST","COLUMN")},
            {"pb_list_indexof",("LIST","COLUMN")},
            {"pb_list_lastindexof",("LIST","COLUMN")},
            {"pb_list_sort",("LIST","COLUMN")},
            {"pb_remove_listitems_where",("LIST","COLUMN")},
            {"pb_set_listitem_boolean_column",("LIST","COLUMN")},
            {"pb_set_listitem_boolean_column_index",("LIST","COLUMN")},
            {"pb_set_listitem_column",("LIST","COLUMN")},
            {"pb_set_listitem_column_index",("LIST","COLUMN")},
            {"pb_set_listitem_number_column",("LIST","COLUMN")},
            {"pb_set_listitem_number_column_index",("LIST","COLUMN")},
            {"pb_set_listitem_string_column",("LIST","COLUMN")},
            {"pb_set_listitem_string_column_index",("LIST","COLUMN")},
        };

        /// <summary>
        /// Current document as plain XML, not Base64. Each Replace method that finds non-empty text
        /// reassigns it with an unformatted serialization even when nothing matched, so whitespace
        /// and formatting of the input can change after any call.
        /// </summary>
        public string Xml { get; protected set; }

        public BlocksXmlUpdater(string xmlBase64)
        {
            // Invalid Base64 makes Convert.FromBase64String throw a FormatException, and the bytes
            // are read as UTF-8. No XML parsing happens here, so malformed XML only surfaces when
            // a Replace method calls XElement.Parse.
            Xml = Encoding.UTF8.GetString(Convert.FromBase64String(xmlBase64.GetOrThrowIfNull(nameof(xmlBase64))));
        }

        public bool ReplaceList(string oldList, string newList)
        {
            var isUpdated = false;
            // An empty document is left untouched and reports false; otherwise parse errors from
            // XElement.Parse propagate to the caller.
            if (Xml.Length > 0)
            {
                var root = XElement.Parse(Xml);
                // Descendants walks the whole tree, so blocks nested in statement, value or next
                // elements are visited too. The match is on local name only, so any namespace is
                // accepted, and the loop does not stop at the first hit: every matching block is
                // updated.
                foreach (var xblock in root.Descendants())
                {
                    if (xblock.Name.LocalName == "block")
                    {
                        var typeName = xblock.AttributeValueOrDefault("type");
                        if (ReplaceListInBlock(typeName, xblock, oldList, newList))
                        {
                            isUpdated = true;
                        }
                    }
                }
                Xml = root.ToString(SaveOptions.DisableFormatting | SaveOptions.OmitDuplicateNamespaces);
            }
            return isUpdated;
        }

        /// <summary>
        /// Chooses the list field name from the block's type, trying _typeName2ListMap first and
        /// then the ListField of _typeName2ListColumnMap. Types found in neither table return false
        /// without being touched.
        /// </summary>
        protected virtual bool ReplaceListInBlock(string typeName, XElement blockXml, string oldList, string newList)
        {
            if (_typeName2ListMap.TryGetValue(typeName, out var listField))
            {
                return ReplaceListInBlock(blockXml, listField, oldList, newList);
            }
            else if (_typeName2ListColumnMap.TryGetValue(typeName, out var listname2ColumnMap))
            {
                return ReplaceListInBlock(blockXml, listname2ColumnMap.ListField, oldList, newList);
            }
            return false;
        }

        /// <summary>
        /// Looks only at direct child elements. A field whose name matches listField
        /// case-insensitively is rewritten only if its whole text equals oldList exactly and
        /// case-sensitively. The method returns after the first replacement, so at most one field
        /// per block changes. Example: a pb_list_count block with LIST='Orders' and
        /// ReplaceList('Orders','Sales') ends with LIST='Sales', while 'orders' would not match.
        /// </summary>
        protected virtual bool ReplaceListInBlock(XElement blockXml, string listField, string oldList, string newList)
        {
            foreach (var xlistField in blockXml.Elements())
            {
                if (IsFieldAndEqualsTo(xlistField, listField) && ReplaceTextInField(xlistField, oldList, newList))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Renames a column only in blocks whose list field names the given list, so columns with
        /// the same name in other lists are left alone. Only block types in _typeName2ListColumnMap
        /// are considered.
        /// </summary>
        public bool ReplaceColumn(string list, string oldColumn, string newColumn)
        {
            var isUpdated = false;
            if (Xml.Length > 0)
            {
                var root = XElement.Parse(Xml);
                foreach (var xblock in root.Descendants())
                {
                    if (xblock.Name.LocalName == "block")
                    {
                        var typeName = xblock.AttributeValueOrDefault("type");
                        if (ReplaceColumnInBlock(typeName, xblock, list, oldColumn, newColumn))
                        {
                            isUpdated = true;
                        }
                    }
                }
                Xml = root.ToString(SaveOptions.DisableFormatting | SaveOptions.OmitDuplicateNamespaces);
            }
            return isUpdated;
        }

        protected virtual bool ReplaceColumnInBlock(string typeName, XElement blockXml, string list, string oldColumn, string newColumn)
        {
            if (_typeName2ListColumnMap.TryGetValue(typeName, out var listAndColumn))
            {
                return ReplaceColumnInBlock(blockXml, listAndColumn.ListField, list, listAndColumn.ColumnField, oldColumn, newColumn);
            }
            return false;
        }

        /// <summary>
        /// Scans direct children once. It records whether the list field equals list and remembers
        /// the column field whose text equals oldColumn; both comparisons ignore case. The early
        /// break only happens when the column follows the list; otherwise the loop runs to the end.
        /// If the list never matched, the column is not touched. If no column matched, xcolumn
        /// stays null and ReplaceTextInField returns false.
        /// </summary>
        protected virtual bool ReplaceColumnInBlock(XElement blockXml, string listField, string list, string columnField, string oldColumn, string newColumn)
        {
            var isListOkay = false;
            XElement xcolumn = null;
            foreach (var xel in blockXml.Elements())
            {
                if (IsFieldAndEqualsTo(xel, listField, list))
                {
                    isListOkay = true;
                }
                else if (IsFieldAndEqualsTo(xel, columnField, oldColumn))
                {
                    xcolumn = xel;
                    if (isListOkay)
                    {
                        break;
                    }
                }
            }
            if (isListOkay)
            {
                // The final write uses ReplaceTextInField's exact comparison. A column found
                // case-insensitively is therefore only renamed when its case matches too: with
                // COLUMN='Qty', ReplaceColumn(list,'qty','Amount') finds the field but changes
                // nothing and returns false.
                if (ReplaceTextInField(xcolumn, oldColumn, newColumn))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for an element named field (in any namespace) whose name attribute equals name,
        /// ignoring case. A null element, an empty name argument or a field without a name
        /// attribute gives false.
        /// </summary>
        protected virtual bool IsFieldAndEqualsTo(XElement xml, string name)
        {
            if (xml?.Name.LocalName == "field" && name.IsNotNullOrEmpty())
            {
                var fieldName = xml.AttributeValueOrDefault("name");
                if (fieldName.IsNotNullOrEmpty() && fieldName.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as the two-argument overload, plus the field's text must equal value, ignoring
        /// case. A null value never matches.
        /// </summary>
        protected virtual bool IsFieldAndEqualsTo(XElement xml, string name, string value)
        {
            if (xml?.Name.LocalName == "field" && name.IsNotNullOrEmpty())
            {
                var fieldName = xml.AttributeValueOrDefault("name");
                if (fieldName.IsNotNullOrEmpty() && fieldName.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    if (xml.Value?.Equals(value, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces text across the whole document, regardless of list or block type. Every block
        /// has its data or state attribute rewritten by substring, and every field whose whole
        /// value equals oldText is set to newText. Fields are reached directly by the descendant
        /// walk, so fields inside blocks go through ReplaceTextInField, not ReplaceTextInBlock.
        /// </summary>
        public bool ReplaceText(string oldText, string newText)
        {
            var isUpdated = false;
            if (Xml.Length > 0)
            {
                var root = XElement.Parse(Xml);
                foreach (var el in root.Descendants())
                {
                    if (el.Name.LocalName == "block")
                    {
                        if (ReplaceTextInBlock(el, oldText, newText))
                        {
                            isUpdated = true;
                        }
                    }
                    else if (el.Name.LocalName == "field")
                    {
                        if (ReplaceTextInField(el, oldText, newText))
                        {
                            isUpdated = true;
                        }
                    }
                }
                Xml = root.ToString(SaveOptions.DisableFormatting | SaveOptions.OmitDuplicateNamespaces);
            }
            return isUpdated;
        }

        /// <summary>
        /// Works like ReplaceText, but only on blocks whose data attribute contains screenName as a
        /// case-sensitive substring. A field is edited only when its nearest enclosing block passes
        /// that test. Blocks without a data attribute, and their fields, are skipped even if their
        /// state would have matched.
        /// </summary>
        public bool ReplaceTextWithScreenCheck(string oldText, string newText, string screenName)
        {
            var isUpdated = false;
            if (Xml.Length > 0)
            {
                var root = XElement.Parse(Xml);
                foreach (var el in root.Descendants())
                {
                    if (el.Name.LocalName == "block")
                    {
                        var dataAttr = el.Attribute("data");
                        var attrValue = dataAttr?.Value;
                        if (!string.IsNullOrEmpty(attrValue) && attrValue.Contains(screenName) && ReplaceTextInBlock(el, oldText, newText))
                        {
                            isUpdated = true;
                        }
                    }
                    else if (el.Name.LocalName == "field")
                    {
                        // Ancestors runs from the parent outward, so FirstOrDefault yields the
                        // closest enclosing block rather than an outer one.
                        var ancestor = el.Ancestors().FirstOrDefault(e => e.Name.LocalName == "block");
                        var ancestorAttr = ancestor?.Attribute("data");
                        var ancestorAttrValue = ancestorAttr?.Value;
                        if (!string.IsNullOrEmpty(ancestorAttrValue) && ancestorAttrValue.Contains(screenName) && ReplaceTextInField(el, oldText, newText))
                        {
                            isUpdated = true;
                        }
                    }
                }
                Xml = root.ToString(SaveOptions.DisableFormatting | SaveOptions.OmitDuplicateNamespaces);
            }
            return isUpdated;
        }

        /// <summary>
        /// The data attribute takes priority: when a block has one, the state attribute is not
        /// examined at all. In data, every occurrence of oldText is replaced as a substring, so
        /// 'a~Screen1~b' with Screen1 replaced by Main becomes 'a~Main~b'.
        /// </summary>
        protected virtual bool ReplaceTextInBlock(XElement blockXml, string oldText, string newText)
        {
            blockXml.ThrowIfNameAndTypeIsNotValid("block");

            var isUpdated = false;
            var dataAttr = blockXml.AttributeValueOrDefault("data");
            if (dataAttr != null)
            {
                if (dataAttr.Contains(oldText))
                {
                    blockXml.SetAttributeValue("data", dataAttr.Replace(oldText, newText));
                    isUpdated = true;
                }
            }
            else
            {
                var stateAttr = blockXml.AttributeValueOrDefault("state");
                if (stateAttr != null)
                {
                    // The state attribute is Base64 of a JSON object with string values.
                    // DecodeStateValues gives null when the JSON is the literal null, and that
                    // skips the block.
                    var stateValues = DecodeStateValues(stateAttr);
                    if (stateValues != null)
                    {
                        // Copies every entry into a new dictionary, rewriting only the values that
                        // contain oldText. The attribute is re-encoded only if at least one value
                        // changed, so untouched blocks keep their original state text.
                        var replaceState = new Dictionary<string, string>();
                        var isStateChanged = false;
                        foreach (var kvp in stateValues)
                        {
                            if (kvp.Value.Contains(oldText))
                            {
                                isStateChanged = true;
                                replaceState.Add(kvp.Key, kvp.Value.Replace(oldText, newText));
                            }
                            else
                            {
                                replaceState.Add(kvp.Key, kvp.Value);
                            }
                        }

                        if (isStateChanged)
                        {
                            var enc = EncodeStateValue(replaceState);
                            blockXml.SetAttributeValue("state", enc);
                            isUpdated = true;
                        }
                    }
                }
            }
            return isUpdated;
        }

        /// <summary>
        /// Uses a whole-value, case-sensitive match: 'Tank 1' is replaced for oldText 'Tank 1' but
        /// not inside 'Tank 10'. Setting Value replaces any child nodes of the field with a single
        /// text node. A null element returns false, so callers can pass a field that was not found.
        /// </summary>
        protected virtual bool ReplaceTextInField(XElement fieldXml, string oldText, string newText)
        {
            if (fieldXml == null)
            {
                return false;
            }

            fieldXml.ThrowIfNameAndTypeIsNotValid("field");

            var isUpdated = false;

            if (fieldXml.Value == oldText)
            {
                fieldXml.Value = newText;
                isUpdated = true;
            }

            return isUpdated;
        }

        /// <summary>
        /// Rewrites every block of type pb_reloadflow_load, matched by full name in
        /// Constants.XmlNamespace, unlike the other methods, which ignore namespaces. The flow name
        /// comes only from the block's first field child, and only if that field is named
        /// RELOADFLOW, compared case-sensitively here.
        /// </summary>
        public bool ReplaceReloadFlowLoadBlock(FlowInfoCollection flows)
        {
            var isUpdated = false;
            if (Xml.Length > 0)
            {
                var root = XElement.Parse(Xml);
                var ns = (XNamespace)Constants.XmlNamespace;
                var xblocks = root.Descendants(ns + "block");
                foreach (var xblock in xblocks)
                {
                    var type = xblock.AttributeValueOrDefault("type");
                    if (type != null && type == "pb_reloadflow_load")
                    {
                        string flowName = null;
                        var xfield = xblock.Element(ns + "field");
                        if (xfield != null)
                        {
                            var fieldName = xfield.AttributeValueOrDefault("name");
                            if (fieldName != null && fieldName == "RELOADFLOW")
                            {
                                flowName = xfield.Value;

                                if (flowName.IsNotNullOrWhiteSpace())
                                {
                                    // Flows are matched by name ignoring case; a null flow entry
                                    // or a null name is compared as an empty string.
                                    var flow = flows.FirstOrDefault(f => (f?.Name ?? string.Empty).Equals(flowName, StringComparison.OrdinalIgnoreCase));
                                    if (flow != null)
                                    {
                                        // Only when the flow has a ListFlowTriggerInfo trigger is
                                        // the block turned into a pb_list_method block, with a
                                        // fixed data string and a LIST field holding the first
                                        // such trigger's name. Otherwise the block keeps its type
                                        // and field.
                                        var listFlowtrigger = flow.Triggers.FirstOrDefault(t => t is ListFlowTriggerInfo) as ListFlowTriggerInfo;
                                        if (listFlowtrigger != null)
                                        {
                                            xblock.Attribute("type").Value = "pb_list_method";
                                            xblock.Add(new XAttribute("data", "BS_reloadandawait_list_LIST~reloadandawait~True~False~True"));
                                            xfield.Attribute("name").Value = "LIST";
                                            xfield.Value = listFlowtrigger.Name;
                                        }
                                    }
                                }
                            }
                        }

                        // This part runs for every pb_reloadflow_load block, whether or not a flow
                        // or trigger was found, so isUpdated becomes true as soon as one such
                        // block exists. A pb_flow_start block is inserted right after the block.
                        // It gets a fresh 32-hex-digit id and a FLOW field holding the original
                        // flow name, or empty if there was none.
                        var newBlockId = Guid.NewGuid().ToString("N");
                        var xflowstart = new XElement(ns + "block", new XAttribute("type", "pb_flow_start"), new XAttribute("id", newBlockId));
                        xfield = new XElement(ns + "field", new XAttribute("name", "FLOW"));
                        xfield.Value = flowName ?? string.Empty;
                        xflowstart.Add(xfield);
                        // The block's existing next chain is detached and hung under the new
                        // block, so a chain A -> B becomes A -> pb_flow_start -> B and nothing
                        // downstream is lost.
                        var xnext = xblock.Element(ns + "next");
                        if (xnext != null)
                        {
                            xnext.Remove();
                            xflowstart.Add(xnext);
                        }

                        xnext = new XElement(ns + "next");
                        xblock.Add(xnext);
                        xnext.Add(xflowstart);
                        isUpdated = true;
                    }
                }
                Xml = root.ToString(SaveOptions.DisableFormatting | SaveOptions.OmitDuplicateNamespaces);
            }
            return isUpdated;
        }

        /// <summary>
        /// Inverse of DecodeStateValues: the dictionary becomes JSON, then UTF-8 bytes, then
        /// Base64.
        /// </summary>
        protected virtual string EncodeStateValue(Dictionary<string, string> state)
        {
            var stateAsString = JsonConvert.SerializeObject(state);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(stateAsString));
        }

        /// <summary>
        /// When IsNotNullOrEmpty is false, an empty dictionary is returned instead of null. Invalid
        /// Base64 throws a FormatException, and invalid JSON makes the deserializer throw.
        /// </summary>
        protected virtual Dictionary<string, string> DecodeStateValues(string encodedState)
        {
            if (encodedState.IsNotNullOrEmpty())
            {
                var byteArray = Convert.FromBase64String(encodedState);
                var str = Encoding.UTF8.GetString(byteArray);
                var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(str);
                return values;
            }
            return new Dictionary<string, string>();
        }
    }
}
