/*
 * Builds the tree of snippet nodes that the script editor shows. CreateSnippets reads the editor
 * control's mode and fills a new collection with either block items or Lua items, never both. For
 * Lua, sections are appended in a fixed order, and that order is the order they appear in. The
 * data section asks several helpers for content, sums the counts they return, and adds its root
 * only when that sum is positive. The dataflow helper reads CurrentAdditionalDataType and
 * CurrentAdditionalData, so callers must set both before building.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using Obdenix.BuildingBlocks;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using Obdenix.Localization;
using S = Obdenix.Resources;

namespace Obdenix.Designer.Scripting
{
    internal partial class SnippetsCollection
    {
        #region Fields
        private GroupSnippetNodeItem _blockVariablesItem;
        private SavedBlockCollection _savedBlocks;
        private BlockFirstLevelSnippetNodeItem _savedBlocksNode;
        #endregion

        #region Properties
        public Type ScriptType { get; set; }
        public Type MockType { get; set; }
        public PackageInfo Package { get; set; }

        public object MockData { get; set; }
        public object ScriptData { get; set; }

        public int CurrentScreenIndex { get; set; }

        /// <summary>
        /// Read as a Tuple of row user data, element type and query list info, but only when
        /// CurrentAdditionalDataType is Dataflow.
        /// </summary>
        public object CurrentAdditionalData { get; set; }

        public IScriptEventArgs ScriptEventArgs { get; set; }

        /// <summary>
        /// Must be assigned before CreateSnippets is called, because its IsBlocksEditorActivated is
        /// read without a null check.
        /// </summary>
        public IScriptEditorControl EditorControl { get; set; }

        public LuaSnippetsAdditionalDataTypes CurrentAdditionalDataType { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Each call returns a new collection, so earlier results are not changed by a later build.
        /// </summary>
        public ObservableCollection<SnippetNodeItem> CreateSnippets()
        {
            var result = new ObservableCollection<SnippetNodeItem>();

            if (EditorControl.IsBlocksEditorActivated)
            {
                AddBlockItems(result);

            }
            else
            {
                AddLuaItems(result);
            }

            return result;
        }

        /// <summary>
        /// Appends into the caller's collection rather than replacing it, so items already present
        /// stay ahead of the new sections.
        /// </summary>
        public void AddLuaItems(ObservableCollection<SnippetNodeItem> codeSnippets)
        {
            // Daten stehen immer oben
            this.AddLuaItemsForMainData(codeSnippets);

            // Resourcen und Formulare als nächstes
            this.AddLuaItemsForResources(codeSnippets);
            AddLuaItemsForControls(codeSnippets);

            // dann Funktionen
            this.AddLuaItemsForFunctions(codeSnippets);

            // und immer ganz unten das Zeugs, das wir immer brauchen
            AddLuaItemsForBasics(codeSnippets);
        }

        public void AddLuaItemsForMainData(ObservableCollection<SnippetNodeItem> codeSnippets)
        {
            // Each helper adds its nodes under mainData and returns a count. The dataflow helper
            // shown returns 0 or 1.
            int anzElements = 0;

            var mainData = new LuaFirstLevelSnippetNodeItem(S._General_DATA_1_2_3) { IsExpanded = true };

            anzElements += this.AddLuaItemsForDataThisDataflow(mainData);
            anzElements += this.AddLuaItemsForDataThisEvent(mainData);
            anzElements += this.AddLuaItemsForDataTemplateParameters(mainData);
            anzElements += this.AddLuaItemsForDataFunctionScriptParameters(mainData);
            anzElements += this.AddLuaItemsForDataNode(mainData);
            anzElements += this.AddLuaItemsForDataflowsNode(mainData); //subdataflows
            anzElements += this.AddLuaItemsForVariablesNode(mainData);
            anzElements += this.AddLuaItemsForFlowsNode(mainData);

            // Keeps an empty data root out of the tree when no helper reported any content.
            if (anzElements > 0)
                codeSnippets.Add(mainData);
        }

        /// <summary>
        /// Returns 1 whenever the type is Dataflow, even when the additional data is missing or has
        /// another shape, and returns 0 otherwise without touching node.
        /// </summary>
        public int AddLuaItemsForDataThisDataflow(SnippetNodeItem node)
        {
            if (this.CurrentAdditionalDataType == LuaSnippetsAdditionalDataTypes.Dataflow)
            {
                var group = node.AddMainGroup(S._General_Parameter, S.SnippetsCollection_ParameterDataOfTheDataflow_);
                group.IsExpanded = true;
                // Added before the tuple check, so the parameter group always has at least the row
                // index.
                group.AddNumberProperty(S._General_GetIndex, S.SnippetsCollection_TheIndexOfTheCurrentRow_, "index", SnippetScope.Both);

                // If the object is not exactly this Tuple shape, the as-cast gives null and only
                // the index entry is added.
                var td = this.CurrentAdditionalData as Tuple<ObjectElementUserData, DataElementInfoTypes, QueryListElementInfo>;

                if (td != null)
                {
                    var currentGroup = group.AddGroup(S.SnippetsCollection_GetItem, S.SnippetsCollection_TheValuesOfTheCurrentRow_);
                    currentGroup.IsExpanded = true;
                    var nextGroup = group.AddGroup(S.SnippetsCollection_GetNextItem, S.SnippetsCollection_GetNextItem_Description);
                    var prevGroup = group.AddGroup(S.SnippetsCollection_GetPreviousItem, S.SnippetsCollection_GetPreviousItem_Description);
                    // The exists checks are added even when the row has no properties, so next and
                    // previous groups are never empty.
                    nextGroup.AddMethod(S.SnippetsCollection_ItemExists, S.SnippetsCollection_NextItemExists_Description, "item.nextitemexists()", string.Empty, ReturnType.Void);
                    prevGroup.AddMethod(S.SnippetsCollection_ItemExists, S.SnippetsCollection_PreviousItemExists_Description, "item.previousitemexists()", string.Empty, ReturnType.Void);

                    if (td.Item1 != null && td.Item1.PropertyCount > 0)
                    {
                        var properties = td.Item1.Value.Properties;
                        if (properties != null)
                        {
                            // Add filter parameter
                            var parameters = new List<string>();
                            // Builds a sample filter from at most the first two properties. For
                            // Name (string), Price (double) and Active (bool) it gives "Name =
                            // 'xyz', Price = 123", and the next snippet becomes item.nextitem({
                            // Name = 'xyz', Price = 123 }).
                            foreach (DataElementInfo prop in properties)
                            {
                                // Doubles get a number literal and bools get true. Every other
                                // type falls back to a quoted string literal.
                                string txt = (prop.Type == typeof(double)) ? "123" :
                                            (prop.Type == typeof(bool)) ? "true" :
                                            "'xyz'";
                                parameters.Add(prop.Name + " = " + txt);
                                if (parameters.Count == 2)
                                {
                                    break;
                                }
                            }
                            // With no properties there is nothing to filter on, so the ByFilter
                            // entries are left out.
                            if (parameters.Count > 0)
                            {
                                string properbiesText = string.Join(", ", parameters);
                                nextGroup.AddMethod(S.SnippetsCollection_ByFilter, S.SnippetsCollection_ByFilter_Description, "item.nextitem({ " + properbiesText + " })", string.Empty, ReturnType.Void);
                                prevGroup.AddMethod(S.SnippetsCollection_ByFilter, S.SnippetsCollection_ByFilter_Description, "item.previousitem({ " + properbiesText + " })", string.Empty, ReturnType.Void);
                            }


                            // Unlike the filter loop, this one walks every property and adds three
                            // entries for each: one on the current row, one through nextitem() and
                            // one through previousitem().
                            foreach (DataElementInfo prop in properties)
                            {
                                currentGroup.AddProperty(prop.Name, prop.Name, "item." + prop.Name, prop.Type);
                                nextGroup.AddProperty(prop.Name, prop.Name, "item.nextitem()." + prop.Name, prop.Type);
                                prevGroup.AddProperty(prop.Name, prop.Name, "item.previousitem()." + prop.Name, prop.Type);
                            }
                        }
                    }

                    var tdata = td.Item3;
                    if (tdata != null && tdata.Parameters != null && tdata.Parameters.Count > 0)
                    {
                        var paramGroup = group.AddGroup(S.SnippetsCollection_QueryListParameters, S.SnippetsCollection_TheParametersOfTheCurrentDataflow_);

                        foreach (QueryListElementParameterInfo param in tdata.Parameters)
                        {
                            // Defaults to string. Only Number and Boolean map to double and bool,
                            // so any other parameter type is shown as string.
                            Type type = typeof(string);
                            switch (param.Type)
                            {
                                case QueryListElementParameterInfoTypes.Number:
                                    type = typeof(double);
                                    break;
                                case QueryListElementParameterInfoTypes.Boolean:
                                    type = typeof(bool);
                                    break;
                            }
                            // The inserted text is the bare parameter name, without the item.
                            // prefix used for row values.
                            paramGroup.AddProperty(param.Name, param.Name, param.Name, type);
                        }
                    }
                }

                // Reports a single top-level contribution no matter how many groups and properties
                // were added above.
                return 1;

            }

            return 0;
        }
        #endregion
    }
}
