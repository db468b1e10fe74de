/*
 * Builds the snippet-tree entries that show a Lua script author what data the current event hands
 * to the script. It picks them from the script's kind of event, its mock event type, its
 * additional data type or its live event-args object. AddLuaItemsForDataThisEvent tests these
 * sources in a fixed order, and most branches add one group under the given node and return 1 as
 * soon as they match. A data element named by a "Refreshed" script is looked up in the open
 * package first without returning. An event-args object is reflected last, listing its
 * MoonSharp-visible properties and methods under lowercase Lua paths.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Properties;
using Obdenix.Designer.Scripting.Mocks;
using Syncfusion.Data.Extensions;


namespace Obdenix.Designer.Scripting
{
    partial class SnippetsCollection
    {
        /// <summary>
        /// Each early branch returns 1; otherwise the method returns itemsAdded, which only the
        /// data-element lookup below sets. The order of the checks decides which group wins when
        /// several sources apply: for example, a timer script never shows mock-event fields,
        /// because the timer branch returns before the mock checks run.
        /// </summary>
        public int AddLuaItemsForDataThisEvent(SnippetNodeItem node)
        {
            // Reused by every branch for the group it builds; each branch assigns a new group, so
            // nothing carries over from one branch to the next.
            LuaMainGroupSnippetNodeItem mainGroup = null;
            // Stays 0 unless the Refreshed data element below is one of the four handled element
            // types.
            int itemsAdded = 0;
            GlobalEventScriptInfo globalEventScriptInfo = null;
            // Only a DataEventScriptInfo whose Name is exactly "Refreshed" is handled here; any
            // other ScriptData passes this switch without effect, and the checks below still run.
            switch (ScriptData)
            {
                case DataEventScriptInfo scriptInfo when (scriptInfo.Name == "Refreshed"):
                    // Takes the first package data element whose Name equals the script's
                    // DataElementInfoName; with no match dataElement is null, no type test passes
                    // and nothing is added. MainWindow.Current, its ViewModel, Package and Data
                    // must all be non-null here.
                    var dataElement =
                        MainWindow.Current.ViewModel.Package.Data.Elements.FirstOrDefault(e =>
                            e.Name == scriptInfo.DataElementInfoName);
                    // A list element gets its own expanded group addressing its first row, while
                    // plain string, number and boolean elements below are added as single
                    // properties straight onto the node.
                    if (dataElement is ListElementInfo listElement)
                    {
                        mainGroup = new LuaMainGroupSnippetNodeItem(listElement.Name) { ParentNode = node, IsExpanded = true };
                        // The doubled braces leave a literal {0} in the text, so for a list named
                        // orders the template passed on is "data.orders[0].{0}", with the
                        // placeholder still unfilled.
                        AddProperties(mainGroup, listElement.Name, listElement, $"data.{listElement.Name}[0].{{0}}", null, null, SnippetScope.ScriptBox);
                        node.Children.Add(mainGroup);
                        itemsAdded = 1;
                    }
                    else if (dataElement is ObdenixStringElementInfo plainStringElement)
                    {
                        // A scalar element is read in Lua directly as data.<name>, e.g.
                        // data.temperature for an element named temperature, with its element info
                        // type passed as the property type.
                        node.AddProperty(plainStringElement.Name, plainStringElement.Name, $"data.{plainStringElement.Name}", typeof(ObdenixStringElementInfo));
                        itemsAdded = 1;
                    }
                    else if (dataElement is ObdenixNumberElementInfo plainNumberElement)
                    {
                        node.AddProperty(plainNumberElement.Name, plainNumberElement.Name, $"data.{plainNumberElement.Name}", typeof(ObdenixNumberElementInfo));
                        itemsAdded = 1;
                    }
                    else if (dataElement is ObdenixBooleanElementInfo plainBooleanElement)
                    {
                        node.AddProperty(plainBooleanElement.Name, plainBooleanElement.Name, $"data.{plainBooleanElement.Name}", typeof(ObdenixBooleanElementInfo));
                        itemsAdded = 1;
                    }

                    break;
            }

            // A second pattern switch captures ScriptData when it is a GlobalEventScriptInfo; the
            // Refreshed branch above never returns, so this runs on every call.
            switch (ScriptData)
            {
                case GlobalEventScriptInfo info:
                    globalEventScriptInfo = info;
                    break;
            }



            if (globalEventScriptInfo != null)
            {
                // Created unattached, with only ParentNode set; it joins the node only if the
                // event name below added children to it.
                mainGroup = new LuaMainGroupSnippetNodeItem("Loc _General_Event", "Loc _General_TheDataOfTheCurrentEvent_") { ParentNode = node };
                mainGroup.IsExpanded = true;
                // Event names are matched case-sensitively; each case lists the fields the e table
                // carries for that event, and an unlisted name leaves the group empty.
                switch (globalEventScriptInfo.Name)
                {
                    case "KeyPressed":
                        mainGroup.AddStringProperty("Loc SnippetsCollection_Key", "Loc SnippetsCollection_TypeOfVirtualKeyPressedAsString_", "keytostring(e.key)");
                        mainGroup.AddStringProperty("Loc SnippetsCollection_Modifier", "Loc SnippetsCollection_TypeOfModifierPressedAsString_", "modifiertostring(e.modifier) -- Possible modifiers \"Shift\", \"Control\", \"Alt\"");
                        // Besides the two properties, this adds a ready-made Lua block that
                        // compares the pressed key as a string, with an empty body for the author
                        // to fill.
                        mainGroup.AddExample("Loc _General_CheckPressedKey", "if keytostring(e.key) == 'P' then\n\nend\n");
                        break;
                    case "KeyInput":
                        mainGroup.AddStringProperty("Loc _General_Text_1", "Loc SnippetsCollection_TextTypedUntilTheENTERKeyGotPressed_", "e.text");
                        break;
                    case "DataSourceUpdateFailed":
                        mainGroup.AddStringProperty("Loc _General_DataSourceName", "Loc SnippetsCollection_NameOfTheDatasourceWhereAUpdateFailed_", "e.datasourcename");
                        mainGroup.AddStringProperty("Loc SnippetsCollection_ErrorMessage", "Loc SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_", "e.errormessage");
                        break;
                    case "ScreenClicked":
                        mainGroup.AddNumberProperty("Loc SnippetsCollection_XCoordinate", "Loc SnippetsCollection_XCoordinateOfTheClickedPoint", "e.x");
                        mainGroup.AddNumberProperty("Loc SnippetsCollection_YCoordinate", "Loc SnippetsCollection_YCoordinateOfTheClickedPoint", "e.y");
                        break;
                    case "CallIncoming":
                        mainGroup.AddStringProperty("Loc SinppetsCollection_Caller", "Loc SinppetsCollection_CallerDesc", "e.caller");
                        mainGroup.AddStringProperty("Loc SnippetsCollection_RemoteEndpoint", "Loc SnippetsCollection_RemoteEndpointDesc", "e.remoteendpoint");
                        break;
                    // CallEnded falls through to CallStarted, so both events offer only the remote
                    // endpoint, while CallIncoming also lists the caller.
                    case "CallEnded":
                    case "CallStarted":
                        mainGroup.AddStringProperty("Loc SnippetsCollection_RemoteEndpoint", "Loc SnippetsCollection_RemoteEndpointDesc", "e.remoteendpoint");
                        break;
                    case "VoIPSignalReceived":
                        mainGroup.AddStringProperty("Loc SnippetsCollection_Signal", "Loc SnippetsCollection_SignalDesc", "e.signal");
                        break;
                }

                // An empty group, from an event name not listed above, is dropped, and control
                // falls through to the timer, mock and data-type checks.
                if (mainGroup.Children.Count > 0)
                {
                    node.Children.Add(mainGroup);
                    return 1;
                }
            }

            // Timer scripts are recognised by comparing ScriptType with the TimerScriptInfo type
            // exactly, so a derived type would not match; the timer table exposes its name and run
            // count.
            if (ScriptType == typeof(TimerScriptInfo))
            {
                mainGroup = node.AddMainGroup("Loc _General_Timer", "Loc SnippetsCollection_DataOfTheCurrentTimer_");
                mainGroup.IsExpanded = true;
                mainGroup.AddStringProperty("Loc _General_GetName", "Loc SnippetsCollection_NameOfTheTimer_", "timer.name");
                mainGroup.AddNumberProperty("Loc _General_GetCurrentRunCount", "Loc SnippetsCollection_CountOfTheNumberTheTimerRunned_", "timer.currentruncount");
                return 1;
            }

            // The mock checks compare MockType by exact type, and the first match returns; each
            // builds an expanded Event group of e fields.
            if (MockType == typeof(DataRowLoadedRoutedEventArgsMock))
            {
                mainGroup = node.AddMainGroup("Loc _General_Event", "Loc _General_TheDataOfTheCurrentEvent_");
                mainGroup.IsExpanded = true;
                mainGroup.AddProperty("Loc SnippetsCollection_RowIndex", "Loc SnippetsCollection_RowIndexTip", "e.index");
                // Each AddMethod call passes a label key, a tip key, the insert text before the
                // argument, the text after it and a full sample; here the sample indexes the
                // datarow by a quoted column name.
                mainGroup.AddMethod("Loc SnippetsCollection_RowValues", "Loc SnippetsCollection_RowValuesTip", "e.datarow[", "]", "e.datarow[\"<columnName>\"]");
                // The suffix holds one comma fewer than the sample has arguments: colorrow takes
                // two arguments in its sample and its suffix has one comma, while setcelltext
                // below takes three and has two.
                mainGroup.AddMethod("Loc _General_ColorRowBackground_1", "Loc SnippetsCollection_ColorsARowWithTheDefiniedBackgroundColor_", "table.colorrow(", ", )", "table.colorrow(e, brushes.red)");
                mainGroup.AddMethod("Loc _General_ColorRowText_1", "Loc SnippetsCollection_ColorsARowWithTheDefiniedTextColor_", "table.colorrowtext(", ", )", "table.colorrowtext(e, brushes.red)");
                mainGroup.AddMethod("Loc _General_GetCellText", "Loc SnippetsCollection_GivesBackTheTextOfAColumnOnTheDefiniedIndex_", "table.getcelltext(", ", )", "table.getcelltext(e, 0)");
                mainGroup.AddMethod("Loc _General_SetCellText", "Loc SnippetsCollection_SetsTheTextOfAColumnOnADefiniedIndexToAValue_", "table.setcelltext(", ", , )", "table.setcelltext(e, 0, 'Hello')");
                // The closing quotes of the raw string literal set the indentation that is
                // stripped, so the inserted example starts at column zero and ends with one
                // newline.
                mainGroup.AddExample("Loc SnippetsCollection_SetCellTextsToUpperLetters_1stRow_", """
                                                                                                 --Sets all Texts of the first table column to upper letters
                                                                                                 e.Columns[0].TextControl.Text = string.upper(e.Columns[0].TextControl.Text)

                                                                                                 """);
                return 1;
            }


            // Cell taps expose the row and column numbers, and the example uses them to index a
            // data source named table.
            if (MockType == typeof(CellTappedEventArgsMock))
            {
                mainGroup = node.AddMainGroup("Loc _General_Event", "Loc _General_TheDataOfTheCurrentEvent_");
                mainGroup.IsExpanded = true;
                mainGroup.AddProperty("Loc _General_GetRow_1", "Loc SnippetsCollection_RowNumberOfTheCellTapped_", "e.row");
                mainGroup.AddProperty("Loc _General_GetColumn", "Loc SnippetsCollection_ColumnNumberOfTheCellTapped_", "e.column");
                mainGroup.AddExample("Loc SnippetsCollection_GetTheContentOfCell", """
                                                                                   --Sets the content of the Datasource 'table' on the row- and columnnumber of the clicked table cell to the local var cell
                                                                                   local cell = data.table[e.row][e.column]

                                                                                   """);
                return 1;
            }

            // Appointment taps expose the row index and the appointment's subject, start and end
            // time, plus the same datarow lookup by column name as the row-loaded event.
            if (MockType == typeof(AppointmentTappedRoutedEventArgsMock))
            {
                mainGroup = node.AddMainGroup("Loc _General_Event", "Loc _General_TheDataOfTheCurrentEvent_");
                mainGroup.IsExpanded = true;
                mainGroup.AddProperty("Loc SnippetsCollection_RowIndex", "Loc SnippetsCollection_RowIndexTip", "e.rowindex");
                mainGroup.AddProperty("Loc SchedulerInfo_Subject", "Loc SnippetsCollection_AppointmentSubjectTip", "e.subject");
                mainGroup.AddProperty("Loc SchedulerInfo_StartTime", "Loc SnippetsCollection_AppointmentStartTimeTip", "e.starttime");
                mainGroup.AddProperty("Loc SchedulerInfo_EndTime", "Loc SnippetsCollection_AppointmentEndTimeTip", "e.endtime");
                mainGroup.AddMethod("Loc SnippetsCollection_RowValues", "Loc SnippetsCollection_RowValuesTip", "e.datarow[", "]", "e.datarow[\"<columnName>\"]");
                return 1;
            }

            // A tap on empty space offers only the start time.
            if (MockType == typeof(EmptySpaceTappedRoutedEventArgsMock))
            {
                mainGroup = node.AddMainGroup("Loc _General_Event", "Loc _General_TheDataOfTheCurrentEvent_");
                mainGroup.IsExpanded = true;
                mainGroup.AddProperty("Loc SchedulerInfo_StartTime", "Loc SnippetsCollection_EmptySpaceStartTimeTip", "e.starttime");
                return 1;
            }

            // Dropped elements expose the source and target index; the example reads a column of
            // the element at the target index in a list named mylist.
            if (MockType == typeof(ElementDroppedEventArgsMock))
            {
                mainGroup = node.AddMainGroup("Loc _General_Event", "Loc _General_TheDataOfTheCurrentEvent_");
                mainGroup.IsExpanded = true;
                mainGroup.AddProperty("Loc _General_GetSourceIndex", "Loc SnippetsCollection_SourcePositionDroppedElement", "e.sourceindex");
                mainGroup.AddProperty("Loc _General_GetTargetIndex", "Loc SnippetsCollection_TargetPositionDroppedElement", "e.targetindex");
                mainGroup.AddExample("Loc SnippetsCollection_GetTheContentOfDroppedElement", """
                                                                                             --Sets the content of the dropped element of list 'mylist'
                                                                                             local element = data.mylist[e.targetindex].columnname

                                                                                             """);
                return 1;
            }


            // The additional-data-type checks run only when no event, timer or mock branch
            // returned; each adds a Parameter group with SnippetScope.ScriptBox, the scope also
            // given to the event-args group below.
            if (CurrentAdditionalDataType == LuaSnippetsAdditionalDataTypes.AzureIotHubMessage)
            {
                mainGroup = node.AddMainGroup("Loc _General_Parameter", "Loc _General_ParameterDataOfTheAzureIoTHubDatasource_", SnippetScope.ScriptBox);
                mainGroup.IsExpanded = true;
                // Message fields sit in a nested expanded group, and their Lua paths read from a
                // message table rather than from e.
                var group = mainGroup.AddGroup("Loc _General_Message", "Loc _General_DataOfTheCurrentMessage_");
                group.IsExpanded = true;
                group.AddStringProperty("Loc _General_GetTimestamp", "Loc _General_TimestampOfTheLastMessage_", "message.timestamp");
                group.AddStringProperty("Loc SnippetsCollection_GetTopic", "Loc SnippetsCollection_TopicOfTheLastMessage_", "message.topic");
                group.AddStringProperty("Loc _General_GetText", "Loc _General_TextOfTheLastMessage_", "message.text");

                return 1;
            }

            // Direct IoT Hub scripts get the payload as JSON text only, with no nested message
            // group.
            if (CurrentAdditionalDataType == LuaSnippetsAdditionalDataTypes.AzureIotHubDirect)
            {
                mainGroup = node.AddMainGroup("Loc _General_Parameter", "Loc _General_ParameterDataOfTheAzureIoTHubDatasource_", SnippetScope.ScriptBox);
                mainGroup.IsExpanded = true;
                mainGroup.AddStringProperty("Loc SnippetsCollection_GetPayloadAsJSON", "Loc SnippetsCollection_GetTheCurrentPayload_", "payload.dataasjson");
                return 1;
            }

            // Event Hub messages carry the same timestamp and text as IoT Hub messages, but no
            // topic.
            if (CurrentAdditionalDataType == LuaSnippetsAdditionalDataTypes.AzureEventHubMessage)
            {
                mainGroup = node.AddMainGroup("Loc _General_Parameter", "Loc SnippetsCollection_ParameterDataOfTheAzureEventHubDatasource_", SnippetScope.ScriptBox);
                mainGroup.IsExpanded = true;
                var group = mainGroup.AddGroup("Loc _General_Message", "Loc _General_DataOfTheCurrentMessage_");
                group.IsExpanded = true;
                group.AddStringProperty("Loc _General_GetTimestamp", "Loc _General_TimestampOfTheLastMessage_", "message.timestamp");
                group.AddStringProperty("Loc _General_GetText", "Loc _General_TextOfTheLastMessage_", "message.text");

                return 1;
            }

            // Mail messages add from, subject and body to the timestamp.
            if (CurrentAdditionalDataType == LuaSnippetsAdditionalDataTypes.Mail)
            {
                mainGroup = node.AddMainGroup("Loc _General_Parameter", "Loc SnippetsCollection_ParameterDataOfTheMailDatasource_", SnippetScope.ScriptBox);
                mainGroup.IsExpanded = true;
                var group = mainGroup.AddGroup("Loc _General_Message", "Loc _General_DataOfTheCurrentMessage_");
                group.IsExpanded = true;
                group.AddStringProperty("Loc _General_GetTimestamp", "Loc _General_TimestampOfTheLastMessage_", "message.timestamp");
                group.AddStringProperty("Loc SnippetsCollection_GetFrom", "Loc SnippetsCollection_FromAddressOfTheLastMessage_", "message.from");
                group.AddStringProperty("Loc SnippetsCollection_GetSubject", "Loc SnippetsCollection_SubjectOfTheLastMessage_", "message.subject");
                group.AddStringProperty("Loc SnippetsCollection_GetBody", "Loc SnippetsCollection_BodyTextOfTheLastMessage_", "message.body");
                return 1;
            }

            if (CurrentAdditionalDataType == LuaSnippetsAdditionalDataTypes.OpcUa)
            {
                mainGroup = node.AddMainGroup("Loc _General_Parameter", "Loc SnippetsCollection_ParameterDataOfTheOPCUADatasource_", SnippetScope.ScriptBox);
                mainGroup.IsExpanded = true;
                var group = mainGroup.AddGroup("Loc _General_Message", "Loc _General_DataOfTheCurrentMessage_");
                group.IsExpanded = true;
                // type and itemValue go through AddProperty instead of AddStringProperty; paths in
                // this branch keep camel case, as in message.itemID, unlike the lowercased paths
                // built from reflection below.
                group.AddProperty("Loc SnippetsCollection_GetType", "Loc SnippetsCollection_TypeOfTheLastNotification_OpcUAMessageTypes_DataValue_Event_",
                    "message.type");
                group.AddStringProperty("Loc _General_GetTimestamp", "Loc _General_TimestampOfTheLastMessage_", "message.timestamp");
                group.AddStringProperty("Loc SnippetsCollection_GetItemID", "Loc SnippetsCollection_IDOfTheLastMessage_", "message.itemID");
                group.AddProperty("Loc SnippetsCollection_GetItemValue", "Loc SnippetsCollection_ValueOfTheLastMessage_", "message.itemValue");

                // A second group under the same Parameter node lists the fields found under
                // message.event; its description key ties them to event notifications.
                var eventGroup = mainGroup.AddGroup("Loc _General_Event", "Loc SnippetsCollection_EventFieldsOfTheLastMessageIfEventNotification_");
                eventGroup.IsExpanded = true;
                eventGroup.AddProperty("Loc SnippetsCollection_GetEventID", "Loc SnippetsCollection_EventID_", "message.event.eventId");
                eventGroup.AddProperty("Loc SnippetsCollection_GetEventType", "Loc SnippetsCollection_EventTypeOfTypeNodeId_", "message.event.eventType");
                eventGroup.AddStringProperty("Loc SnippetsCollection_GetEventTypeName", "Loc SnippetsCollection_EventTypeName_", "message.event.eventTypeName");
                eventGroup.AddProperty("Loc SnippetsCollection_GetLocalTime", "Loc SnippetsCollection_EventLocalTime_", "message.event.localTime");
                eventGroup.AddStringProperty("Loc SnippetsCollection_GetMessage", "Loc SnippetsCollection_EventMessage_", "message.event.message");
                eventGroup.AddProperty("Loc SnippetsCollection_GetReceiveTime", "Loc SnippetsCollection_EventReceiveTime_", "message.event.receiveTime");
                eventGroup.AddProperty("Loc SnippetsCollection_GetSeverity", "Loc SnippetsCollection_EventSeverity_", "message.event.severity");
                eventGroup.AddStringProperty("Loc SnippetsCollection_GetSourceName", "Loc SnippetsCollection_EventSourceName_", "message.event.sourceName");
                eventGroup.AddProperty("Loc SnippetsCollection_GetSourceNode", "Loc SnippetsCollection_EventSourceNode_", "message.event.sourceNode");
                return 1;
            }


            // Reached only when no branch above returned; the group is built from the live
            // ScriptEventArgs object, so its Lua paths start with the lowercased ArgName rather
            // than a fixed e.
            if (ScriptEventArgs != null)
            {
                // Like the global-event group, it is created unattached and added to the node only
                // if it ends up with children.
                mainGroup = new LuaMainGroupSnippetNodeItem("Loc SnippetsCollection_EventArgs", "Loc SnippetsCollection_EventSpecificArgumentsUsableInThisScript_", SnippetScope.ScriptBox) { ParentNode = node };
                mainGroup.IsExpanded = true;
                // The runtime type is read once and used both for the property lists in the switch
                // and for the method list after it, so methods are listed whichever case matched.
                var type = ScriptEventArgs.GetType();
                switch (ScriptEventArgs)
                {
                    // Edge1 refresh contexts split their visible properties: Name goes straight
                    // onto the main group, every other visible property goes into the WasRefreshed
                    // group, and Data is replaced by a fixed list of IO fields.
                    case RefreshedEdge1ListElementInfoContext refreshedInfo:
                    {
                        // Holds the per-column flags; it is attached after the optional data
                        // group, so in the tree it follows that group.
                        var newValuesGroup = new LuaGroupSnippetNodeItem("Loc SnippetsCollection_WasRefreshed", "Loc SnippetsCollection_BooleanValuesForAllColumns_TrueIfTheyWereRefreshedFalseOther") { ParentNode = mainGroup };

                        LuaGroupSnippetNodeItem refreshedDataGroup = null;
                        foreach (var prop in type.GetProperties())
                        {
                            // Data is skipped here because its fields are listed by hand from
                            // refreshedInfo.Data below instead of by reflection.
                            if (prop.Name.Equals("Data", StringComparison.InvariantCulture))
                            {
                                continue;
                            }

                            // A property is listed only when it carries MoonSharpVisibleAttribute
                            // with Visible set; a missing attribute yields null, which the ??
                            // turns into false.
                            if (prop.GetCustomAttribute<MoonSharpVisibleAttribute>()?.Visible ?? false)
                            {
                                var descr = "Loc _General_EventProperty";
                                // The first Description attribute replaces the default
                                // localization key only if its text is non-blank; an empty or
                                // whitespace description keeps the key.
                                var attr = prop.GetCustomAttributes<DescriptionAttribute>().FirstOrDefault();
                                if (attr != null && attr.Description.IsNotNullOrWhiteSpace())
                                {
                                    descr = attr.Description;
                                }

                                // The comparison is case-sensitive, so only a property spelled
                                // exactly Name lands in the main group.
                                if (prop.Name.Equals("Name", StringComparison.InvariantCulture))
                                {
                                    mainGroup.AddStringProperty(prop.Name, descr, $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.{prop.Name.ToLowerInvariant()}");
                                }
                                else
                                {
                                    // Both parts of the path are lowercased invariantly, so an
                                    // ArgName of Box and a property Out2 give box.out2.
                                    newValuesGroup.AddProperty(prop.Name, descr, $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.{prop.Name.ToLowerInvariant()}", prop.PropertyType);
                                }

                            }
                        }

                        // The fixed IO list is offered only when the context already holds Data;
                        // with Data null this group is never created.
                        if (refreshedInfo.Data != null)
                        {
                            refreshedDataGroup = new LuaGroupSnippetNodeItem("Loc _General_Data_1_2", "Loc SnippetsCollection_TheNewDatavaluesAssociatedWithThisRefreshedEvent_") { ParentNode = mainGroup };
                            // Starts collapsed, unlike the WasRefreshed group next to it.
                            refreshedDataGroup.IsExpanded = false;
                            // These paths use the lowercased ArgName, like the other paths in
                            // this method.
                            refreshedDataGroup.AddBooleanProperty("Loc _General_Connected", "Loc SnippetsCollection_TrueIfConnected_FalseOtherwise_CanBeNilIfDataAndNotTheConnec", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.data.connected");
                            refreshedDataGroup.AddBooleanProperty("Loc SnippetsCollection_IN0", "Loc SnippetsCollection_TheNewValueOfIN0_CanBeNilIfTheConnectionStatusChanged_", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.data.in0");
                            refreshedDataGroup.AddBooleanProperty("Loc SnippetsCollection_IN1_1", "Loc SnippetsCollection_TheNewValueOfIN1_CanBeNilIfTheConnectionStatusChanged_", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.data.in1");
                            refreshedDataGroup.AddBooleanProperty("Loc SnippetsCollection_IN2_1_2", "Loc SnippetsCollection_TheNewValueOfIN2_CanBeNilIfTheConnectionStatusChanged_", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.data.in2");
                            refreshedDataGroup.AddBooleanProperty("Loc SnippetsCollection_IN3_1_2_3", "Loc SnippetsCollection_TheNewValueOfIN3_CanBeNilIfTheConnectionStatusChanged_", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.data.in3");
                            refreshedDataGroup.AddBooleanProperty("Loc SnippetsCollection_OUT0", "Loc SnippetsCollection_TheNewValueOfOUT0_CanBeNilIfTheConnectionStatusChanged_", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.data.out0");
                            refreshedDataGroup.AddBooleanProperty("Loc SnippetsCollection_OUT1_1", "Loc SnippetsCollection_TheNewValueOfOUT1_CanBeNilIfTheConnectionStatusChanged_", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.data.out1");
                            refreshedDataGroup.AddBooleanProperty("Loc SnippetsCollection_OUT2_1_2", "Loc SnippetsCollection_TheNewValueOfOUT2_CanBeNilIfTheConnectionStatusChanged_", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.data.out2");
                            refreshedDataGroup.AddBooleanProperty("Loc SnippetsCollection_OUT3_1_2_3", "Loc SnippetsCollection_TheNewValueOfOUT3_CanBeNilIfTheConnectionStatusChanged_", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.data.out3");
                            refreshedDataGroup.AddStringProperty("Loc _General_Text_1", "Loc SnippetsCollection_TheNewValueOfText_CanBeNilIfTheConnectionStatusChanged_", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.data.text");
                        }

                        // refreshedDataGroup is non-null exactly when Data was present above, so
                        // this only attaches the group built there.
                        if (refreshedDataGroup != null)
                        {
                            mainGroup.Children.Add(refreshedDataGroup);
                        }

                        // The WasRefreshed group is attached even when no property went into it,
                        // so in this case the main group always has children and is always added
                        // to the node.
                        newValuesGroup.IsExpanded = true;
                        mainGroup.Children.Add(newValuesGroup);
                    }
                        break;
                    // Adc refresh contexts are listed by fixed paths rather than by reflection:
                    // the box name, a connection group and four port groups.
                    case RefreshedEdgeAdcListElementInfoContext when (ScriptEventArgs is RefreshedEdgeAdcListElementInfoContext):
                    {
                        mainGroup.AddStringProperty("Loc _General_Name", "Loc SnippetsCollection_TheNameOfTheObdenixEdgeBoxTriggering", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.name");
                        var connGroup = mainGroup.AddGroup("Loc _General_Connection", "Loc SnippetsCollection_GetInformationAboutTheConnectionState");
                        connGroup.AddBooleanProperty("Loc _General_Connection", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.connection.connected");
                        connGroup.AddBooleanProperty("Loc SnippetsCollection_Changed", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.connection.changed");

                        // i runs from 1 to 4, giving groups Port 1 to Port 4 with paths such as
                        // box.port3.voltage for an ArgName of Box; the properties inside carry
                        // only a label and a path.
                        for (var i = 1; i <= 4; i++)
                        {

                            var portGroup = mainGroup.AddGroup($"Port {i}", "Loc SnippetsCollection_GetInformationAboutThePort");
                            portGroup.AddNumberProperty("Loc _General_Value", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.port{i}.value");
                            portGroup.AddNumberProperty("Loc SnippetsCollection_Voltage", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.port{i}.voltage");
                            portGroup.AddBooleanProperty("Loc SnippetsCollection_Changed", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.port{i}.changed");
                            portGroup.AddBooleanProperty("Loc _General_IsEnabled", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.port{i}.isenabled");
                        }

                        break;
                    }
                    // Any other context is listed by reflection alone, and every visible property
                    // goes straight into the main group.
                    default:
                    {

                        foreach (var prop in type.GetProperties())
                        {
                            if (prop.GetCustomAttribute<MoonSharpVisibleAttribute>()?.Visible ?? false)
                            {
                                var descr = "Loc _General_EventProperty";
                                var attr = prop.GetCustomAttributes<DescriptionAttribute>().FirstOrDefault();
                                if (attr != null && attr.Description.IsNotNullOrWhiteSpace())
                                {
                                    descr = attr.Description;
                                }

                                // Array properties get an [i] index appended and keep their raw
                                // name as label, so a property Values under ArgName Box gives
                                // box.values[i]; other properties are labelled through
                                // CamelCaseToSpaces.
                                if (prop.PropertyType.IsArray)
                                {
                                    mainGroup.AddProperty(prop.Name, descr, $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.{prop.Name.ToLowerInvariant()}[i]", prop.PropertyType);
                                }
                                else
                                {
                                    mainGroup.AddProperty(CamelCaseToSpaces(prop.Name), descr, $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.{prop.Name.ToLowerInvariant()}", prop.PropertyType);
                                }
                            }
                        }

                        break;
                    }
                }

                // GetMethods returns the runtime type's public methods, inherited ones included;
                // only those marked visible to MoonSharp are offered, with the default method key
                // when no non-blank description exists.
                foreach (var method in type.GetMethods())
                {
                    if (method.GetCustomAttribute<MoonSharpVisibleAttribute>()?.Visible ?? false)
                    {
                        var descr = "Loc SnippetsCollection_EventMethod";
                        var attr = method.GetCustomAttributes<DescriptionAttribute>().FirstOrDefault();
                        if (attr != null && attr.Description.IsNotNullOrWhiteSpace())
                        {
                            descr = attr.Description;
                        }

                        // The prefix ends with the lowercased method name and an open parenthesis,
                        // the suffix is GetCommasForParameterCount's text plus a closing
                        // parenthesis, and the sample is GetSimpleExampleForMethod's text after
                        // the lowercased ArgName and a dot; the return type goes through
                        // ToReturnType.
                        mainGroup.AddMethod(CamelCaseToSpaces(method.Name), descr, $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.{method.Name.ToLowerInvariant()}(", $"{GetCommasForParameterCount(method.GetParameters())})", $"{ScriptEventArgs.ArgName.ToLowerInvariant()}.{GetSimpleExampleForMethod(method)}", method.ReturnType.ToReturnType());
                    }
                }

                // In the default case a context with no visible properties or methods leaves the
                // group empty, and it is then not shown.
                if (mainGroup.Children.Count > 0)
                {
                    node.Children.Add(mainGroup);
                }
            }


            // The event-args group does not change itemsAdded, so the value returned here is 1
            // only when the Refreshed data element branch added an entry.
            return itemsAdded;
        }
    }
}
