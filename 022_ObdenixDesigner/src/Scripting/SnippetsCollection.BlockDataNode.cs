/*
 * Builds sections of a tree of script block snippets. Each public method appends at most one main
 * group node, with nested sub-groups and leaf snippet items, under the caller's node. Each method
 * returns 1 when it added a group and 0 when it added nothing, so a caller can count the sections
 * produced. A leaf's Block is one of three things: a bare block type, a "type|arg~arg" string with
 * tilde-separated arguments, or text built by an XmlBlocks helper. Leaves often carry a DataType
 * for the value the block yields. The template-parameter, function-script, flow and edge-input
 * items depend on designer context, ScriptData or Package content, while the other sections are
 * fixed. Every node created here gets ParentNode set to the node it is added under.
 */
#region using directives

using System.Linq;
using Obdenix.BuildingBlocks;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels;

#endregion

namespace Obdenix.Designer.Scripting;

internal partial class SnippetsCollection
{
    /// <summary>
    /// Adds a group for the list or tile view open in the template designer, with a row-number item
    /// and one getter per column of its data source. It returns 0 and leaves node untouched unless
    /// three things hold: the designer is active, the combined context model is a ListView2Info or
    /// TileView2Info, and some screen in Package contains that control or the sub-model.
    /// </summary>
    public int AddBlockItemsForDataTemplateParameters(SnippetNodeItem node)
    {
        // All three values are read with GetCombined. The model is cast with "as", so any other
        // model type becomes null and leads to the final return 0.
        var hasTemplateDesignerActive = ObjectContext.GetCombined<bool>(ObjectContextID.TemplateDesignerActive);
        var controlInfo = ObjectContext.GetCombined<object>(ObjectContextID.TemplateDesignerSModel) as ControlInfo;
        // The sub-model is kept as a plain object and is used only as a second candidate in the
        // owning-screen search below.
        var controlSubInfo = ObjectContext.GetCombined<object>(ObjectContextID.TemplateDesignerSubMdl) as object;
        if (hasTemplateDesignerActive && controlInfo != null &&
            (controlInfo is ListView2Info || controlInfo is TileView2Info))
        {
            // The label and tooltip resource keys are chosen by control kind. A ListView2Info
            // gives the styled-list texts, and a TileView2Info gives the tile-collection texts.
            var nodeName = controlInfo is ListView2Info
                ? ResourcesHelper.GetValue("SnippetsCollection_ThisStyledList")
                : ResourcesHelper.GetValue("SnippetsCollection_ThisStyledTileCollection");
            var nodeToolTip = controlInfo is ListView2Info
                ? ResourcesHelper.GetValue("SnippetsCollection_ElementsOfThisStyledList")
                : ResourcesHelper.GetValue("SnippetsCollection_ElementsOfThisStyledTileCollection");

            // The group already points to node as its parent but is not added to node yet. The
            // early return below therefore discards it without changing the tree.
            var groupSnippet = new BlockMainGroupSnippetNodeItem(nodeName, nodeToolTip, "#F5EDE9", "#99451F")
                { ParentNode = node, IsExpanded = true };

            ScreenInfo templateScreen = null;

            // The first screen whose Controls holds the control, or the sub-model when that is not
            // null, is taken, and break stops at that match. Its Title is needed by every block
            // string in this group.
            foreach (var screen in Package.Screens)
                if (screen.Controls.Contains(controlInfo) || (controlSubInfo != null && screen.Controls.Contains(controlSubInfo)))
                {
                    templateScreen = screen;
                    break;
                }

            // Without an owning screen no block string can name it, so the method returns 0 before
            // any items are built.
            if (templateScreen == null)
                return 0;

            // The row-number block has the form "type|screenTitle~controlName". For a screen
            // titled "Main" and a control named "List1" it becomes
            // "pb_get_view_current_index|Main~List1" and yields a double.
            groupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_GetRowNumber_1")
                { ParentNode = groupSnippet, Block = $"pb_get_view_current_index|{templateScreen.Title}~{controlInfo.Name}", DataType = typeof(double) });

            // A list element stored in the context under TemplateDesignerSource takes precedence.
            // It is read with Get rather than GetCombined, and only when it is null is the element
            // resolved from the control's Source.
            var tmpValListElem =
                ObjectContext.Get<ListElementInfo>(ObjectContextID.TemplateDesignerSource);

            // The pattern variable exposes the ListView2Info-specific Source while controlInfo
            // keeps serving the Name used in the block strings.
            if (controlInfo is ListView2Info listViewInfo)
            {
                // Source is stored wrapped in braces, and trimming yields the key into
                // Data.Elements, so "{Orders}" becomes "Orders". The "as" cast gives null when the
                // element is not a ListElementInfo.
                if (tmpValListElem == null)
                    tmpValListElem =
                        MainWindow.Current.ViewModel.Package.Data.Elements[listViewInfo.Source.TrimStart('{').TrimEnd('}')] as
                            ListElementInfo;
                // When no list element was found, no column items are added, but the group still
                // holds the row-number item and the method returns 1. Each column produces
                // "pb_get_listview_column|Title~Name~list~Column~DataType". For column "Price" of
                // List1 on Main, that is "pb_get_listview_column|Main~List1~list~Price~" followed
                // by the column's DataType text.
                if (tmpValListElem != null)
                    foreach (var listViewProp in tmpValListElem.Columns)
                        groupSnippet.Children.Add(
                            new BlockSnippetNodeItem(listViewProp.Name)
                            {
                                ParentNode = groupSnippet,
                                Block = $"pb_get_listview_column|{templateScreen.Title}~{controlInfo.Name}~list~{listViewProp.Name}~{listViewProp.DataType}",
                                DataType = ConvertToBlockDataType(listViewProp.DataType)
                            });
            }
            else if (controlInfo is TileView2Info tileViewInfo)
            {
                // The tile branch repeats the list branch with the TileView2Info's Source. Its
                // items use the same pb_get_listview_column type and the same literal "list"
                // argument, so both control kinds share one column block.
                if (tmpValListElem == null)
                    tmpValListElem = MainWindow.Current.ViewModel.Package.Data.Elements[
                        tileViewInfo.Source.TrimStart('{').TrimEnd('}')] as ListElementInfo;
                if (tmpValListElem != null)
                    foreach (var listViewProp in tmpValListElem.Columns)
                        groupSnippet.Children.Add(
                            new BlockSnippetNodeItem(listViewProp.Name)
                            {
                                ParentNode = groupSnippet,
                                Block = $"pb_get_listview_column|{templateScreen.Title}~{controlInfo.Name}~list~{listViewProp.Name}~{listViewProp.DataType}",
                                DataType = ConvertToBlockDataType(listViewProp.DataType)
                            });
            }

            // The group is attached only after it is fully populated.
            node.Children.Add(groupSnippet);
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Adds a group for the parameters of the function script being edited. It returns 0 when
    /// ScriptData is null, is not a FunctionScriptInfo, or has an empty Parameters collection.
    /// </summary>
    public int AddBlockItemsForDataFunctionScriptParameters(SnippetNodeItem node)
    {
        if (ScriptData != null)
        {
            if (ScriptData is FunctionScriptInfo functionScriptInfo)
                if (functionScriptInfo.Parameters.Count > 0)
                {
                    // This group uses the constructor overload without a tooltip text.
                    var groupSnippet =
                        new BlockMainGroupSnippetNodeItem("Loc _General_FunctionScriptParameters", "#F5EDE9", "#99451F")
                            { ParentNode = node, IsExpanded = true };
                    node.Children.Add(groupSnippet);

                    foreach (var functionScriptParameterInfo in functionScriptInfo.Parameters)
                    {
                        // Each parameter gets its own expanded sub-group titled with its
                        // ParameterName, so parameters with equal names would appear as separate
                        // sub-groups.
                        var subGroupSnippet =
                            new BlockSubGroupSnippetNodeItem(functionScriptParameterInfo.ParameterName)
                                { ParentNode = groupSnippet, IsExpanded = true };
                        groupSnippet.Children.Add(subGroupSnippet);

                        // The getter block is built from both the script and the parameter. Its
                        // DataType comes from mapping the parameter type through
                        // ConvertToBlockDataType.
                        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_GetValue")
                            { ParentNode = subGroupSnippet, Block = XmlBlocks.FunctionScriptParameterBlock(functionScriptInfo, functionScriptParameterInfo), DataType = ConvertToBlockDataType(functionScriptParameterInfo.ParameterType) });

                        // Only Boolean parameters get a second item that converts the value to
                        // text and yields a string.
                        if (functionScriptParameterInfo.ParameterType == FunctionScriptParameterType.Boolean)
                            subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ConvertToText")
                                { ParentNode = subGroupSnippet, Block = XmlBlocks.MethodToStringBlock(functionScriptParameterInfo), DataType = typeof(string) });
                    }

                    // Reaching this line means at least one parameter sub-group was added.
                    return 1;
                }
        }

