/*
 * Builds the "this dataflow" and "this event" groups of the snippet tree. Each group is filled
 * with block items whose Block text names a block identifier, sometimes followed by a pipe and
 * tilde-separated parts, and whose DataType records what the block yields. Both methods read state
 * held on the partial class (CurrentAdditionalDataType, CurrentAdditionalData, ScriptData,
 * ScriptType, MockType and ScriptEventArgs), so that state must be set before either is called.
 * The dataflow method attaches its group under the given node as soon as the dataflow context
 * applies. The event method fills a detached group and attaches it only when some branch added
 * something. Both return 1 when they published items and 0 otherwise, and event arguments without
 * a dedicated branch are described by reflecting over their MoonSharp-visible members.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix.BuildingBlocks;
using Obdenix.Common;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting.Mocks;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using PropertyInfo = System.Reflection.PropertyInfo;
using Loc = Obdenix.Resources;

namespace Obdenix.Designer.Scripting;

/// <summary>
/// This is no collection it is just a container for variables
/// and a method to create the content during run time
/// </summary>
internal partial class SnippetsCollection
{
    #region Methods

    /// <summary>
    /// Works only when the current additional data type is Dataflow; otherwise it returns 0 and
    /// leaves node untouched. The group always gets the index block. The neighbor-row,
    /// query-parameter and field blocks appear only when CurrentAdditionalData is the expected
    /// three-part tuple. A Dataflow context with any other additional data therefore yields a group
    /// holding just the index item, and the method still returns 1.
    /// </summary>
    public int AddBlockItemsForDataThisDataflow(SnippetNodeItem node)
    {
        // Every addition below happens inside this check, so a non-dataflow context falls straight
        // through to the return of 0.
        if (this.CurrentAdditionalDataType == LuaSnippetsAdditionalDataTypes.Dataflow)
        {
            // The two strings are #RRGGBB color values, and the same pair is repeated for both
            // event groups, so changing the look means changing all three constructors.
            BlockMainGroupSnippetNodeItem blockMainGroupSnippetNodeItem = new(Loc.SnippetsCollection_ThisDataflow, "#F5EDE9", "#99451F")
            {
                ParentNode = node,
                IsExpanded = true,
            };
            // Attached before any child exists, so the group shows up even when the tuple check
            // below fails and only the index block is added.
            node.Children.Add(blockMainGroupSnippetNodeItem);

            // index of current element
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetIndex)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_dataflow_parameter_index",
                DataType = typeof(double)
            });

            // compared to the dataflow editor, only the fields of the datasource of the dataflow are of interest
            if (this.CurrentAdditionalData is Tuple<ObjectElementUserData, DataElementInfoTypes, QueryListElementInfo> customData)
            {
                // The null-conditional chain makes dataflowFields null when Item1 or its Value is
                // null. The four neighbor blocks below are still built and receive that null,
                // while the field loop at the end is skipped.
                DataElementInfoCollection dataflowFields = customData.Item1?.Value?.Properties;

                // columns of next and previous dataflow element
                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetColumnFromNextRow)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = XmlBlocks.ParameterDataflowNeighborItemBlock("pb_get_dataflow_parameter_next_item", dataflowFields),
                    DataType = typeof(object),
                });

                // Same helper as the next-row block, differing only in the block identifier; both
                // getters are typed object because the chosen column can hold any value.
                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetColumnFromPreviousRow)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = XmlBlocks.ParameterDataflowNeighborItemBlock("pb_get_dataflow_parameter_previous_item", dataflowFields),
                    DataType = typeof(object),
                });

                // The two exists blocks use the same helper and field collection as the getters
                // but are typed bool, since they report whether a neighbor row is there rather
                // than a column value.
                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_NextItemExists)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = XmlBlocks.ParameterDataflowNeighborItemBlock("pb_get_dataflow_parameter_next_item_exists", dataflowFields),
                    DataType = typeof(bool),
                });

                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_PreviousItemExists)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = XmlBlocks.ParameterDataflowNeighborItemBlock("pb_get_dataflow_parameter_previous_item_exists", dataflowFields),
                    DataType = typeof(bool),
                });

                // query list parameters
                if (customData.Item3 is QueryListElementInfo queryListElementInfo &&
                    queryListElementInfo.Parameters is not null &&
                    queryListElementInfo.Parameters.Count > 0)
                {
                    // The parameter group is created only when the tuple's third item has at least
                    // one parameter, so dataflows without query parameters show no empty group.
                    LuaGroupSnippetNodeItem luaGroupSnippetNodeItem = blockMainGroupSnippetNodeItem.AddGroup(Loc.SnippetsCollection_QueryListParameters, Loc.SnippetsCollection_TheParametersOfTheCurrentDataflow_);
                    foreach (QueryListElementParameterInfo queryElementParameterInfo in queryListElementInfo.Parameters)
                    {
                        // Starts as string, so any parameter type other than Number or Boolean
                        // falls back to string. For example, a Number parameter named limit maps
                        // to double, and its block and DataType both use double.
                        Type luaType = typeof(string);
                        // No default branch is needed because the string initialization above
                        // already covers every unlisted enum value.
                        switch (queryElementParameterInfo.Type)
                        {
                            case QueryListElementParameterInfoTypes.Number:
                                luaType = typeof(double);
                                break;

                            case QueryListElementParameterInfoTypes.Boolean:
                                luaType = typeof(bool);
                                break;
                        }

                        // add block item
                        BlockSubGroupSnippetNodeItem subGroup = new(queryElementParameterInfo.Name)
                        {
                            ParentNode = luaGroupSnippetNodeItem,
                            IsExpanded = false,
                        };
                        // Each parameter gets its own collapsed subgroup under the parameter
                        // group, holding one get-value block built from the parameter name and the
                        // mapped type.
                        luaGroupSnippetNodeItem.Children.Add(subGroup);

                        // Block text and DataType both take luaType, so the generated block and
                        // the type shown for it cannot disagree.
                        subGroup.Children.Add(new BlockSnippetNodeItem(Loc._General_GetValue)
                        {
                            ParentNode = subGroup,
                            Block = XmlBlocks.ParameterDataflowParameterBlock(queryElementParameterInfo.Name, luaType),
                            DataType = luaType,
                        });
                    }
                }

                // dataflow fields
                if (dataflowFields is not null)
                foreach (DataElementInfo dataflowField in customData.Item1.Value.Properties)
                {
                    // Field subgroups hang directly under the main group, after the neighbor
                    // blocks and the parameter group, and start expanded, unlike the collapsed
                    // parameter subgroups. The loop reads customData.Item1.Value.Properties
                    // directly. That is sound because a non-null dataflowFields implies Item1 and
                    // Value are non-null, and it is the same collection.
                    BlockSubGroupSnippetNodeItem dataSetVar = new(dataflowField.Name)
                    {
                        ParentNode = blockMainGroupSnippetNodeItem,
                        IsExpanded = true,
                    };
                    blockMainGroupSnippetNodeItem.Children.Add(dataSetVar);

                    // The block is generated from the whole field object, while DataType is mapped
                    // from the field's own type through ConvertToBlockDataType.
                    dataSetVar.Children.Add(new BlockSnippetNodeItem(Loc._General_GetValue)
                    {
                        ParentNode = dataSetVar,
                        Block = XmlBlocks.ParameterDataflowItemColumnBlock(dataflowField),
                        DataType = ConvertToBlockDataType(dataflowField.Type),
                    });
                }
            }

            // Returned for every dataflow context, whether or not the tuple matched and field
            // items were added.
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Gathers event-specific blocks into a detached "this event" group through a series of
    /// independent checks, several of which can add items in one call. The group is attached to
    /// node only when dataPublished is 1 at the end. For a Refreshed data-event script, a separate
    /// group named after the data element is attached directly. Returns 0 or 1.
    /// </summary>
    public int AddBlockItemsForDataThisEvent(SnippetNodeItem node)
    {
        // A 0/1 flag shared by every branch, including the Refreshed branch; it decides the final
        // attach and is also the return value.
        int dataPublished = 0;
        // Deliberately not added to node yet; the check at the end attaches it only when it has
        // something to show.
        BlockMainGroupSnippetNodeItem blockMainGroupSnippetNodeItem = new(Loc.SnippetsCollection_ThisEvent, "#F5EDE9", "#99451F")
        {
            ParentNode = node,
            IsExpanded = true,
        };

        // is datasource script
        if (this.ScriptData is DataEventScriptInfo scriptInfo &&
            scriptInfo.Name == "Refreshed")
        {
            // Looks up the data element by name in the package of the current main window. When
            // none matches, obdenixData is null, the title below falls back to the stored name,
            // and no type branch runs, so nothing from this part is attached.
            DataElementInfo obdenixData = MainWindow.Current.ViewModel.Package.Data.Elements.FirstOrDefault(e => e.Name == scriptInfo.DataElementInfoName);
            BlockMainGroupSnippetNodeItem blockMainGroupSnippetNodeItemRefreshed = new(obdenixData?.Name ?? scriptInfo.DataElementInfoName, "#F5EDE9", "#99451F")
            {
                ParentNode = node,
                IsExpanded = true,
            };

            // list
            if (obdenixData is ListElementInfo list)
            {
                // Adds one block per list column, packing element name, column name and the
                // column's DataType after the pipe. For example, element Orders with column Total
                // gives "pb_get_refreshed_script_column|Orders~Total~" followed by that column's
                // DataType text.
                foreach (ListElementColumnInfo item in list.Columns)
                {
                    blockMainGroupSnippetNodeItemRefreshed.Children.Add(new BlockSnippetNodeItem(item.Name)
                    {
                        ParentNode = blockMainGroupSnippetNodeItemRefreshed,
                        Block = $"pb_get_refreshed_script_column|{scriptInfo.DataElementInfoName}~{item.Name}~{item.DataType}",
                        DataType = ConvertToBlockDataType(item.DataType)
                    });
                }
                // Set even when the list has no columns, so an empty list still attaches an empty
                // refreshed group.
                dataPublished = 1;
            }

            // string
            else if (obdenixData is ObdenixStringElementInfo)
            {
                // Scalar elements expose a single block named after the element that reads the
                // variable of the same name. The string, number and boolean cases differ only in
                // block identifier and DataType.
                blockMainGroupSnippetNodeItemRefreshed.Children.Add(new BlockSnippetNodeItem(obdenixData.Name)
                {
                    ParentNode = blockMainGroupSnippetNodeItemRefreshed,
                    Block = "pb_get_string_variable|" + obdenixData.Name,
                    DataType = typeof(string)
                });
                dataPublished = 1;
            }

            // number
            else if (obdenixData is ObdenixNumberElementInfo)
            {
                blockMainGroupSnippetNodeItemRefreshed.Children.Add(new BlockSnippetNodeItem(obdenixData.Name)
                {
                    ParentNode = blockMainGroupSnippetNodeItemRefreshed,
                    Block = "pb_get_number_variable|" + obdenixData.Name,
                    DataType = typeof(double)
                });
                dataPublished = 1;
            }

            // boolean
            else if (obdenixData is ObdenixBooleanElementInfo)
            {
                blockMainGroupSnippetNodeItemRefreshed.Children.Add(new BlockSnippetNodeItem(obdenixData.Name)
                {
                    ParentNode = blockMainGroupSnippetNodeItemRefreshed,
                    Block = "pb_get_boolean_variable|" + obdenixData.Name,
                    DataType = typeof(bool)
                });
                dataPublished = 1;
            }

            // Attached only when the element was a list, string, number or boolean, and other
            // element types leave node unchanged here. The flag set in these branches also counts
            // toward the final check that attaches the this-event group.
            if (dataPublished == 1)
            {
                node.Children.Add(blockMainGroupSnippetNodeItemRefreshed);
            }
        }

        // Checks both the declared script type and that data is present; the pattern match below
        // additionally requires ScriptData itself to be a GlobalEventScriptInfo.
        if (this.ScriptType == typeof(GlobalEventScriptInfo) && this.ScriptData is not null)
        {
            if (this.ScriptData is GlobalEventScriptInfo gesi)
            {
                // Event names not listed in this switch add nothing and leave the flag unchanged.
                switch (gesi.Name)
                {
                    case "KeyPressed":
                        // The key check is a generated XML block and sets no DataType, while the
                        // modifier check right after it is a plain bool block.
                        blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_CheckPressedKey, Loc.SnippetsCollection_BlocksToCheckThePressedKey)
                        {
                            ParentNode = blockMainGroupSnippetNodeItem,
                            Block = XmlBlocks.CheckPressedKeyBlock()
                        });

                        blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_CheckPressedKeyModifier, Loc.SnippetsCollection_BlocksToCheckThePressedKeyModifier)
                        {
                            ParentNode = blockMainGroupSnippetNodeItem,
                            Block = "pb_get_event_pressedkeymodifier",
                            DataType = typeof(bool)
                        });

                        dataPublished = 1;
                        break;
                    case "KeyInput":
                        // The text after the pipe has three tilde-separated parts: shown text, a
                        // lowercase key and a type name, the same name~key~type shape the
                        // reflection branch builds from property names. The type name matches
                        // DataType here: String with string, and elsewhere Number with double and
                        // Boolean with bool.
                        blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetText, Loc.SnippetsCollection_TextTypedUntilTheENTERKeyGotPressed_1)
                        {
                            ParentNode = blockMainGroupSnippetNodeItem,
                            Block = "pb_get_event_args|Text~text~String",
                            DataType = typeof(string)
                        });
                        dataPublished = 1;
                        break;
                    case "DataSourceUpdateFailed":
                        // Failed datasource updates expose two string arguments, the datasource
                        // name under key datasourcename and the error text under key errormessage.
                        blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_GetDatasourceName, Loc.SnippetsCollection_NameOfTheDatasourceWhereAUpdateFailed_1)
                        {
                            ParentNode = blockMainGroupSnippetNodeItem,
                            Block = "pb_get_event_args|datasource name~datasourcename~String",
                            DataType = typeof(string)
                        });

                        blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_GetErrorMessage, Loc.SnippetsCollection_MessageOfTheLastErrormessageOfAFailedDatasourceUpdate_1)
                        {
                            ParentNode = blockMainGroupSnippetNodeItem,
                            Block = "pb_get_event_args|error message~errormessage~String",
                            DataType = typeof(string)
                        });
                        dataPublished = 1;
                        break;
                    case "ScreenClicked":
                        // Both coordinates use the Number type name and are typed double, under
                        // keys x and y.
                        blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_XCoordinate, Loc.SnippetsCollection_XCoordinateOfTheClickedPoint)
                        {
                            ParentNode = blockMainGroupSnippetNodeItem,
                            Block = "pb_get_event_args|x~x~Number",
                            DataType = typeof(double)
                        });
                        blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_YCoordinate, Loc.SnippetsCollection_YCoordinateOfTheClickedPoint)
                        {
                            ParentNode = blockMainGroupSnippetNodeItem,
                            Block = "pb_get_event_args|y~y~Number",
                            DataType = typeof(double)
                        });
                        dataPublished = 1;
                        break;
                    case "CallIncoming":
                        // CallIncoming exposes the caller in addition to the remote endpoint that
                        // the start and end cases below also offer.
                        blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SinppetsCollection_Caller, Loc.SinppetsCollection_CallerDesc)
                        {
                            ParentNode = blockMainGroupSnippetNodeItem,
                            Block = "pb_get_event_args|caller~caller~String",
                            DataType = typeof(string)
                        });
                        blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_RemoteEndpoint, Loc.SnippetsCollection_RemoteEndpointDesc)
                        {
                            ParentNode = blockMainGroupSnippetNodeItem,
                            Block = "pb_get_event_args|remoteendpoint~remoteendpoint~String",
                            DataType = typeof(string)
                        });
                        dataPublished = 1;
                        break;
                    case "CallEnded":
                    // CallEnded and CallStarted share one case and expose only the remote
                    // endpoint.
                    case "CallStarted":
                        blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_RemoteEndpoint, Loc.SnippetsCollection_RemoteEndpointDesc)
                        {
                            ParentNode = blockMainGroupSnippetNodeItem,
                            Block = "pb_get_event_args|remoteendpoint~remoteendpoint~String",
                            DataType = typeof(string)
                        });
                        dataPublished = 1;
                        break;
                    case "VoIPSignalReceived":
                        // The signal argument is offered as a single string under key signal.
                        blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_Signal, Loc.SnippetsCollection_SignalDesc)
                        {
                            ParentNode = blockMainGroupSnippetNodeItem,
                            Block = "pb_get_event_args|signal~signal~String",
                            DataType = typeof(string)

                        });
                        dataPublished = 1;
                        break;
                }
            }
        }

        // Timer scripts use pb_get_event_args_code, whose middle part is a dotted path such as
        // timer.name rather than a plain key; the Azure message branches below use the same form.
        if (this.ScriptType == typeof(TimerScriptInfo))
        {
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetName, Loc.SnippetsCollection_NameOfTheTimer_1)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_event_args_code|name~timer.name~String",
                DataType = typeof(string)
            });
            // The run count is the only numeric timer value and uses the Number type name with a
            // double DataType.
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetCurrentRunCount, Loc.SnippetsCollection_CountOfTheNumberTheTimerRunned_1)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_event_args_code|current run count~timer.currentruncount~Number",
                DataType = typeof(double)
            });
            dataPublished = 1;
        }

        // The MockType checks compare exact types with ==, so a subclass of a mock type matches
        // none of them, and at most one of these branches applies in a call.
        if (MockType == typeof(CellTappedEventArgsMock))
        {
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetRow_1, Loc.SnippetsCollection_RowNumberOfTheCellTapped_1)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_event_args|row~row~Number",
                DataType = typeof(double)
            });
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetColumn, Loc.SnippetsCollection_ColumnNumberOfTheCellTapped_1)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_event_args|column~column~Number",
                DataType = typeof(double)
            });
            dataPublished = 1;
        }

        if (this.MockType == typeof(AppointmentTappedRoutedEventArgsMock))
        {
            // Appointment taps expose the row index as a number. Subject and the two time blocks
            // are typed string, with the start and end times built by dedicated XmlBlocks helpers.
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_RowIndex, Loc.SnippetsCollection_AppointmentRowIndexTip)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_appointment_tapped_event_index",
                DataType = typeof(double)
            });

            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SchedulerInfo_Subject, Loc.SnippetsCollection_AppointmentSubjectTip)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_appointment_tapped_event_subject",
                DataType = typeof(string)
            });

            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SchedulerInfo_StartTime, Loc.SnippetsCollection_AppointmentStartTimeTip)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = XmlBlocks.AppointmentTappedEventStartTimeBlock(),
                DataType = typeof(string)
            });

            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SchedulerInfo_EndTime, Loc.SnippetsCollection_AppointmentEndTimeTip)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = XmlBlocks.AppointmentTappedEventEndTimeBlock(),
                DataType = typeof(string)
            });

            // The row values item leaves DataType unset, as do the set-cell-text and two
            // row-coloring items further down.
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_RowValues, Loc.SnippetsCollection_AppointmentRowValueTip)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_appointment_tapped_event_row_value"
            });

            dataPublished = 1;
        }

        if (this.MockType == typeof(EmptySpaceTappedRoutedEventArgsMock))
        {
            // Empty-space taps on the scheduler offer only a start time, built by its own
            // XmlBlocks helper and typed string.
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SchedulerInfo_StartTime, Loc.SnippetsCollection_EmptySpaceStartTimeTip)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = XmlBlocks.EmptySpaceTappedEventStartTimeBlock(),
                DataType = typeof(string)
            });

            dataPublished = 1;
        }

        if (this.MockType == typeof(ElementDroppedEventArgsMock))
        {
            // Drag-and-drop events expose source and target positions as Number arguments typed
            // double.
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetSourceIndex, Loc.SnippetsCollection_SourcePositionDroppedElement)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_event_args|sourceindex~sourceindex~Number",
                DataType = typeof(double)
            });

            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetTargetIndex, Loc.SnippetsCollection_TargetPositionDroppedElement)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_event_args|targetindex~targetindex~Number",
                DataType = typeof(double)
            });

            // The content item reuses the list-item helper with a variable index and sets no
            // DataType.
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_GetTheContentOfDroppedElement, "Get content of dropped element")
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = XmlBlocks.GetListItemWithVariableIndexBlock(false, true)
            });
            dataPublished = 1;
        }

        if (this.MockType == typeof(DataRowLoadedRoutedEventArgsMock))
        {
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem("Row index", Loc.SnippetsCollection_GetsTheTextOfAColumnForTheDefiniedIndex)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_datarow_loaded_event_index",
                DataType = typeof(double)
            });

            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem("Row value", Loc.SnippetsCollection_GetsTheTextOfAColumnForTheDefiniedIndex)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_datarow_loaded_event_row_value"
            });

            // Getting and setting cell text share one block identifier and differ only in the part
            // after the pipe.
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetCellText, Loc.SnippetsCollection_GetsTheTextOfAColumnForTheDefiniedIndex)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_table_datarow_loaded_parameter|getcelltext",
                DataType = typeof(string)
            });

            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_SetCellText, Loc.SnippetsCollection_SetsTheTextOfAColumnForTheDefiniedIndex)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_table_datarow_loaded_parameter|setcelltext"
            });

            // One row-coloring helper builds both items: false gives the text-color block and true
            // the background block, matching their labels.
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_ColorRowText_1, Loc.SnippetsCollection_ColorsARowWithTheDefiniedTextColor_1)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = XmlBlocks.ColourTableRowBlock(false)
            });

            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_ColorRowBackground_1, Loc.SnippetsCollection_ColorsARowWithTheDefiniedBackgroundColor_1)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = XmlBlocks.ColourTableRowBlock(true)
            });

            dataPublished = 1;
        }

        // This is an else-if chain on the additional data type, so at most one Azure branch runs.
        // Event Hub and IoT Hub messages share the timestamp and text blocks, IoT Hub adds the
        // topic, and the direct-method case exposes only the payload as JSON.
        if (this.CurrentAdditionalDataType == LuaSnippetsAdditionalDataTypes.AzureEventHubMessage)
        {
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetMessageTimestamp, Loc._General_TimestampOfTheLastMessage_1)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_event_args_code|timestamp~message.timestamp~String",
                DataType = typeof(string)
            });

            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetMessageText, Loc._General_TextOfTheLastMessage_1)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_event_args_code|text~message.text~String",
                DataType = typeof(string)
            });

            dataPublished = 1;
        }
        else if (this.CurrentAdditionalDataType == LuaSnippetsAdditionalDataTypes.AzureIotHubMessage)
        {
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetMessageTimestamp, Loc._General_TimestampOfTheLastMessage_1)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_event_args_code|timestamp~message.timestamp~String",
                DataType = typeof(string)
            });

            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_GetMessageTopic, Loc.SnippetsCollection_TopicOfTheLastMessage_1)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_event_args_code|topic~message.topic~String",
                DataType = typeof(string)
            });

            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_GetMessageText, Loc._General_TextOfTheLastMessage_1)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_event_args_code|text~message.text~String",
                DataType = typeof(string)
            });

            dataPublished = 1;
        }
        else if (this.CurrentAdditionalDataType == LuaSnippetsAdditionalDataTypes.AzureIotHubDirect)
        {
            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_GetPayloadDataAsJSON, Loc.SnippetsCollection_TheCurrentPayloadAsJson)
            {
                ParentNode = blockMainGroupSnippetNodeItem,
                Block = "pb_get_event_args_code|payload~payload.dataasjson~String",
                DataType = typeof(string)
            });

            dataPublished = 1;
        }

        // Runs only when event arguments are present. The two edge contexts get fixed item sets,
        // and any other argument object is described by reflection.
        if (this.ScriptEventArgs is not null)
        {
            // Used only in the reflection branch; the two edge branches match on the object
            // itself.
            Type type = this.ScriptEventArgs.GetType();

            // events from Obdenix edge?
            if (this.ScriptEventArgs is RefreshedEdge1ListElementInfoContext)
            {
                // Both edge contexts begin with the same name and connected blocks, and the
                // connected key is the dotted path data.connected.
                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_ObdenixEdgeName, Loc.SnippetsCollection_TheNameOfTheObdenixEdgeBoxTriggering)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = "pb_get_event_args|Name~Name~String",
                    DataType = typeof(string)
                });

                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_Connected, Loc.SnippetsCollection_TrueIfTheObdenixEdgeBox)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = "pb_get_event_args|Connected~data.connected~Boolean",
                    DataType = typeof(bool)
                });

                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc._General_Text_1, Loc.SnippetsCollection_TextInputOfTheEdge)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = "pb_get_event_args|Text~data.text~String",
                    DataType = typeof(string)
                });

                // The in/out port block is typed bool, as is the port data block in the adc
                // variant.
                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_InAndOutPorts, Loc.SnippetsCollection_CurrentValueOfAInOrOut)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = "pb_edge_inputoutput",
                    DataType = typeof(bool)
                });

                // The refreshed block here carries Edge1 after the pipe, while the adc variant
                // below uses the bare identifier.
                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_WasValueRefreshed, Loc.PBEdgeRefreshedBlock_GiveBackIfValueWasRefreshed)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = "pb_edge_refreshed|Edge1",
                    DataType = typeof(bool)
                });

                dataPublished = 1;
            }

            // events from Obdenix edge adc?
            else if (this.ScriptEventArgs is RefreshedEdgeAdcListElementInfoContext)
            {
                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_ObdenixEdgeName, Loc.SnippetsCollection_TheNameOfTheObdenixEdgeBoxTriggering)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = "pb_get_event_args|Name~Name~String",
                    DataType = typeof(string)
                });

                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_Connected, Loc.SnippetsCollection_TrueIfTheObdenixEdgeBox)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = "pb_get_event_args|Connected~data.connected~Boolean",
                    DataType = typeof(bool)
                });

                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_PortData, Loc._General_ValueOrVoltageOfAPort)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = "pb_edge_port",
                    DataType = typeof(bool)
                });

                blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(Loc.SnippetsCollection_WasValueRefreshed, Loc.PBEdgeRefreshedBlock_GiveBackIfValueWasRefreshed)
                {
                    ParentNode = blockMainGroupSnippetNodeItem,
                    Block = "pb_edge_refreshed",
                    DataType = typeof(bool)
                });

                dataPublished = 1;
            }
            else
            {
                // this is an event being raised from a method in the declaration over the scripting engine

                // properties
                foreach (PropertyInfo propertyInfo in type.GetProperties())
                {
                    // A property without MoonSharpVisibleAttribute counts as invisible through the
                    // ?? false, so only members explicitly marked visible are published.
                    // GetProperties with no binding flags returns public properties only.
                    bool visible = propertyInfo.GetCustomAttribute<MoonSharpVisibleAttribute>()?.Visible ?? false;
                    if (visible)
                    {
                        // The default text is replaced only by the first DescriptionAttribute
                        // whose text is not null or whitespace.
                        string desc = Loc._General_EventProperty;
                        DescriptionAttribute descriptionAttribute = propertyInfo.GetCustomAttributes<DescriptionAttribute>().FirstOrDefault();
                        if (descriptionAttribute is not null &&
                            descriptionAttribute.Description.IsNotNullOrWhiteSpace())
                        {
                            desc = descriptionAttribute.Description;
                        }

                        // For array properties, the list block's type part comes from the element
                        // type, while DataType is mapped from the array type itself. For example,
                        // a string[] property named Tags gives "pb_get_event_args_list|Tags~tags~"
                        // plus the block type for string.
                        if (propertyInfo.PropertyType.IsArray)
                        {
                            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(propertyInfo.Name, desc)
                            {
                                ParentNode = blockMainGroupSnippetNodeItem,
                                Block = "pb_get_event_args_list|" + propertyInfo.Name + "~" + propertyInfo.Name.ToLowerInvariant() + "~" + ConvertToBlockType(propertyInfo.PropertyType.GetElementType()),
                                DataType = ConvertToBlockDataType(propertyInfo.PropertyType)
                            });
                            dataPublished = 1;
                        }
                        else
                        {
                            // The key part is the property name lowercased with the invariant
                            // culture, so a property DeviceId yields
                            // "pb_get_event_args|DeviceId~deviceid~" followed by its block type.
                            blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(propertyInfo.Name, desc)
                            {
                                ParentNode = blockMainGroupSnippetNodeItem,
                                Block = "pb_get_event_args|" + propertyInfo.Name + "~" + propertyInfo.Name.ToLowerInvariant() + "~" + ConvertToBlockType(propertyInfo.PropertyType),
                                DataType = ConvertToBlockDataType(propertyInfo.PropertyType)
                            });
                            dataPublished = 1;
                        }
                    }
                }

                // methods
                foreach (MethodInfo methodInfo in type.GetMethods())
                {
                    // GetMethods also returns public methods only, including inherited ones. The
                    // visibility filter drops any not marked with the attribute, such as those
                    // inherited from object.
                    bool visible = methodInfo.GetCustomAttribute<MoonSharpVisibleAttribute>()?.Visible ?? false;
                    if (visible)
                    {
                        string desc = Loc.SnippetsCollection_EventMethod;
                        DescriptionAttribute descriptionAttribute = methodInfo.GetCustomAttributes<DescriptionAttribute>().FirstOrDefault();
                        if (descriptionAttribute is not null &&
                            descriptionAttribute.Description.IsNotNullOrWhiteSpace())
                        {
                            desc = descriptionAttribute.Description;
                        }

                        // Builds the parameter signature as name:type; for each parameter, keeping
                        // a trailing semicolon. Send(string text, double count) gives "text:" plus
                        // the string block type, then ";count:" plus the double block type, then
                        // ";". A parameterless method leaves the middle part empty, so its block
                        // reads "pb_generic_method|Reset~~" followed by the return type.
                        StringBuilder sb = new();
                        foreach (ParameterInfo parameterInfo in methodInfo.GetParameters())
                        {
                            sb.Append($"{parameterInfo.Name}:{ConvertToBlockType(parameterInfo.ParameterType)};");
                        }

                        // Only the shown label is spaced out by CamelCaseToSpaces; the block text
                        // keeps the raw method name and the return type goes through the same type
                        // conversions as properties.
                        blockMainGroupSnippetNodeItem.Children.Add(new BlockSnippetNodeItem(CamelCaseToSpaces(methodInfo.Name), desc)
                        {
                            ParentNode = blockMainGroupSnippetNodeItem,
                            Block = "pb_generic_method|" + methodInfo.Name + "~" + sb + "~" + ConvertToBlockType(methodInfo.ReturnType),
                            DataType = ConvertToBlockDataType(methodInfo.ReturnType)
                        });
                        dataPublished = 1;
                    }
                }
            }
        }

        // Attached only when some branch set the flag, so event scripts with nothing to expose add
        // no empty this-event group.
        if (dataPublished == 1)
        {
            node.Children.Add(blockMainGroupSnippetNodeItem);
        }

        // Returns the shared flag, 1 when any branch (including the Refreshed branch) published
        // items, otherwise 0.
        return dataPublished;
    }

    #endregion Methods
}
