/*
 * Builds the tree of Lua code snippets the designer offers for list data elements, where each
 * inserted text reaches the list through "data." plus the element name. AddLuaItemsForList fills
 * one element's node in a fixed order: row getters, find methods, aggregations and count, a row
 * loop, reload and export entries, then at most one block of methods chosen by the element's
 * concrete type. It reads the package's resources and data elements to find export targets. The
 * two node methods walk folder maps from DataHelper, pass each element to a per-element callback,
 * add up the returned counts, and attach their top group to the given node only when that total is
 * above zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obdenix.BuildingBlocks;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Lang = Obdenix.Resources;

namespace Obdenix.Designer.Scripting;

internal partial class SnippetsCollection
{
    /// <summary>
    /// Returns 1 when dataElement is a ListElementInfo and its snippets were added under
    /// elementItem, otherwise 0 with elementItem left as it was; the node methods add these results
    /// to decide whether to show their group. For a list named Orders every snippet starts with
    /// "data.Orders", e.g. "data.Orders.count".
    /// </summary>
    public int AddLuaItemsForList(SnippetNodeItem elementItem, DataElementInfo dataElement)
    {
        // `as` gives null both for non-list elements and for a null dataElement, and either case
        // goes straight to the final return 0.
        var listElement = dataElement as ListElementInfo;

        if (listElement is not null)
        {
            // Each braced block below scopes its own group variable, so all three getter groups
            // hang under this one "get value" group.
            var mainGroup = elementItem.AddGroup(Lang._General_GetValue);
            {
                var getByRowGroup = mainGroup.AddGroup(Lang._General_ByRowNumber,
                    Lang._General_TheRowOfTheDefinedIndexOfTheList_FirstRowIsIndex0_);

                // The pattern's {0} slot stands for a column, and the row index in the inserted
                // text defaults to 0: for Orders the pattern is "data.Orders[0].{0}". Only this
                // group passes a single pattern, while first and last also pass a bracket-quoted
                // form.
                AddProperties(getByRowGroup, Lang._General_TheRowOfTheDefiniedIndexOfTheList_FirstRowIsIndex0_,
                    listElement,
                    "data." + listElement.Name + "[0].{0}");
            }
            {
                var getByFirstGroup =
                    mainGroup.AddGroup(Lang._General_FromFirstRow, Lang._General_TheFirstRowOfTheList_);

                // Two patterns are passed, the dotted form "data.Orders.first.{0}" and the bracket
                // form "data.Orders.first['{0}']".
                AddProperties(getByFirstGroup, Lang._General_TheFirstRowOfTheList_, listElement,
                    "data." + listElement.Name + ".first.{0}", "data." + listElement.Name + ".first['{0}']");
            }
            {
                var getByLastGroup = mainGroup.AddGroup(Lang._General_FromLastRow, Lang._General_TheLastRowOfTheList_);

                AddProperties(getByLastGroup, Lang._General_TheLastRowOfTheList_, listElement,
                    "data." + listElement.Name + ".last.{0}", "data." + listElement.Name + ".last['{0}']");
            }

            // Find values
            mainGroup = new LuaGroupSnippetNodeItem(Lang._General_FindValue) { ParentNode = elementItem, IsExpanded = false };
            // The group is built with IsExpanded false so it starts collapsed, and its parent link
            // is set both in the initializer and by this Add. Reassigning mainGroup drops only the
            // local reference, and the get-value group stays attached to elementItem.
            elementItem.Children.Add(mainGroup);
            // The insert prefix opens a quote before the column name, and the lastindexof and
            // contains prefixes below do the same, so their inserted text matches this one in
            // form.
            mainGroup.AddMethod(Lang._General_IndexOf, Lang._General_GetTheRowIndexOfAnValueInTheList_,
                "data." + listElement.Name + ".indexof('", "', )", "data." + listElement.Name + ".indexof('columnName', 'value')", ReturnType.Number);
            // After the name and description come the text inserted before and after the cursor, a
            // full example form and the return type. Here the after-text "', )" closes the column
            // quote and leaves the value argument empty.
            mainGroup.AddMethod(Lang._General_LastIndexOf, Lang._General_GetTheRowIndexOfAnValueInTheList_,
                "data." + listElement.Name + ".lastindexof('", "', )", "data." + listElement.Name + ".lastindexof('columnName', 'value')", ReturnType.Number);
            // contains is the only find method that returns Boolean; indexof and lastindexof
            // return Number.
            mainGroup.AddMethod(Lang._General_Contains, Lang._General_DetermineIfTheListContainsAValue_,
                "data." + listElement.Name + ".contains('", "', )", "data." + listElement.Name + ".contains('columnName', 'value')", ReturnType.Boolean);

            // Data aggregation
            mainGroup = new LuaGroupSnippetNodeItem(Lang._General_DataAggregation) { ParentNode = elementItem, IsExpanded = false };
            // Built the same collapsed way as the find group, and it becomes the parent of the
            // aggregation subgroups below.
            elementItem.Children.Add(mainGroup);
            {
                // The aggregation group is itself a snippet, "data.Orders.min(" before and ")"
                // after, and AddPropertiesOfType gives it one child per Number column, each filled
                // in as "data.Orders.min('colName')".
                var minGroup = new LuaGroupSnippetNodeItem(Lang._General_Min, Lang._General_TheMinimumValueOfADefinedColumn_,
                    "data." + listElement.Name + ".min(", ")", "data." + listElement.Name + ".min(column1)")
                { ParentNode = mainGroup };
                AddPropertiesOfType(minGroup, DataElementInfoTypes.Number, listElement, "data." + listElement.Name + ".min('{0}')");
                // The group is attached only when at least one column matched, so a list with no
                // Number columns shows no min, max or sum entry.
                if (minGroup.Children.Count > 0) mainGroup.Children.Add(minGroup);
            }
            {
                // A fresh local scoped to these braces, holding the max group despite its name.
                var minGroup = new LuaGroupSnippetNodeItem(Lang._General_Max, Lang._General_TheMaximumValueOfADefinedColumn_,
                    "data." + listElement.Name + ".max(", ")", "data." + listElement.Name + ".max(column1)")
                { ParentNode = mainGroup };
                AddPropertiesOfType(minGroup, DataElementInfoTypes.Number, listElement, "data." + listElement.Name + ".max('{0}')");
                if (minGroup.Children.Count > 0) mainGroup.Children.Add(minGroup);
            }
            {
                var sumGroup = new LuaGroupSnippetNodeItem(Lang._General_Sum, Lang._General_TheSumOfADefinedColumn_,
                    "data." + listElement.Name + ".sum(", ")", "data." + listElement.Name + ".sum(column1)")
                { ParentNode = mainGroup };
                AddPropertiesOfType(sumGroup, DataElementInfoTypes.Number, listElement, "data." + listElement.Name + ".sum('{0}')");
                if (sumGroup.Children.Count > 0) mainGroup.Children.Add(sumGroup);
            }
            {
                var uniqueGroup = new LuaGroupSnippetNodeItem(Lang._General_CountDistinct, Lang._General_TheNumberOfDifferentRowsBasedOnTheColumnName_,
                    "data." + listElement.Name + ".countdistinct(", ")", "data." + listElement.Name + ".countdistinct(column1)")
                { ParentNode = mainGroup };
                // Unlike the three groups above, this call passes no column type.
                AddPropertiesOfType(uniqueGroup, listElement, "data." + listElement.Name + ".countdistinct('{0}')");
                if (uniqueGroup.Children.Count > 0) mainGroup.Children.Add(uniqueGroup);
            }

            // Count is added whatever the columns are, so the aggregation group always has at
            // least this entry.
            mainGroup.AddNumberProperty(Lang._General_Count, Lang._General_TheCountOfAllRows_,
                "data." + listElement.Name + ".count");

            // The enabled flag here depends only on the reloadable type. The OPC UA and MQTT
            // branches further down add it on their own.
            if (listElement is ReloadableListElementInfo)
            {
                elementItem.AddBooleanProperty(Lang._General_IsEnabled, Lang._General_IfDatasourceEnabledIsFalse_TheDatasourceWillNotBeReloaded_,
                    "data." + listElement.Name + ".isenabled");
            }

            // Rows are numbered from 0, so the Lua loop runs from 0 to count - 1; for Orders it
            // inserts "for index = 0, data.Orders.count - 1 do", a line reading data.Orders[index]
            // into current, and "end". With count 0 the range 0 to -1 runs no iterations. The
            // snippet is limited to ScriptBox scope and has no after-text and an empty example.
            elementItem.AddMethod(Lang._General_LoopOverRows, Lang._General_LoopsOverADatasetAndReadsTheCurrentRow_,
                $"for index = 0, data.{listElement.Name}.count - 1 do\n\tlocal current = data.{listElement.Name}[index]\n\nend\n",
                null, string.Empty, SnippetScope.ScriptBox);

            if (listElement is ReloadableListElementInfo)
            {
                // reload and reloadandawait are offered only to reloadable lists; they differ only
                // in the Lua call they insert.
                elementItem.AddMethod(Lang._General_Reload, Lang.SnippetsCollection_ReloadTheListData_, "data." + listElement.Name + ".reload()");
                elementItem.AddMethod(Lang._General_ReloadAndAwait, Lang.SnippetsCollection_ReloadTheListDataAndAwait_, "data." + listElement.Name + ".reloadandawait()");
            }

            // The export targets are resources that pass CanExportTo, and every other data element
            // that is a HUB list or a HUB data source list with SelectWithSql false. The d !=
            // listElement test keeps a list from being offered as an export target of itself.
            var resources = Package.Resources.Where((r) => r.CanExportTo()).ToList();
            var lists = Package.Data.Elements.Where((d) => d != listElement && (d is ObdenixHUBListElementInfo || d is ObdenixHUBDsListElementInfo { SelectWithSql: false }))
                .Cast<ListElementInfo>().ToList();

            // The export group is created only when there is at least one target, so no empty
            // group appears.
            if (resources.Count > 0 || lists.Count > 0)
            {
                var exportGroup = elementItem.AddGroup(Lang._General_Export);

                foreach (var resource in resources)
                {
                    // The resource ID goes into the call in double quotes, and a trailing Lua
                    // comment repeats the visible name: a resource with ID r1 and name Report
                    // gives data.Orders.exporttocsv("r1") --Report. A null visible name gives an
                    // empty entry label.
                    exportGroup.AddMethod(resource.VisibleName ?? "", Lang.SnippetsCollection_TheLocationToWhichTheListShouldBeExported,
                        $"data.{listElement.Name}.exporttocsv(\"{resource.ID}\") --{resource.VisibleName}");
                }

                foreach (var list in lists)
                {
                    // Each target list gets its own subgroup with add and replace calls, and the
                    // current list is the argument, e.g. data.Target.addtohublist(data.Orders).
                    var exportToListGroup = exportGroup.AddGroup(list.Name, Lang.SnippetsCollection_TheLocationToWhichTheListShouldBeExported);
                    exportToListGroup.AddMethod(Lang._General_AddList, Lang._General_AddVariableListToHubList_,
                        $"data.{list.Name}.addtohublist(data.{listElement.Name})");
                    exportToListGroup.AddMethod(Lang._General_ReplaceList, Lang._General_ReplaceWithVariableListToHubList_,
                        $"data.{list.Name}.replacehublistwith(data.{listElement.Name})");
                }
            }



            // Reads the name from dataElement, which is the same object as listElement. A null or
            // empty parameter collection adds no reloadwithparams entry.
            if (dataElement is QueryListElementInfo queryListElement && queryListElement.Parameters is not null &&
                queryListElement.Parameters.Count > 0)
            {
                // One placeholder per parameter, in declared order: 1 for Number, true for Boolean
                // and 'STRING' for every other type. Parameters typed Number, String, Boolean give
                // "1, 'STRING', true".
                var paramSb = new StringBuilder();
                foreach (var _ in queryListElement.Parameters)
                {
                    // The separator is written before every placeholder except the first, so the
                    // list has no leading or trailing comma.
                    if (paramSb.Length > 0) paramSb.Append(", ");

                    if (_.Type == QueryListElementParameterInfoTypes.Number) paramSb.Append("1");
                    else if (_.Type == QueryListElementParameterInfoTypes.Boolean) paramSb.Append("true");
                    else paramSb.Append("'STRING'");
                }

                elementItem.AddMethod(Lang._General_ReloadWithParams, Lang.SnippetsCollection_RefreshsTheData_,
                    $"data.{dataElement.Name}.reloadwithparams({paramSb})");
            }

            // This else-if chain picks at most one type-specific block, the first type that
            // matches.
            if (listElement is OpcUaListElementInfo opcUaListElement)
            {
                elementItem.AddBooleanProperty(Lang._General_IsEnabled, Lang._General_IfDatasourceEnabledIsFalse_TheDatasourceWillNotBeReloaded_,
                    "data." + listElement.Name + ".isenabled");
                elementItem.AddMethod(Lang.SnippetsCollection_ConditionRefresh, Lang.SnippetsCollection_RefreshesAllConditionInstancesOfTheSubscriptionAssociatedWit,
                    "data." + listElement.Name + ".conditionrefresh(", ")", "data." + listElement.Name + ".conditionrefresh()");

                // Subscribe and unsubscribe by node ID are offered only for the Advanced and
                // Dynamic message types. Other types get only the enabled flag and
                // conditionrefresh.
                if (opcUaListElement.MessageType is OpcUaMessageType.Advanced or OpcUaMessageType.Dynamic)
                {
                    elementItem.AddMethod(Lang.SnippetsCollection_SubscribeToNode, Lang.SnippetsCollection_SubscribesToAnOPCUANode_UsingTheSettingsOfThisDatasource_,
                        "data." + listElement.Name + ".subscribe(", ")", "data." + listElement.Name + ".subscribe(nodeId)");
                    elementItem.AddMethod(Lang.SnippetsCollection_UnsubscribeFromNode, Lang.SnippetsCollection_UnsubscribesFromAnOPCUANode_,
                        "data." + listElement.Name + ".unsubscribe(", ")", "data." + listElement.Name + ".unsubscribe(nodeId)");
                }
            }
            else if (listElement is MqttListElementInfo mqttListElement)
            {
                elementItem.AddBooleanProperty(Lang._General_IsEnabled, Lang._General_IfDatasourceEnabledIsFalse_TheDatasourceWillNotBeReloaded_,
                    "data." + listElement.Name + ".isenabled");

                if (mqttListElement.MessageType is MqttMessageType.Advanced or MqttMessageType.Dynamic)
                {
                    // Subscribing takes a topic filter and a title, and unsubscribing takes only
                    // the title, so the title is what identifies a subscription.
                    elementItem.AddMethod(Lang.SnippetsCollection_SubscribeToTopic, Lang.SnippetsCollection_SubscribeToAMQTTBrokerWithAGivenTopicFilter_,
                        "data." + listElement.Name + ".subscribe('", "', '')", "data." + listElement.Name + ".subscribe('topicFilter', 'title')");
                    elementItem.AddMethod(Lang.SnippetsCollection_UnsubscribeFromTopic, Lang.SnippetsCollection_RemoveTheSubscriptionWithAGivenTitle_,
                        "data." + listElement.Name + ".unsubscribe('", "')", "data." + listElement.Name + ".unsubscribe('title')");
                }
            }
            else if (listElement is BacNetListElementInfo bacNetListElement)
            {
                // A single write call with fixed placeholder arguments: type, the number 0 and a
                // value.
                elementItem.AddMethod(Lang._General_WriteData, "Loc BacNet_WriteValueToDevice",
                    "data." + listElement.Name + ".setvalue('type', 0, 'value')");
            }
            else if (listElement is ObdenixDsListElementInfo obdenixDsListElement && obdenixDsListElement.DataSourceType == ObdenixDataSourceType.List)
            {
                // Reached only for data sources whose DataSourceType is List. Other data source
                // types of this class get no modify group.
                mainGroup = elementItem.AddGroup(Lang._General_ModifyList);

                // Builds a placeholder Lua table with one default per column: '' for String, 0 for
                // Number, false for Boolean. Columns Name, Qty and Done of those types give
                // "{Name='', Qty=0, Done=false}".
                var rowSB = new StringBuilder();
                rowSB.Append('{');
                var counter = 0;
                foreach (var column in listElement.Columns)
                {
                    // Only the first four columns are written; ", ..." marks that more exist. A list
                    // with columns a,b,c,d,e gives "{a=.., b=.., c=.., d=.., ...}" and the result
                    // is not valid Lua table syntax.
                    if (counter >= 4) { rowSB.Append(", ..."); break; }
                    // After the opening brace the length is 1, so a separator is written only from
                    // the second field on.
                    if (rowSB.Length > 1) rowSB.Append(", ");
                    rowSB.Append(column.Name); rowSB.Append('=');
                    switch (column.DataType)
                    {
                        case DataElementInfoTypes.String:
                            rowSB.Append("''");
                            break;
                        case DataElementInfoTypes.Number:
                            rowSB.Append("0");
                            break;
                        case DataElementInfoTypes.Boolean:
                            rowSB.Append("false");
                            break;
                        default:
                            // Any other column DataType throws here. That ends the whole method,
                            // and the groups already added under elementItem stay in place.
                            throw new ArgumentOutOfRangeException();
                    }
                    // counter counts written fields, and it is what the four-field limit above
                    // checks.
                    counter++;
                }
                rowSB.Append('}');
                var row = rowSB.ToString();

                // The index-based calls all default to row 0; setentry and insertentry take an
                // index and the row, appendentry takes only the row.
                mainGroup.AddMethod(Lang._General_SetByRowNumber, Lang._General_SetsTheEntryAtIndexToTheProvidedDataSet_,
                  $"data.{listElement.Name}.setentry(0, {row})");
                mainGroup.AddMethod(Lang._General_AddRowAtIndex, Lang.SnippetsCollection_InsertsTheProvidedDataSetToTheTableAtIndex_,
                  $"data.{listElement.Name}.insertentry(0, {row})");
                mainGroup.AddMethod(Lang._General_AddRowAtEnd, Lang._General_AppendsTheProvidedDataSetToTheTable_,
                  $"data.{listElement.Name}.appendentry({row})");
                mainGroup.AddMethod(Lang._General_RemoveRow, Lang._General_RemovesTheItemAtTheProvidedIndexFromTheTable_,
                  "data." + listElement.Name + ".removeentry(0)");
                mainGroup.AddMethod(Lang._General_ClearAllRows, Lang._General_RemovesAllItemsFromTheTable_,
                  "data." + listElement.Name + ".clearentries()");
            }
            else if (listElement is ObdenixHUBListElementInfo or ObdenixHUBDsListElementInfo { SelectWithSql: false })
            {
                // HUB lists and HUB data source lists with SelectWithSql false come here. Their
                // row is built from every column except ID, matched case-insensitively, with no
                // four-field limit.
                mainGroup = elementItem.AddGroup(Lang._General_ModifyList);

                var rowSB = new StringBuilder();
                rowSB.Append('{');
                foreach (var column in listElement.Columns)
                {
                    if (column.Name.Equals("ID", StringComparison.OrdinalIgnoreCase)) continue;     // HUB-Listen erlauben kein setzen der ID

                    // Since ID is skipped before this check, columns ID, Name, Qty give "{Name='',
                    // Qty=0}", and a list whose only column is ID gives "{}".
                    if (rowSB.Length > 1) rowSB.Append(", ");
                    rowSB.Append(column.Name); rowSB.Append('=');
                    switch (column.DataType)
                    {
                        case DataElementInfoTypes.String:
                            rowSB.Append("''");
                            break;
                        case DataElementInfoTypes.Number:
                            rowSB.Append("0");
                            break;
                        case DataElementInfoTypes.Boolean:
                            rowSB.Append("false");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                rowSB.Append('}');
                var row = rowSB.ToString();

                // Here set and append are limited to ScriptBox scope, and appendentry is declared
                // to return Number.
                mainGroup.AddMethod(Lang._General_SetByRowNumber, Lang._General_SetsTheEntryAtIndexToTheProvidedDataSet_,
                    $"data.{listElement.Name}.setentry(0, {row})", SnippetScope.ScriptBox);
                mainGroup.AddMethod(Lang._General_AddRowAtEnd, Lang._General_AppendsTheProvidedDataSetToTheTable_,
                    $"data.{listElement.Name}.appendentry({row})", SnippetScope.ScriptBox, ReturnType.Number);
                // addtohublist and replacehublistwith leave the argument empty between before-text
                // and after-text, so the user fills in the source list.
                mainGroup.AddMethod(Lang._General_AddList, Lang._General_AddVariableListToHubList_,
                  "data." + listElement.Name + ".addtohublist(", ")");
                mainGroup.AddMethod(Lang._General_ReplaceList, Lang._General_ReplaceWithVariableListToHubList_,
                  "data." + listElement.Name + ".replacehublistwith(", ")");
                mainGroup.AddMethod(Lang._General_RemoveRow, Lang._General_RemovesTheItemAtTheProvidedIndexFromTheTable_,
                  "data." + listElement.Name + ".removeentry(0)");
                mainGroup.AddMethod(Lang._General_ClearAllRows, Lang._General_RemovesAllItemsFromTheTable_,
                  "data." + listElement.Name + ".clearentries()");
            }
            else if (listElement is MicrosoftToDoListElementInfo)
            {
                // Task-list calls use fixed quoted placeholders. The second variant prefixes
                // "local _ =" and declares a String result, which stores the return value in a
                // local named _.
                mainGroup = elementItem.AddGroup(Lang._General_ModifyList);

                mainGroup.AddMethod(Lang.SnippetsCollection_Create_Task, Lang.SnippetsCollection_Create_A_Microsoft_To_Do_Task,
                    "data." + listElement.Name + ".createtask('title', 'content', 'importance', 'dueDate')");
                mainGroup.AddMethod(Lang.SnippetsCollection_Create_TaskWihReturnValue, Lang.SnippetsCollection_Create_A_Microsoft_To_Do_Task,
                    "local _ = data." + listElement.Name + ".createtask('title', 'content', 'importance', 'dueDate')", ReturnType.String);
                mainGroup.AddMethod(Lang.SnippetsCollection_Set_Task_Status, Lang.SnippetsCollection_Set_A_Microsoft_To_Do_Task_To_Completed,
                    "data." + listElement.Name + ".settask('taskID', 'status')");
                mainGroup.AddMethod(Lang.SnippetsCollection_Delete_Task, Lang.SnippetsCollection_Delete_A_Microsoft_To_Do_Task,
                    "data." + listElement.Name + ".deletetask('taskID')");
            }
            else if (listElement is MicrosoftTeamsListElementInfo)
            {
                // Same pattern as the task-list branch: a plain send, a send that keeps its String
                // result in local _, and a reply addressed by message ID.
                mainGroup = elementItem.AddGroup(Lang._General_ModifyList);

                mainGroup.AddMethod(Lang.SnippetsCollection_SendMessage, Lang.SnippetsCollection_SendMessageToAMicrosoftTeamsChannel,
                    "data." + listElement.Name + ".sendmessage('message', 'subject')");
                mainGroup.AddMethod(Lang.SnippetsCollection_SendMessageWithReturnValue, Lang.SnippetsCollection_SendMessageToAMicrosoftTeamsChannel,
                    "local _ = data." + listElement.Name + ".sendmessage('message', 'subject')", ReturnType.String);
                mainGroup.AddMethod(Lang.SnippetsCollection_SendReply, Lang.SnippetsCollection_SendReplyToAMicrosoftTeamsMessage,
                    "data." + listElement.Name + ".sendreply('messageID', 'reply')");
            }
            else if (listElement is MicrosoftSharepointListElementInfo)
            {
                // The row is built the same way as for HUB lists, without the ID column and
                // without a field limit. Rows here are addressed by a quoted 'itemID' placeholder
                // instead of a numeric index.
                mainGroup = elementItem.AddGroup(Lang._General_ModifyList);

                var rowSB = new StringBuilder();
                rowSB.Append('{');
                foreach (var column in listElement.Columns)
                {
                    if (column.Name.Equals("ID", StringComparison.OrdinalIgnoreCase)) continue;     // SharePoint-Listen erlauben kein setzen der ID

                    if (rowSB.Length > 1) rowSB.Append(", ");
                    rowSB.Append(column.Name); rowSB.Append('=');
                    switch (column.DataType)
                    {
                        case DataElementInfoTypes.String:
                            rowSB.Append("''");
                            break;
                        case DataElementInfoTypes.Number:
                            rowSB.Append("0");
                            break;
                        case DataElementInfoTypes.Boolean:
                            rowSB.Append("false");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                rowSB.Append('}');
                var row = rowSB.ToString();

                mainGroup.AddMethod(Lang.SnippetsCollection_SetRowByItemID, Lang.SnippetsCollection_SetRowByItemID,
                    $"data.{listElement.Name}.setentry('itemID', {row})", SnippetScope.ScriptBox);
                mainGroup.AddMethod(Lang.SnippetsCollection_AppendEntry, Lang.SnippetsCollection_AddRowToSharepointList,
                    $"data.{listElement.Name}.addentry({row})", SnippetScope.ScriptBox);
                // Same addentry call as above, with its result kept in local _ as a String.
                mainGroup.AddMethod(Lang.SnippetsCollection_AppendEntryWithReturnValue, Lang.SnippetsCollection_AddRowToSharepointList,
                    $"local _ = data.{listElement.Name}.addentry({row})", SnippetScope.ScriptBox, ReturnType.String);
                mainGroup.AddMethod(Lang.SnippetsCollection_RemoveEntry, Lang.SnippetsCollection_RemoveSpecifiedRowFromSharepointList,
                    "data." + listElement.Name + ".removeentry('itemID')");
            }

            // Returns 1 however many snippets were added, so callers count supported lists, not
            // snippets.
            return 1;   // Einfügen einer Liste ist fertig
        }

        return 0; // Nichts UnterstütztesGefunden
    }

    /// <summary>
    /// Returns the number of list elements found under the Dataflows folders. The Dataflows group
    /// starts expanded and is attached to node only when that number is above zero.
    /// </summary>
    public int AddLuaItemsForDataflowsNode(SnippetNodeItem node)
    {
        var items = 0;
        var parentNode = new LuaMainGroupSnippetNodeItem(Lang._General_Dataflows, Lang.SnippetsCollection_DataflowsThePackageExplorer)
        { ParentNode = node, IsExpanded = true };

        // A single usedIds list is created here and passed to every call in the loop, so all
        // folder map entries share it.
        var usedIds = new List<string>();
        foreach (var keyValuePair in DataHelper.GetFolderElementMapForDataflowsNode())
        {
            DataHelper.CreateFolderSnippetNodeItemsForFolderElementMapQueries(keyValuePair, parentNode, false, usedIds,
                (parentNode, elementItem, dataElement) =>
                {
                    // Accumulates with +=, so the Dataflows group is added as soon as any element
                    // is a list.
                    items += AddLuaItemsForList(elementItem, dataElement);
                });
        }

        // With no list element found, parentNode is never attached to node and the return value is
        // 0.
        if (items > 0) node.Children.Add(parentNode);

        return items;
    }

    /// <summary>
    /// Works like the Dataflows method, but uses the variables folder map and the non-query helper,
    /// and has no shared ID list. Its top group carries "data" as its own snippet text and has
    /// SnippetScope.Both.
    /// </summary>
    public int AddLuaItemsForVariablesNode(SnippetNodeItem node)
    {
        var items = 0;
        var parentNode = new LuaMainGroupSnippetNodeItem(Lang._General_Variables, Lang._General_VariablesOfThePackageExplorer, "data", SnippetScope.Both)
        { ParentNode = node, IsExpanded = true };

        foreach (var keyValuePair in DataHelper.GetFolderElementMapForVariablesNode())
        {
            DataHelper.CreateFolderSnippetNodeItemsForFolderElementMap(keyValuePair, parentNode, false,
                (parentNode, elementItem, dataElement) =>
                {
                    // Adds up AddLuaItemsForVariable's return value for each element, in the same
                    // way the Dataflows callback adds up the list results.
                    items += AddLuaItemsForVariable(elementItem, dataElement);
                });
        }

        // The Variables group is attached only when at least one element produced snippets.
        if (items > 0) node.Children.Add(parentNode);

        return items;
    }
}