        return 0;
    }

    /// <summary>
    /// Builds the data-flow group unconditionally and always returns 1. Its list items reuse the
    /// same block types and XmlBlocks helpers as the variable-list section, with the flag pair
    /// reversed: (true, false) or "true~false" here, and (false, true) or "false~true" there.
    /// </summary>
    public int AddBlockItemsForDataNode(SnippetNodeItem node)
    {
        var groupSnippet = new BlockMainGroupSnippetNodeItem("Loc SnippetsCollection_Data_Dataflows", "#F5EDE9", "#99451F")
            { ParentNode = node, IsExpanded = true };
        node.Children.Add(groupSnippet);

        // The main group starts expanded and its sub-groups start collapsed. The subGroupSnippet
        // variable is reassigned for each sub-group, and each one is added to groupSnippet before
        // the variable moves on, so earlier sub-groups stay in the tree.
        var subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc _General_GetValue")
            { ParentNode = groupSnippet, IsExpanded = false };
        groupSnippet.Children.Add(subGroupSnippet);
        // Neither row-access item sets a DataType, unlike the find and aggregation items that
        // follow.
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ByRowNumber_Get")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.GetListItemWithIndexBlock(true, false)});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_FromFirst_LastRow_Get")
            {ParentNode = subGroupSnippet, Block = "pb_get_listitem_column|true~false"});

        subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc _General_FindValue")
            { ParentNode = groupSnippet, IsExpanded = false };
        groupSnippet.Children.Add(subGroupSnippet);
        // Index lookups yield double and Contains yields bool, matching the DataType values the
        // other numeric and boolean items use.
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_IndexOf")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.PBListIndexOfBlock(true, false), DataType = typeof(double)});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_LastIndexOf")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.PBListLastIndexOfBlock(true, false), DataType = typeof(double)});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_Contains")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.PBListContainsBlock(true, false), DataType = typeof(bool)});

        //aggregation
        subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc _General_DataAggregation")
            { ParentNode = groupSnippet, IsExpanded = false };
        groupSnippet.Children.Add(subGroupSnippet);

        // The aggregate item and Count are plain "type|true~false" strings, and both declare a
        // double result.
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_Min_Max_Sum_CountDistinct")
            {ParentNode = subGroupSnippet, Block = "pb_list_aggregate_method_fix|true~false", DataType = typeof(double)});

        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_Count")
            {ParentNode = subGroupSnippet, Block = "pb_list_count|true~false", DataType = typeof(double)});

        // The enabled-state sub-group pairs a getter and a setter. Both are built by the
        // reloadable-list helpers for the "isenabled" member of type "Boolean", and only the
        // getter declares a bool DataType.
        subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc _General_IsEnabled")
            { ParentNode = groupSnippet, IsExpanded = false };
        groupSnippet.Children.Add(subGroupSnippet);
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_GetValue")
            {
                ParentNode = subGroupSnippet,
                Block = XmlBlocks.ReloadableListMemberWithOutputBlock("SnippetsCollection_IsList_LIST_enabled", "isenabled", "Boolean", true,
                    false),
                DataType = typeof(bool)
            });
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_SetValue")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.SetReloadableListPropertyBlock("BS_IsEnabled", "isenabled", "Boolean", true, false)});

        // The export sub-group holds the same three items as the export sub-group in the
        // variable-list section.
        subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc _General_Export")
            { ParentNode = groupSnippet, IsExpanded = false };
        groupSnippet.Children.Add(subGroupSnippet);

        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc SnippetsCollection_ExportToCsv")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.PBExportVariableListToCsvBlock()});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ToVariableList"){ParentNode = subGroupSnippet, Block = "pb_list_addlist"});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ToHubList"){ParentNode = subGroupSnippet, Block = "pb_hublist_add_variablelist"});

        // These four items are direct children of the main group, added after all sub-groups, so
        // they follow the sub-groups in Children order.
        groupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_LoopOverRows")
            {ParentNode = groupSnippet, Block = XmlBlocks.ControlsForBlock(true, false)});

        // Both reload items use ReloadableListMethodBlock and differ only in resource key and
        // method name ("reload" versus "reloadandawait").
        groupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_Reload")
            {ParentNode = groupSnippet, Block = XmlBlocks.ReloadableListMethodBlock("BS_reload_list_LIST", "reload", true, false, true)});

        groupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ReloadAndAwait")
            {ParentNode = groupSnippet, Block = XmlBlocks.ReloadableListMethodBlock("BS_reloadandawait_list_LIST", "reloadandawait", true, false, true)});

        // The parameterized reload is a bare block type with no flag arguments.
        groupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ReloadWithParams"){ParentNode = groupSnippet, Block = "pb_query_reload_with_params_method"});

        return 1;
    }

    /// <summary>
    /// Builds the variable-list group unconditionally and always returns 1. It follows the
    /// data-flow layout, with different colors. It adds set-value and list-manipulation sub-groups
    /// and tooltip keys on the find items. It has no enabled-state or reload items.
    /// </summary>
    public int AddBlockItemsForVariableListsNode(SnippetNodeItem node)
    {
        var groupSnippet =
            new BlockMainGroupSnippetNodeItem("Loc SnippetsCollection_VariableLists", "#F6EAEA", "#9E2828")
                { ParentNode = node, IsExpanded = true };
        node.Children.Add(groupSnippet);

        var subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc _General_GetValue")
            { ParentNode = groupSnippet, IsExpanded = false };
        groupSnippet.Children.Add(subGroupSnippet);
        // Same row getters as the data section, with the flags reversed to (false, true).
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ByRowNumber_Get")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.GetListItemWithIndexBlock(false, true)});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_FromFirst_LastRow_Get")
            {ParentNode = subGroupSnippet, Block = "pb_get_listitem_column|false~true"});

        subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc _General_FindValue")
            { ParentNode = groupSnippet, IsExpanded = false };
        groupSnippet.Children.Add(subGroupSnippet);
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_IndexOf", "Loc _General_IndexOf_ToolTip")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.PBListIndexOfBlock(false, true), DataType = typeof(double)});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_LastIndexOf", "Loc _General_LastIndexOf_ToolTip")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.PBListLastIndexOfBlock(false, true), DataType = typeof(double)});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_Contains", "Loc _General_Contains_ToolTip")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.PBListContainsBlock(false, true), DataType = typeof(bool)});

        // The setters have no counterpart in the data-flow group. One addresses a row by number
        // and the other the first or last row.
        subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc _General_SetValue")
            { ParentNode = groupSnippet, IsExpanded = false };
        groupSnippet.Children.Add(subGroupSnippet);
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ByRowNumber_Set")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.SetListItemWithIndexBlock(false, true)});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_FromFirst_LastRow_Set")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.SetListItemBlock(false, true)});

        // Unlike the data-flow section, this aggregation sub-group uses the ListAggregation
        // resource key, while its items match apart from the "false~true" flags.
        subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc SnippetsCollection_ListAggregation")
            { ParentNode = groupSnippet, IsExpanded = false };
        groupSnippet.Children.Add(subGroupSnippet);

        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_Min_Max_Sum_CountDistinct")
            {ParentNode = subGroupSnippet, Block = "pb_list_aggregate_method_fix|false~true", DataType = typeof(double)});

        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_Count")
            {ParentNode = subGroupSnippet, Block = "pb_list_count|false~true", DataType = typeof(double)});

        // All manipulation items are plain "type|false~true" strings without a DataType. They are
        // sort, add, insert, remove and clear.
        subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc _General_ListManipulation")
            { ParentNode = groupSnippet, IsExpanded = false };
        groupSnippet.Children.Add(subGroupSnippet);
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_SortByColumn")
            {ParentNode = subGroupSnippet, Block = "pb_list_sort|false~true"});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_AddRow")
            {ParentNode = subGroupSnippet, Block = "pb_add_listitem_fix|false~true"});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc SnippetsCollection_InsertRow")
            {ParentNode = subGroupSnippet, Block = "pb_insert_listitem_fix|false~true"});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_RemoveRow")
            {ParentNode = subGroupSnippet, Block = "pb_remove_listitem|false~true"});

        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ClearAllRows")
            {ParentNode = subGroupSnippet, Block = "pb_remove_listitem_all|false~true"});

        // The export items are identical to those in the data-flow group, since neither
        // PBExportVariableListToCsvBlock nor the two bare block types take flags.
        subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc _General_Export")
            { ParentNode = groupSnippet, IsExpanded = false };
        groupSnippet.Children.Add(subGroupSnippet);

        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc SnippetsCollection_ExportToCsv")
            {ParentNode = subGroupSnippet, Block = XmlBlocks.PBExportVariableListToCsvBlock()});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ToVariableList"){ParentNode = subGroupSnippet, Block = "pb_list_addlist"});
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ToHubList"){ParentNode = subGroupSnippet, Block = "pb_hublist_add_variablelist"});

        // The row loop is added last, directly under the main group.
        groupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_LoopOverRows")
            {ParentNode = groupSnippet, Block = XmlBlocks.ControlsForBlock(false, true)});

        return 1;
    }

    /// <summary>
    /// Builds the variables group unconditionally and always returns 1. Get and set sit at the top
    /// level, and the rest sit in a collapsed "More" sub-group.
    /// </summary>
    public int AddBlockItemsForVariablesNode(SnippetNodeItem node)
    {
        var groupSnippet = new BlockMainGroupSnippetNodeItem("Loc _General_Variables", "#F5F0E9", "#99641F")
            { ParentNode = node, IsExpanded = true };
        node.Children.Add(groupSnippet);

        groupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_GetVariable"){ParentNode = groupSnippet, Block = "pb_get_variable"});
        groupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_SetVariable_1"){ParentNode = groupSnippet, Block = "pb_set_variable"});

        var subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc _General_More")
            { ParentNode = groupSnippet, IsExpanded = false };
        groupSnippet.Children.Add(subGroupSnippet);

        // Only the string conversion declares a DataType. The number and text update items declare
        // none.
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ConvertToString")
            { ParentNode = subGroupSnippet, Block = "pb_method_tostring", DataType = typeof(string) });
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc SnippetsCollection_AddNumber")
            { ParentNode = subGroupSnippet, Block = "pb_change_number_variable" });
        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc SnippetsCollection_AppendText")
            { ParentNode = subGroupSnippet, Block = "pb_append_string_variable" });

        return 1;
    }

    /// <summary>
    /// Adds the flow group only when Package.Flows is non-null and has at least one entry.
    /// Otherwise it returns 0 and leaves node untouched.
    /// </summary>
    public int AddBlockItemsForFlowsNode(SnippetNodeItem node)
    {
        //flows
        var flows = Package.Flows;
        if (flows != null && flows.Count > 0)
        {
            var flowSnippet = new BlockMainGroupSnippetNodeItem("Loc SnippetsCollection_Flow", "#EAECF6", "#283B9E")
                { ParentNode = node, IsExpanded = true };
            node.Children.Add(flowSnippet);

            // The group holds a single start-flow item.
            flowSnippet.Children.Add(new BlockSnippetNodeItem("Loc SnippetsCollection_StartFlow"){ParentNode = flowSnippet, Block = "pb_flow_load"});
            return 1;
        }

        return 0;

    }

    /// <summary>
    /// Builds the time group unconditionally with two items and returns 1. The formatted date-time
    /// item yields a string, and the date item yields a System.DateTime.
    /// </summary>
    public int AddBlockItemsForTimeNode(SnippetNodeItem node)
    {
        var timeSnippet = new BlockMainGroupSnippetNodeItem("Loc _General_Time", "#F6F3EA", "#9E8628")
            { ParentNode = node, IsExpanded = true };
        node.Children.Add(timeSnippet);

        timeSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_GetDatetime")
            { ParentNode = timeSnippet, Block = XmlBlocks.TimeGetDateTimeFormatBlock(), DataType = typeof(string) });
        timeSnippet.Children.Add(new BlockSnippetNodeItem("Loc SnippetsCollection_GetDate")
            { ParentNode = timeSnippet, Block = "pb_time_get_lua_date", DataType = typeof(System.DateTime) });
        return 1;
    }

    /// <summary>
    /// Builds the edge group unconditionally and always returns 1. Port and input getters sit in a
    /// collapsed sub-group, and the name, ID, connection, count and loop items sit at the top
    /// level.
    /// </summary>
    public int AddBlockItemsForObdenixEdgeNode(SnippetNodeItem node)
    {
        var obdenixEdgeSnippet = new BlockMainGroupSnippetNodeItem("Loc _General_ObdenixEdge", "#F6F3EA", "#9E8628")
            { ParentNode = node, IsExpanded = true };
        node.Children.Add(obdenixEdgeSnippet);

        var subGroupSnippet = new BlockSubGroupSnippetNodeItem("Loc _General_GetValue")
            { ParentNode = obdenixEdgeSnippet, IsExpanded = false };
        obdenixEdgeSnippet.Children.Add(subGroupSnippet);

        subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc SnippetsCollection_GetPortByNumber")
            { ParentNode = subGroupSnippet, Block = "pb_edge_get_listitem_inputoutput" });

        // The text-input getter is added only when DataHelper reports at least one Edge1 list
        // name. Any comes from the System.Linq import.
        var edge1ListNames = DataHelper.GetEdgeListNames(ObdenixEdgeType.Edge1);
        if (edge1ListNames.Any())
            subGroupSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_GetUSBTextInput", "Loc _General_GetUSBTextInput_ToolTip") { ParentNode = subGroupSnippet, Block = "pb_edge_get_listitem_string_column|Text", DataType = typeof(string) });

        // The column getters use "pb_edge_get_listitem_<kind>_column|Column" strings. Here the
        // kind is string for Name and ID and boolean for Connected, and each DataType is set to
        // match.
        obdenixEdgeSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ObdenixEdgeName", "Loc _General_ObdenixEdgeName_ToolTip")
            { ParentNode = obdenixEdgeSnippet, Block = "pb_edge_get_listitem_string_column|Name", DataType = typeof(string) });

        obdenixEdgeSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ObdenixEdgeID", "Loc _General_ObdenixEdgeID_ToolTip")
            { ParentNode = obdenixEdgeSnippet, Block = "pb_edge_get_listitem_string_column|ID", DataType = typeof(string) });

        obdenixEdgeSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_ObdenixEdgeConnectionState", "Loc _General_ObdenixEdgeConnectionState_ToolTip")
            { ParentNode = obdenixEdgeSnippet, Block = "pb_edge_get_listitem_boolean_column|Connected", DataType = typeof(bool) });

        // Count yields a double, and the loop block comes from the edge-specific XmlBlocks helper
        // rather than the list loop used in the data sections.
        obdenixEdgeSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_Count")
            { ParentNode = obdenixEdgeSnippet, Block = "pb_edge_get_list_count", DataType = typeof(double) });

        obdenixEdgeSnippet.Children.Add(new BlockSnippetNodeItem("Loc _General_LoopOverObdenixEdges")
            {ParentNode = obdenixEdgeSnippet, Block = XmlBlocks.ControlsForEdgeBlock()});
        return 1;
    }

}
