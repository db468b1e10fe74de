/*
 * Builds the prefilled block definitions that the designer places for its building blocks. Most
 * factories write an XML snippet for one root block, tag it with Constants.XmlNamespace and return
 * what BlockInfo.CreateXmlDefinition makes of that text. Caller values such as screen, control,
 * list, column and variable names are packed into the root's data attribute as tilde-separated
 * segments. Some factories choose a nested input block from a data type string, from a reflected
 * property type or from the first list's first column. The class has no fields, so calls can come
 * in any order; the screen control property-array factories do lower-case the caller's
 * luaProperties array in place. Several factories return null when the given element, parameter or
 * type has no matching block, so callers must test the result.
 */
using System.Linq;
using System.Reflection;
using PropertyInfo = System.Reflection.PropertyInfo;
using Obdenix.Designer;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// Static factory class with no fields. Each method composes its XML with interpolated verbatim
/// strings, so a caller value placed in an attribute or field goes in without XML escaping. Such a
/// value must not contain quotes, ampersands or angle brackets, or the snippet would not be
/// well-formed.
/// </summary>
internal static class XmlBlocks
{
    #region Standard blocks
    public static BlockInfo BuildStringBlock()
    {
        // The TEXT field holds two #[...]# markers. The state attribute is copied verbatim as an
        // opaque value; this method neither builds it nor checks it against the TEXT, so the two
        // can only be edited together deliberately.
        return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_text_build"" xmlns=""{Constants.XmlNamespace}"" state=""eyJQTEFDRUhPTERFUlMiOiJbe1wiblwiOlwiUGFyYW0xXCIsXCJyXCI6W3tcInNcIjowLFwiZVwiOjl9XX0se1wiblwiOlwiUGFyYW0yXCIsXCJyXCI6W3tcInNcIjoxNSxcImVcIjoyNH1dfV0ifQ=="">
                        <field name=""TEXT"">#[Param1]# and #[Param2]#</field>
                    </block>");
    }

    public static BlockInfo ChangeDateFormatBlock()
    {
        // Three text inputs prefill the block: VALUE is an eight-digit sample written in the same
        // yyyyMMdd layout that INPFMT names, and OUTFMT names a dotted day-month-year layout. A
        // new sample value only stays consistent while it keeps matching INPFMT.
        return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_change_date_formatc"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""VALUE"">
                            <block type=""text"">
	                            <field name=""TEXT"">20240108</field>
                            </block>
                        </value>
                        <value name=""INPFMT"">
                            <block type=""text"">
	                            <field name=""TEXT"">yyyyMMdd</field>
                            </block>
                        </value>
                        <value name=""OUTFMT"">
                            <block type=""text"">
	                            <field name=""TEXT"">dd.MM.yyyy</field>
                            </block>
                        </value>
                    </block>");
    }

    public static BlockInfo TimeGetDateTimeFormatBlock()
    {
        // A single FORMAT input is prefilled with a time-then-date pattern. Only the pattern text
        // is supplied here; how it is applied depends on the pb_time_get_datetime_format block
        // definition.
        return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_time_get_datetime_format"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""FORMAT"">
                            <block type=""text"">
	                            <field name=""TEXT"">HH:mm:ss dd.MM.yyyy</field>
                            </block>
                        </value>
                    </block>");
    }

    public static BlockInfo AppointmentTappedEventStartTimeBlock()
    {
        // Prefills FORMAT with the month/day/year pattern. This block and the two that follow it
        // differ only in their root block type, so a change to the shared pattern has to be made
        // in all three.
        return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_appointment_tapped_event_starttime"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""FORMAT"">
                            <block type=""text"">
	                            <field name=""TEXT"">MM/dd/yyyy HH:mm:ss</field>
                            </block>
                        </value>
                    </block>");
    }

    public static BlockInfo AppointmentTappedEventEndTimeBlock()
    {
        // The same FORMAT input as the start-time variant above, under the end-time block type.
        return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_appointment_tapped_event_endtime"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""FORMAT"">
                            <block type=""text"">
	                            <field name=""TEXT"">MM/dd/yyyy HH:mm:ss</field>
                            </block>
                        </value>
                    </block>");
    }

    public static BlockInfo EmptySpaceTappedEventStartTimeBlock()
    {
        // The same FORMAT pattern again, for the empty-space tapped event block type.
        return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_empty_space_tapped_event_starttime"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""FORMAT"">
                            <block type=""text"">
	                            <field name=""TEXT"">MM/dd/yyyy HH:mm:ss</field>
                            </block>
                        </value>
                    </block>");
    }

    public static BlockInfo CheckPressedKeyBlock()
    {
        // Produces a controls_if whose IF0 condition compares the pb_get_event_pressedkey block
        // (A) with the text "A" (B). No OP field and no DO statement are written, so the
        // comparison operator is left to the logic_compare block's default and the branch starts
        // empty.
        return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""controls_if"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""IF0"">
                            <block type=""logic_compare"">
                                <value name=""A"">
                                    <block type=""pb_get_event_pressedkey"" />
                                </value>
                                <value name=""B"">
                                    <block type=""text"">
	                                    <field name=""TEXT"">A</field>
                                    </block>
                                </value>
                            </block>
                        </value>
                    </block>");
    }

    /// <summary>
    /// elsePart chooses between two growable if blocks. Both results carry an IF0 input holding an
    /// empty logic_compare, which leaves both operands of the comparison open.
    /// </summary>
    public static BlockInfo ControlsIfElseBlock(bool elsePart = false)
    {
        if (elsePart)
        {
            // elsePart true yields the controls_ifelse_growable type.
            return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""controls_ifelse_growable"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""IF0"">
                            <block type=""logic_compare"" />
                        </value>
                    </block>");
        }

        // The default, elsePart false, yields controls_ifelseif_growable.
        return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""controls_ifelseif_growable"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""IF0"">
                            <block type=""logic_compare"" />
                        </value>
                    </block>");
    }

    public static BlockInfo ControlsWhileUntilBlock()
    {
        // The BOOL condition of the loop is prefilled with an empty logic_compare, so the loop is
        // placed with an unfilled condition and no body.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""controls_whileuntil"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""BOOL"">
                        <block type=""logic_compare"" />
                    </value>
                </block>");
    }

    public static BlockInfo ColourTableRowBlock(bool background = false)
    {
        // The background flag only switches the data attribute, between "colorrowbackground" and
        // "colorrowtext". The COLOR input always receives a pb_colour_picker, so both variants
        // start from the same colour input.
        var dataAttribute = background ? "colorrowbackground" : "colorrowtext";
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_get_table_datarow_loaded_parameter"" data=""{dataAttribute}"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""COLOR"">
                        <block type=""pb_colour_picker"" />
                    </value>
                </block>");
    }

    public static BlockInfo? MethodToStringBlock(FunctionScriptParameterInfo functionScriptParameter)
    {
        // Only Boolean function-script parameters get a block: VALUE wraps
        // pb_get_function_parameter_boolean, with data set to the parameter name. String, Number
        // and any other parameter type fall through to null.
        if (functionScriptParameter.ParameterType == FunctionScriptParameterType.Boolean)
        {
            return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_method_tostring"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""VALUE"">
                            <block type=""pb_get_function_parameter_boolean"" data=""{functionScriptParameter.ParameterName}"">
                            </block>
                        </value>
                    </block>");
        }

        // Callers receive null for every non-Boolean parameter and have to skip placing a block in
        // that case.
        return null;
    }
    #endregion

    #region ListContent
    public static BlockInfo ListBlock(ListElementInfo listElement)
    {
        // The data attribute carries listElement.Name as it stands, with no escaping or trimming,
        // so the list is identified by that exact name.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_get_list"" data=""{listElement.Name}"" xmlns=""{Constants.XmlNamespace}"">
                </block>");
    }

    public static BlockInfo GetListItemWithVariableIndexBlock(bool dataLists = true, bool variableLists = true)
    {
        // data is built from the two flags, and bool interpolation writes True or False, so the
        // defaults give "True~True". The INDEX input is fed by pb_get_event_args with data
        // "targetindex~targetindex~Number", which repeats the xmlns attribute on the nested block.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_get_listitem_column_index"" data=""{dataLists}~{variableLists}"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""INDEX"">
                        <block type=""pb_get_event_args"" data=""targetindex~targetindex~Number"" xmlns=""{Constants.XmlNamespace}""></block>
                    </value>
                </block>");
    }

    public static BlockInfo GetListItemWithIndexBlock(bool dataLists = true, bool variableLists = true)
    {
        // The same pb_get_listitem_column_index block as above, but INDEX is a fixed math_number
        // of 0 rather than an event argument.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_get_listitem_column_index"" data=""{dataLists}~{variableLists}"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""INDEX"">
                        <block type=""math_number"">
	                        <field name=""NUM"">0</field>
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo SetListItemWithIndexBlock(bool dataLists = true, bool variableLists = true)
    {
        // The VALUE input is prefilled with a block that matches the first column of the first
        // list DataHelper reports for these flags. The result falls back to text_2 when no list or
        // column is found; see GetBlockTypeForFirstColumnDataType.
        var typeOfBlockForColumnA = GetBlockTypeForFirstColumnDataType(dataLists, variableLists);

        // INDEX starts at 0 and VALUE holds an empty block of the chosen type. With dataLists true
        // and variableLists false, data reads "True~False".
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_set_listitem_column_index"" data=""{dataLists}~{variableLists}"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""INDEX"">
                        <block type=""math_number"">
	                        <field name=""NUM"">0</field>
                        </block>
                    </value>
                    <value name=""VALUE"">
                        <block type=""{typeOfBlockForColumnA}"">
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo SetListItemBlock(bool dataLists = true, bool variableLists = true)
    {
        // Uses the same first-column lookup as SetListItemWithIndexBlock, so both setters prefill
        // VALUE alike for the same flags.
        var typeOfBlockForColumnA = GetBlockTypeForFirstColumnDataType(dataLists, variableLists);

        // This block differs from the index variant only by its type, pb_set_listitem_column; the
        // INDEX and VALUE inputs are built identically.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_set_listitem_column"" data=""{dataLists}~{variableLists}"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""INDEX"">
                        <block type=""math_number"">
	                        <field name=""NUM"">0</field>
                        </block>
                    </value>
                    <value name=""VALUE"">
                        <block type=""{typeOfBlockForColumnA}"">
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo? GetListItemForEdgeBlock(DataElementInfo element, string? edgeBoxName, string? columnName)
    {
        // A block is only built when element is an EdgeListElementInfo and both edgeBoxName and
        // columnName pass IsNotNullOrEmpty; any other input ends in the null at the bottom.
        if (element is EdgeListElementInfo listElement && edgeBoxName.IsNotNullOrEmpty() && columnName.IsNotNullOrEmpty())
        {
            // blockType stays null unless the column's data type is String, Number or Boolean; a
            // null blockType is what leads to the null return.
            string? blockType = null;
            // The column is looked up by columnName through the Columns indexer, and the null test
            // that follows covers a name with no matching column.
            var col = listElement.Columns[columnName];
            if (col != null)
            {
                // The eight pin column names are checked before the data type, so a column named
                // IN2 always gets the inputoutput block whatever its DataType. Array Contains uses
                // ordinal string equality, so "in2" would not match and would go on to the data
                // type checks.
                if (new[] { "IN0", "IN1", "IN2", "IN3", "OUT0", "OUT1", "OUT2", "OUT3" }.Contains(col.Name))
                {
                    // For a pin column, data is "edgeBoxName~columnName". For example, box "Box1"
                    // and column "OUT0" give data "Box1~OUT0".
                    return BlockInfo.CreateXmlDefinition(@$"
                                   <block type=""pb_edge_get_listitem_inputoutput"" data=""{edgeBoxName}~{col.Name}"" xmlns=""{Constants.XmlNamespace}"">
                                   </block>");
                }
                else if (col.DataType == DataElementInfoTypes.String)
                {
                    // String columns use the string column getter; the data attribute below has
                    // the same two segments as the pin case.
                    blockType = "pb_edge_get_listitem_string_column";
                }
                else if (col.DataType == DataElementInfoTypes.Number)
                {
                    blockType = "pb_edge_get_listitem_number_column";
                }
                else if (col.DataType == DataElementInfoTypes.Boolean)
                {
                    blockType = "pb_edge_get_listitem_boolean_column";
                }

                // Reached for String, Number and Boolean columns only; any other DataType leaves
                // blockType null and falls through to the final return.
                if (blockType != null)
                {
                    return BlockInfo.CreateXmlDefinition(@$"
                                   <block type=""{blockType}"" data=""{edgeBoxName}~{col.Name}"" xmlns=""{Constants.XmlNamespace}"">
                                   </block>");
                }
            }
        }

        // Reached when the element is not an edge list, when a name is missing, when no column
        // matches, or when the column's type has no getter block.
        return null;
    }

    public static BlockInfo ReloadableListMemberWithOutputBlock(string definition, string luaMember, string outputType, bool dataLists, bool variableLists)
    {
        // The five arguments become five tilde-separated data segments in this order. For example
        // ("Def", "count", "Number", true, false) gives data "Def~count~Number~True~False". A
        // tilde inside any argument would shift the segments after it.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_list_member"" data=""{definition}~{luaMember}~{outputType}~{dataLists}~{variableLists}"" xmlns=""{Constants.XmlNamespace}"">
                </block>");
    }

    public static BlockInfo SetVariableBlock(string dataType)
    {
        // The comparisons are case-sensitive. Any dataType other than exactly "Number", "String"
        // or "Boolean" leaves blockType null, and the null is written as an empty type attribute
        // on the VALUE block.
        string? blockType = null;
        if (dataType == "Number")
        {
            blockType = "math_number";
        }
        else if (dataType == "String")
        {
            blockType = "text_2";
        }
        else if (dataType == "Boolean")
        {
            blockType = "logic_boolean";
        }
        
        // The root type is derived from dataType lower-cased: "Number" becomes
        // pb_set_number_variable with a math_number VALUE. Because only the root name is
        // lower-cased, "number" would produce the same root type but an empty VALUE block type.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_set_{dataType.ToLowerInvariant()}_variable"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""VALUE"">
                        <block type=""{blockType}"">
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo SetReloadableListPropertyBlock(string property, string luaMember, string check, bool dataLists, bool variableLists)
    {
        // Maps check to a VALUE block the same way SetVariableBlock maps dataType; an unmatched
        // check leaves an empty type attribute.
        string? blockType = null;
        if (check == "Number")
        {
            blockType = "math_number";
        }
        else if (check == "String")
        {
            blockType = "text_2";
        }
        else if (check == "Boolean")
        {
            blockType = "logic_boolean";
        }

        // data packs property, luaMember, check and both flags. For example ("Count", "count",
        // "Number", true, true) gives "Count~count~Number~True~True" with a math_number VALUE.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_set_list_property"" data=""{property}~{luaMember}~{check}~{dataLists}~{variableLists}"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""VALUE"">
                        <block type=""{blockType}"">
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo ReloadableListMethodBlock(string definition, string luaMethod, bool dataLists, bool variableLists, bool dataflows)
    {
        // Five data segments, ending with the dataflows flag; no inputs are prefilled. For example
        // ("Def", "clear", true, false, false) gives "Def~clear~True~False~False".
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_list_method"" data=""{definition}~{luaMethod}~{dataLists}~{variableLists}~{dataflows}"" xmlns=""{Constants.XmlNamespace}"">
                </block>");
    }

    public static BlockInfo ControlsForBlock()
    {
        // A loop from 1 to 10. The VAR field's id and text come from BlockInfo's variable
        // placeholders for slot 1, and its variabletype is Number.
        BlockInfo controlsForBlockInfo = BlockInfo.CreateXmlDefinition(@$"
                <block type=""controls_for"" xmlns=""{Constants.XmlNamespace}"">
                    <field name=""VAR"" id=""{BlockInfo.CreateVariableIDParameter(1)}"" variabletype=""Number"">{BlockInfo.CreateVariableNameParameter(1)}</field>
                    <value name=""FROM"">
                        <block type=""math_number"">
	                        <field name=""NUM"">1</field>
                        </block>
                    </value>
                    <value name=""TO"">
                        <block type=""math_number"">
	                        <field name=""NUM"">10</field>
                        </block>
                    </value>
                </block>");

        // Variables must be set for the same kind as the placeholders in the XML. Both use
        // "Number", so the slot 1 field and the variable definition agree; changing one without
        // the other would break that match.
        controlsForBlockInfo.Variables = BlockInfo.CreateVariableDefinitions("Number");
        return controlsForBlockInfo;
    }

    public static BlockInfo ControlsForBlock(bool dataLists, bool variableLists)
    {
        // The list-driven overload starts at 0. TO is a math_decrement_number over pb_list_count
        // with DELTA 1, so if the count block yields 5 and DELTA is subtracted, the loop visits 0
        // to 4, one per zero-based item.
        BlockInfo controlsForBlockInfo = BlockInfo.CreateXmlDefinition(@$"
                <block type=""controls_for"" xmlns=""{Constants.XmlNamespace}"">
                    <field name=""VAR"" id=""{BlockInfo.CreateVariableIDParameter(1)}"" variabletype=""Number"">{BlockInfo.CreateVariableNameParameter(1)}</field>
                    <value name=""FROM"">
                        <block type=""math_number"">
	                        <field name=""NUM"">0</field>
                        </block>
                    </value>
                    <value name=""TO"">
                        <block type=""math_decrement_number"">
                            <value name=""VALUE"">
                                <block type=""pb_list_count"" data=""{dataLists}~{variableLists}"" />
                            </value>
                            <value name=""DELTA"">
                                <block type=""math_number"">
                                    <field name=""NUM"">1</field>
                                </block>
                            </value>
                        </block>
                    </value>
                    <statement name=""DO"">
                        <block type=""pb_log_text"">
                            <value name=""VALUE"">
                                <block type=""variables_get"" data=""{BlockInfo.CreateVariableNameParameter(1)}~Number"">
                                    <field name=""VAR"" id=""{BlockInfo.CreateVariableIDParameter(1)}"" variabletype=""Number"">{BlockInfo.CreateVariableNameParameter(1)}</field>
                                </block>
                            </value>
                        </block>
                    </statement>
                </block>");

        // Same pairing of slot 1 placeholders with a Number variable definition as the
        // parameterless overload. Here the placeholders appear three times: in VAR, in the
        // variables_get data and in its field.
        controlsForBlockInfo.Variables = BlockInfo.CreateVariableDefinitions("Number");
        return controlsForBlockInfo;
    }

    public static BlockInfo ControlsForEdgeBlock()
    {
        // Same shape as the list overload, but the count comes from pb_edge_get_list_count, which
        // takes no data. The DO body logs the loop variable through pb_log_text and variables_get.
        BlockInfo controlsForBlockInfo = BlockInfo.CreateXmlDefinition(@$"
                <block type=""controls_for"" xmlns=""{Constants.XmlNamespace}"">
                    <field name=""VAR"" id=""{BlockInfo.CreateVariableIDParameter(1)}"" variabletype=""Number"">{BlockInfo.CreateVariableNameParameter(1)}</field>
                    <value name=""FROM"">
                        <block type=""math_number"">
	                        <field name=""NUM"">0</field>
                        </block>
                    </value>
                    <value name=""TO"">
                        <block type=""math_decrement_number"">
                            <value name=""VALUE"">
                                <block type=""pb_edge_get_list_count"" />
                            </value>
                            <value name=""DELTA"">
                                <block type=""math_number"">
                                    <field name=""NUM"">1</field>
                                </block>
                            </value>
                        </block>
                    </value>
                    <statement name=""DO"">
                        <block type=""pb_log_text"">
                            <value name=""VALUE"">
                                <block type=""variables_get"" data=""{BlockInfo.CreateVariableNameParameter(1)}~Number"">
                                    <field name=""VAR"" id=""{BlockInfo.CreateVariableIDParameter(1)}"" variabletype=""Number"">{BlockInfo.CreateVariableNameParameter(1)}</field>
                                </block>
                            </value>
                        </block>
                    </statement>
                </block>");

        // Keeps the Number variable definition in step with the slot 1 placeholders used in the
        // XML above.
        controlsForBlockInfo.Variables = BlockInfo.CreateVariableDefinitions("Number");
        return controlsForBlockInfo;
    }

    public static BlockInfo ControlsRepeatBlock(uint times)
    {
        // times is unsigned, so the TIMES field can only receive a non-negative integer; it is
        // written as a plain field value, not as a number input block.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""controls_repeat"" xmlns=""{Constants.XmlNamespace}"">
                    <field name=""TIMES"">{times}</field>
                </block>");
    }

    public static BlockInfo VariableAppendBlock(Variable variable)
    {
        // data is "name~type" from the Variable. For example, a variable named total of type
        // String gives "total~String".
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""text_append"" data=""{variable.Name}~{variable.Type}"" xmlns=""{Constants.XmlNamespace}"">
                </block>");
    }

    public static BlockInfo VariableChangeBlock(Variable variable)
    {
        // Uses the same "name~type" data as text_append and prefills DELTA with 1, so the placed
        // block changes the variable by one until edited.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""math_change"" data=""{variable.Name}~{variable.Type}"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""DELTA"">
                        <block type=""math_number"">
	                        <field name=""NUM"">1</field>
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo LogTextBlock(string logText = "A problem occurred!")
    {
        // logText lands in the TEXT field unescaped. The default message is used when no text is
        // passed; an empty string gives an empty TEXT field.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_log_text"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""VALUE"">
                        <block type=""text"">
	                        <field name=""TEXT"">{logText}</field>
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo TextBlock()
    {
        // Despite the method's name, the root type is pb_hub_send_alert_fix, with its VALUE input
        // holding a text block whose TEXT is empty.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_hub_send_alert_fix"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""VALUE"">
                        <block type=""text"">
	                        <field name=""TEXT""></field>
                        </block>
                    </value>
                </block>");
    }
    #endregion

    #region RuntimeContent and Mocks
    public static BlockInfo GetScreenControlPropertyArrayBlock(string screen, string control, string outputType, string[] properties, string[] luaProperties, string? templateControl = null)
    {
        // The caller's array is rewritten in place, so the caller sees the lower-cased values
        // after the call.
        for (int i = 0; i < luaProperties.Length; i++)
        {
            // A null entry becomes an empty string, which keeps string.Join and the '#' positions
            // stable: ["Text", null] becomes ["text", ""] and joins to "text#".
            luaProperties[i] = (luaProperties[i] ?? string.Empty).ToLowerInvariant();
        }

        // templateControlVar stays empty unless templateControl is given; an empty string
        // interpolated into the block adds no input.
        var templateControlVar = string.Empty;
        if (templateControl != null)
        {
            // With a template control, an INDEX input of 0 is added, giving the block a position
            // to read from.
            templateControlVar = @"<value name=""INDEX"">
                                <block type=""math_number"">
                                    <field name=""NUM"">0</field>
                                </block>
                            </value>";
        }

        // data is "screen~control~properties joined by #~lua properties joined by
        // #~outputType~templateControl". For example ("Main", "Btn", "String", ["Text","Tag"],
        // ["Text","Tag"]) gives "Main~Btn~Text#Tag~text#tag~String~", where the trailing segment
        // is empty because a null templateControl interpolates as nothing.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_get_screen_control_propertyarray"" data=""{screen}~{control}~{string.Join("#", properties)}~{string.Join("#", luaProperties)}~{outputType}~{templateControl}"" xmlns=""{Constants.XmlNamespace}"">
                    {templateControlVar}
                </block>");
    }

    public static BlockInfo? SetScreenControlPropertyArrayBlock(string screen, string control, string checkType, string[] properties, string[] luaProperties, string? templateControl = null)
    {
        // Lower-cases the caller's luaProperties array in place, exactly as the getter does, so
        // getter and setter data use the same lua names.
        for (var i = 0; i < luaProperties.Length; i++)
        {
            luaProperties[i] = (luaProperties[i] ?? string.Empty).ToLowerInvariant();
        }

        var templateControlVar = string.Empty;
        if (templateControl != null)
        {
            templateControlVar = @"<value name=""INDEX"">
                                <block type=""math_number"">
                                    <field name=""NUM"">0</field>
                                </block>
                            </value>";
        }

        // Only "String", "Number" and "Boolean" produce a block; the comparisons are
        // case-sensitive and are tried in this order.
        if (checkType == "String")
        {
            // String prefills VALUE with an empty text_2, and the INDEX input, if any, follows
            // VALUE.
            return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_set_screen_control_propertyarray"" data=""{screen}~{control}~{string.Join("#", properties)}~{string.Join("#", luaProperties)}~{checkType}~{templateControl}"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""VALUE"">
                            <block type=""text_2"">
                                <field name=""TEXT""></field>
                            </block>
                        </value>
                        {templateControlVar}
                    </block>");
        }

        if (checkType == "Number")
        {
            // Number prefills VALUE with math_number 1; the data segments are the same as in the
            // String case.
            return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_set_screen_control_propertyarray"" data=""{screen}~{control}~{string.Join("#", properties)}~{string.Join("#", luaProperties)}~{checkType}~{templateControl}"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""VALUE"">
                            <block type=""math_number"">
                                <field name=""NUM"">1</field>
                            </block>
                        </value>
                        {templateControlVar}
                    </block>");
        }

        if (checkType == "Boolean")
        {
            // Boolean prefills VALUE with a bare logic_boolean and no BOOL field, leaving its
            // value to the block's default.
            return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_set_screen_control_propertyarray"" data=""{screen}~{control}~{string.Join("#", properties)}~{string.Join("#", luaProperties)}~{checkType}~{templateControl}"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""VALUE"">
                            <block type=""logic_boolean"" />
                        </value>
                        {templateControlVar}
                    </block>");
        }

        // Any other checkType, such as "Brush" or "Visibility", returns null; the getter has no
        // such check.
        return null;
    }

    public static BlockInfo? GetScreenControlPropertyBlock(string screen, string control, PropertyInfo propertyInfo, string? propertyName = null, string? defaultQuickWrapBlock = null, string? quickWrapBlocks = null, string? templateControl = null)
    {
        // checkType is derived from the reflected property type; the order matters because string
        // and bool are tested before the generic numeric test.
        string? checkType = null;
        // Exact type equality is used, so a subclass or a nullable form of these types does not
        // match these branches.
        if (propertyInfo.PropertyType == typeof(string))
        {
            checkType = "String";
        }
        else if (propertyInfo.PropertyType == typeof(bool))
        {
            checkType = "Boolean";
        }
        else if (propertyInfo.PropertyType == typeof(VisibilityMock))
        {
            checkType = "Visibility";
        }
        else if (propertyInfo.PropertyType == typeof(SolidColorBrushMock))
        {
            checkType = "Brush";
        }
        else if (propertyInfo.PropertyType.IsNumericType())
        {
            checkType = "Number";
        }

        // A property of any other type has no getter block, and the caller gets null.
        if (checkType == null)
        {
            return null;
        }

        // propertyName defaults to the reflected name, while the lower-cased reflected name always
        // fills the fourth data segment. For example, a property Text with no propertyName gives
        // the segments "Text~text".
        if (propertyName == null)
        {
            propertyName = propertyInfo.Name;
        }

        // The INDEX input is added only when templateControl is non-null, the same rule the
        // property-array factories apply.
        var templateControlVar = string.Empty;
        if (templateControl != null)
        {
            templateControlVar = @"<value name=""INDEX"">
                                <block type=""math_number"">
                                    <field name=""NUM"">0</field>
                                </block>
                            </value>";
        }

        // Brush properties use their own block type, and their data has no checkType segment:
        // "screen~control~name~lower name~defaultQuickWrap~quickWrap~template".
        if (checkType == "Brush")
        {
            return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_get_screen_control_propertybrush"" data=""{screen}~{control}~{propertyName}~{propertyInfo.Name.ToLowerInvariant()}~{defaultQuickWrapBlock}~{quickWrapBlocks}~{templateControl}"" xmlns=""{Constants.XmlNamespace}"">
                    {templateControlVar}
                </block>");
        }

        // String, Boolean, Visibility and Number share this block, with checkType as the fifth
        // data segment. For example, a bool property Enabled on control Btn in screen Main gives
        // "Main~Btn~Enabled~enabled~Boolean~~~", with null optional arguments leaving empty
        // segments.
        return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_get_screen_control_property"" data=""{screen}~{control}~{propertyName}~{propertyInfo.Name.ToLowerInvariant()}~{checkType}~{defaultQuickWrapBlock}~{quickWrapBlocks}~{templateControl}"" xmlns=""{Constants.XmlNamespace}"">
                        {templateControlVar}
                    </block>");
    }
    
    public static BlockInfo? SetScreenControlPropertyBlock(string screen, string control, PropertyInfo propertyInfo, string? propertyName = null, string? templateControl = null)
    {
        // checkType is still null when the value-list branch below runs, so that branch writes an
        // empty checkType segment.
        string? checkType = null;
        // A property carrying MockListValuesAttribute takes precedence over its type: if its
        // values list is non-empty, the block is built from those values before the type mapping
        // is reached.
        if (propertyInfo.CustomAttributes.Any(ca => ca.AttributeType == typeof(MockListValuesAttribute)))
        {
            // First finds the same attribute the Any test above just saw, so it is the first
            // MockListValuesAttribute on the property.
            var attribute = propertyInfo.CustomAttributes.First(ca => ca.AttributeType == typeof(MockListValuesAttribute));
            if (attribute != null)
            {
                // Reads the first named argument of the attribute, whatever its name, and takes
                // its typed value.
                var value = attribute.NamedArguments[0].TypedValue;
                // An array-valued attribute argument is exposed by reflection as a read-only
                // collection of typed arguments; any other shape makes valueList null and this
                // branch is skipped.
                var valueList = value.Value as IReadOnlyCollection<CustomAttributeTypedArgument>;
                // Each element's value is turned into its string form; a null element yields a
                // null entry, which string.Join writes as nothing.
                var stringArray = valueList?.Select(x => x.Value?.ToString()).ToArray();
                // An empty values list falls through to the type mapping as if the attribute were
                // absent.
                if (stringArray != null && stringArray.Length > 0)
                {
                    // The values are joined with "~", the same separator the data segments use,
                    // and are placed after the ":valueListMock" marker. For values
                    // ["Left","Right"] with no templateControl, data ends
                    // "~:valueListMockLeft~Right".
                    var valueListMockParameter = string.Join("~", stringArray);
                    // No VALUE or INDEX input is written in this branch, even when templateControl
                    // is given; only the data attribute carries the choices.
                    return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_set_screen_control_property"" data=""{screen}~{control}~{propertyName}~{propertyInfo.Name.ToLowerInvariant()}~{checkType}~{templateControl}:valueListMock{valueListMockParameter}"" xmlns=""{Constants.XmlNamespace}"">
                        
                    </block>");
                }
            }
        }

        // The type mapping is the same as in GetScreenControlPropertyBlock, in the same order, so
        // the getter and setter agree on every type.
        if (propertyInfo.PropertyType == typeof(string))
        {
            checkType = "String";
        }
        else if (propertyInfo.PropertyType == typeof(bool))
        {
            checkType = "Boolean";
        }
        else if (propertyInfo.PropertyType == typeof(VisibilityMock))
        {
            checkType = "Visibility";
        }
        else if (propertyInfo.PropertyType == typeof(SolidColorBrushMock))
        {
            checkType = "Brush";
        }
        else if (propertyInfo.PropertyType.IsNumericType())
        {
            checkType = "Number";
        }

        // Properties of unmapped types get no setter block.
        if (checkType == null)
        {
            return null;
        }

        // As in the getter, the display name defaults to the reflected name, while the fourth
        // segment always holds the lower-cased reflected name.
        if (propertyName == null)
        {
            propertyName = propertyInfo.Name;
        }

        var templateControlVar = string.Empty;
        if (templateControl != null)
        {
            templateControlVar = @"<value name=""INDEX"">
                                <block type=""math_number"">
                                    <field name=""NUM"">0</field>
                                </block>
                            </value>";
        }

        if (checkType == "String")
        {
            // The String case lower-cases propertyInfo.Name with ToLowerInvariant, as Number,
            // Boolean, Visibility and Brush do, so data for a string property matches the getter.
            return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_set_screen_control_property"" data=""{screen}~{control}~{propertyName}~{propertyInfo.Name.ToLowerInvariant()}~{checkType}~{templateControl}"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""VALUE"">
                            <block type=""text_2"">
                                <field name=""TEXT""></field>
                            </block>
                        </value>
                        {templateControlVar}
                    </block>");
        }

        // Number prefills VALUE with 1 rather than 0; the data shape matches the other setter
        // cases.
        if (checkType == "Number")
        {
            return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_set_screen_control_property"" data=""{screen}~{control}~{propertyName}~{propertyInfo.Name.ToLowerInvariant()}~{checkType}~{templateControl}"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""VALUE"">
                            <block type=""math_number"">
                                <field name=""NUM"">1</field>
                            </block>
                        </value>
                        {templateControlVar}
                    </block>");
        }

        // Boolean uses a bare logic_boolean with no BOOL field.
        if (checkType == "Boolean")
        {
            return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_set_screen_control_property"" data=""{screen}~{control}~{propertyName}~{propertyInfo.Name.ToLowerInvariant()}~{checkType}~{templateControl}"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""VALUE"">
                            <block type=""logic_boolean"" />
                        </value>
                        {templateControlVar}
                    </block>");
        }

        // Visibility prefills a pb_visibility block whose VISIBILITY field starts at VISIBLE.
        if (checkType == "Visibility")
        {
            return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_set_screen_control_property"" data=""{screen}~{control}~{propertyName}~{propertyInfo.Name.ToLowerInvariant()}~{checkType}~{templateControl}"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""VALUE"">
                            <block type=""pb_visibility"">
                                <field name=""VISIBILITY"">VISIBLE</field>
                            </block>
                        </value>
                        {templateControlVar}
                    </block>");
        }

        // Brush prefills a pb_colour_picker whose COLOUR field starts at the hex colour #ff0000.
        if (checkType == "Brush")
        {
            return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_set_screen_control_property"" data=""{screen}~{control}~{propertyName}~{propertyInfo.Name.ToLowerInvariant()}~{checkType}~{templateControl}"" xmlns=""{Constants.XmlNamespace}"">
                        <value name=""VALUE"">
                            <block type=""pb_colour_picker"">
                                <field name=""COLOUR"">#ff0000</field>
                            </block>
                        </value>
                        {templateControlVar}
                    </block>");
        }

        // After the five cases above, every checkType that gets past the null test has already
        // returned, so this generic form is not reached with the current mapping.
        return BlockInfo.CreateXmlDefinition(@$"
                    <block type=""pb_set_screen_control_property"" data=""{screen}~{control}~{propertyName}~{propertyInfo.Name.ToLowerInvariant()}~{checkType}~{templateControl}"" xmlns=""{Constants.XmlNamespace}"">
                        {templateControlVar}
                    </block>");
    }

    public static BlockInfo AnimateControlBlock(string screen, string control)
    {
        // data is "screen~control", and the EFFECT field starts at DEFAULT.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_animate_control"" data=""{screen}~{control}"" xmlns=""{Constants.XmlNamespace}"">
                <field name=""EFFECT"">DEFAULT</field>
              </block>");
    }

    public static BlockInfo SendMailBlock()
    {
        // Three inputs are prefilled: EMAIL as text, SUBJECT as text_2 and MAILBODY as
        // text_multiline. The mail factories below reuse this trio, so their placeholder texts
        // match.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_mail"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""EMAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Testmail</field>
                  </block>
                </value>
                <value name=""MAILBODY"">
                  <block type=""text_multiline"">
                    <field name=""TEXT"">Content</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo HttpCallBlock(bool withReturn = false)
    {
        // withReturn is written into data as True or False; the block carries no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_http_call_with_result"" xmlns=""{Constants.XmlNamespace}"" data=""{withReturn}"">
              </block>");
    }

    public static BlockInfo SendMailWithScreenshotBlock(bool sync = true)
    {
        // The same EMAIL, SUBJECT and MAILBODY trio as SendMailBlock under the screenshot block
        // type; the sync argument is not written into the XML.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_mail_with_screenshot"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""EMAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Testmail</field>
                  </block>
                </value>
                <value name=""MAILBODY"">
                  <block type=""text_multiline"">
                    <field name=""TEXT"">Content</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SendMailWithScreenshotInBodyBlock(bool sync = true)
    {
        // Identical inputs to SendMailWithScreenshotBlock; only the block type differs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_mail_with_screenshot_in_body"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""EMAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Testmail</field>
                  </block>
                </value>
                <value name=""MAILBODY"">
                  <block type=""text_multiline"">
                    <field name=""TEXT"">Content</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SendMailWithAttachmentBlock()
    {
        // Adds two inputs to the mail trio: ATTACHMENT as an empty text, and FILENAME as a
        // text_join of two text_2 parts, "attachment" and ".jpg". ITEMS="2" matches the ADD0 and
        // ADD1 inputs written here.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_mail_with_attachment"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""EMAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Testmail</field>
                  </block>
                </value>
                <value name=""MAILBODY"">
                  <block type=""text_multiline"">
                    <field name=""TEXT"">Content</field>
                  </block>
                </value>
                <value name=""ATTACHMENT"">
                  <block type=""text"">
                    <field name=""TEXT""></field>
                  </block>
                </value>
                <value name=""FILENAME"">
                  <block type=""text_join"" ITEMS=""2"">
                    <value name=""ADD0"">
                      <block type=""text_2"">
                        <field name=""TEXT"">attachment</field>
                      </block>
                    </value>
                    <value name=""ADD1"">
                      <block type=""text_2"">
                        <field name=""TEXT"">.jpg</field>
                      </block>
                    </value>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SendMailWithAttachmentViaObdenixServerBlock()
    {
        // The same five inputs as SendMailWithAttachmentBlock under the server-routed block type;
        // both copies need editing together to stay alike.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_mail_with_attachment_via_obdenix_server"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""EMAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Testmail</field>
                  </block>
                </value>
                <value name=""MAILBODY"">
                  <block type=""text_multiline"">
                    <field name=""TEXT"">Content</field>
                  </block>
                </value>
                <value name=""ATTACHMENT"">
                  <block type=""text"">
                    <field name=""TEXT""></field>
                  </block>
                </value>
                <value name=""FILENAME"">
                  <block type=""text_join"" ITEMS=""2"">
                    <value name=""ADD0"">
                      <block type=""text_2"">
                        <field name=""TEXT"">attachment</field>
                      </block>
                    </value>
                    <value name=""ADD1"">
                      <block type=""text_2"">
                        <field name=""TEXT"">.jpg</field>
                      </block>
                    </value>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SaveBase64ToHubBlock()
    {
        // FILENAME is the same two-part text_join, with "filename" in ADD0 and ".jpg" in ADD1.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_obdenixhub_savebase64"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""FILENAME"">
                  <block type=""text_join"" ITEMS=""2"">
                    <value name=""ADD0"">
                      <block type=""text_2"">
                        <field name=""TEXT"">filename</field>
                      </block>
                    </value>
                    <value name=""ADD1"">
                      <block type=""text_2"">
                        <field name=""TEXT"">.jpg</field>
                      </block>
                    </value>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SaveBase64ToSharePointBlock()
    {
        // Same FILENAME join as SaveBase64ToHubBlock under the
        // pb_microsoft_sharepoint_save_base64_con type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_sharepoint_save_base64_con"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""FILENAME"">
                  <block type=""text_join"" ITEMS=""2"">
                    <value name=""ADD0"">
                      <block type=""text_2"">
                        <field name=""TEXT"">filename</field>
                      </block>
                    </value>
                    <value name=""ADD1"">
                      <block type=""text_2"">
                        <field name=""TEXT"">.jpg</field>
                      </block>
                    </value>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SaveBase64ToOneDriveBlock()
    {
        // Same FILENAME join again under the pb_microsoft_onedrive_save_base64_con type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_onedrive_save_base64_con"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""FILENAME"">
                  <block type=""text_join"" ITEMS=""2"">
                    <value name=""ADD0"">
                      <block type=""text_2"">
                        <field name=""TEXT"">filename</field>
                      </block>
                    </value>
                    <value name=""ADD1"">
                      <block type=""text_2"">
                        <field name=""TEXT"">.jpg</field>
                      </block>
                    </value>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SendMailOfGroupWithScreenshotInBodyBlock(string screen, bool sync = true)
    {
        // data holds only the screen name. The mail trio is the standard one, and sync does not
        // appear in the XML.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_screen_control_group_email_in_body"" xmlns=""{Constants.XmlNamespace}"" data=""{screen}"">
                <value name=""EMAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Testmail</field>
                  </block>
                </value>
                <value name=""MAILBODY"">
                  <block type=""text_multiline"">
                    <field name=""TEXT"">Content</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SendMailOfGroupWithScreenshotBlock(string screen, bool sync = true)
    {
        // Same as the in-body group variant apart from the block type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_screen_control_group_email"" xmlns=""{Constants.XmlNamespace}"" data=""{screen}"">
                <value name=""EMAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Testmail</field>
                  </block>
                </value>
                <value name=""MAILBODY"">
                  <block type=""text_multiline"">
                    <field name=""TEXT"">Content</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SendMailViaObdenixServerBlock(bool sync = true)
    {
        // The standard mail trio under the server-routed type; sync is not written.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_mail_via_obdenix_server"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""EMAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Testmail</field>
                  </block>
                </value>
                <value name=""MAILBODY"">
                  <block type=""text_multiline"">
                    <field name=""TEXT"">Content</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SendMailWithScreenshotViaObdenixServerBlock(bool sync = true)
    {
        // The standard mail trio under the server-routed screenshot type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_mail_with_screenshot_via_obdenix_server"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""EMAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Testmail</field>
                  </block>
                </value>
                <value name=""MAILBODY"">
                  <block type=""text_multiline"">
                    <field name=""TEXT"">Content</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SendMailWithScreenshotInBodyViaObdenixServerBlock(bool sync = true)
    {
        // The standard mail trio under the server-routed in-body screenshot type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_mail_with_screenshot_in_body_via_obdenix_server"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""EMAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Testmail</field>
                  </block>
                </value>
                <value name=""MAILBODY"">
                  <block type=""text_multiline"">
                    <field name=""TEXT"">Content</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SendMailOfVideoControlWithScreenshotInBodyBlock(string screen, string controlName, bool sync = true)
    {
        // data is "screen~controlName". WIDTH and HEIGHT are prefilled with 0 alongside the mail
        // trio; the meaning of 0 is left to the block definition.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_screen_video_control_email_in_body"" xmlns=""{Constants.XmlNamespace}"" data=""{screen}~{controlName}"">
                <value name=""EMAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Testmail</field>
                  </block>
                </value>
                <value name=""MAILBODY"">
                  <block type=""text_multiline"">
                    <field name=""TEXT"">Content</field>
                  </block>
                </value>
                <value name=""WIDTH"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
                <value name=""HEIGHT"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SendMailOfVideoControlWithScreenshotBlock(string screen, string controlName, bool sync = true)
    {
        // Same inputs and data as the in-body video variant above, under a different block type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_screen_video_control_email"" xmlns=""{Constants.XmlNamespace}"" data=""{screen}~{controlName}"">
                <value name=""EMAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Testmail</field>
                  </block>
                </value>
                <value name=""MAILBODY"">
                  <block type=""text_multiline"">
                    <field name=""TEXT"">Content</field>
                  </block>
                </value>
                <value name=""WIDTH"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
                <value name=""HEIGHT"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo StoreScreenOfVideoControlInHubBlock(string screen, string controlName, bool sync = true)
    {
        // Only WIDTH and HEIGHT, both 0, with "screen~controlName" data; there are no mail inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_store_screen_video_control_in_hub"" xmlns=""{Constants.XmlNamespace}"" data=""{screen}~{controlName}"">
                <value name=""WIDTH"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
                <value name=""HEIGHT"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
              </block>");
    }
    
    public static BlockInfo SendScreenOfVideoControlInOneDriveBlock(string screen, string controlName, bool sync = true)
    {
        // The same size inputs and data as the hub variant, under the one-drive block type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_screen_video_control_one_drive"" xmlns=""{Constants.XmlNamespace}"" data=""{screen}~{controlName}"">
                <value name=""WIDTH"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
                <value name=""HEIGHT"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SendScreenOfVideoControlInSharePointBlock(string screen, string controlName, bool sync = true)
    {
        // The same size inputs and data again, under the sharepoint block type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_send_screen_video_control_sharepoint"" xmlns=""{Constants.XmlNamespace}"" data=""{screen}~{controlName}"">
                <value name=""WIDTH"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
                <value name=""HEIGHT"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
              </block>");
    }
    
    public static BlockInfo Base64OfVideoControlBlock(string screen, string controlName, bool sync = true)
    {
        // The same size inputs and data, under the base64 conversion block type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_screen_video_control_to_base64"" xmlns=""{Constants.XmlNamespace}"" data=""{screen}~{controlName}"">
                <value name=""WIDTH"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
                <value name=""HEIGHT"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo MoveOutlookMailToFolder(bool sync = true)
    {
        // MAIL and FOLDER are plain text inputs prefilled with sample texts; sync is not written.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_outlook_move_mail_to_folder_con"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""MAIL"">
                  <block type=""text"">
                    <field name=""TEXT"">email id</field>
                  </block>
                </value>
                <value name=""FOLDER"">
                  <block type=""text"">
                    <field name=""TEXT"">Archive</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SendOutlookMailWithAttachmentBlock()
    {
        // Inputs are TO, SUBJECT and CONTENT, with the same ATTACHMENT and FILENAME pair as the
        // other attachment blocks. TO uses text_2 here rather than text.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_outlook_send_mail_with_attachment_con"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""TO"">
                  <block type=""text_2"">
                    <field name=""TEXT"">someone@mail.example</field>
                  </block>
                </value>
                <value name=""SUBJECT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">This is the subject</field>
                  </block>
                </value>
                <value name=""CONTENT"">
                  <block type=""text_2"">
                    <field name=""TEXT"">This is the body</field>
                  </block>
                </value>
                <value name=""ATTACHMENT"">
                  <block type=""text"">
                    <field name=""TEXT""></field>
                  </block>
                </value>
                <value name=""FILENAME"">
                  <block type=""text_join"" ITEMS=""2"">
                    <value name=""ADD0"">
                      <block type=""text_2"">
                        <field name=""TEXT"">attachment</field>
                      </block>
                    </value>
                    <value name=""ADD1"">
                      <block type=""text_2"">
                        <field name=""TEXT"">.jpg</field>
                      </block>
                    </value>
                  </block>
                </value>
              </block>");
    }



    public static BlockInfo SendMqttPublish()
    {
        // TOPIC and MESSAGE are prefilled with sample texts as text_2 inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_mqtt_publish_con"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""TOPIC"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Topic</field>
                  </block>
                </value>
                <value name=""MESSAGE"">
                  <block type=""text_2"">
                    <field name=""TEXT"">Message</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo ShowDialogBlock(bool withCustomAnswers = false)
    {
        // With custom answers, two extra inputs, ANSWER1 and ANSWER2, are added; data records the
        // flag as True or False in both variants.
        if (withCustomAnswers)
        {
            return BlockInfo.CreateXmlDefinition(@$"
                  <block type=""pb_show_dialog"" data=""{withCustomAnswers}"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""HEADER"">
                      <block type=""text_2"">
                        <field name=""TEXT"">Header</field>
                      </block>
                    </value>
                    <value name=""TEXT"">
                      <block type=""text_2"">
                        <field name=""TEXT"">Text</field>
                      </block>
                    </value>
                    <value name=""ANSWER1"">
                      <block type=""text_2"">
                        <field name=""TEXT"">Yes</field>
                      </block>
                    </value>
                    <value name=""ANSWER2"">
                      <block type=""text_2"">
                        <field name=""TEXT"">No</field>
                      </block>
                    </value>
                  </block>");
        }

        // Without custom answers only HEADER and TEXT are written, and data reads "False".
        return BlockInfo.CreateXmlDefinition(@$"
                  <block type=""pb_show_dialog"" data=""{withCustomAnswers}"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""HEADER"">
                      <block type=""text_2"">
                        <field name=""TEXT"">Header</field>
                      </block>
                    </value>
                    <value name=""TEXT"">
                      <block type=""text_2"">
                        <field name=""TEXT"">Text</field>
                      </block>
                    </value>
                  </block>");
    }

    public static BlockInfo MathRoundBlock()
    {
        // NUM starts at 3.1 with OP ROUNDDOWN, so the placed block yields 3 if it rounds down as
        // its operator name says.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""math_round"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""NUM"">
                  <block type=""math_number"">
                    <field name=""NUM"">3.1</field>
                  </block>
                </value>
                <field name=""OP"">ROUNDDOWN</field>
              </block>");
    }

    public static BlockInfo MathContrainBlock()
    {
        // Prefills VALUE 100, LOW 10 and HIGH 90, so VALUE lies above the range. If the block
        // clamps to LOW..HIGH, the placed sample evaluates to 90.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""math_constrain"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""VALUE"">
                  <block type=""math_number"">
                    <field name=""NUM"">100</field>
                  </block>
                </value>
                <value name=""LOW"">
                  <block type=""math_number"">
                    <field name=""NUM"">10</field>
                  </block>
                </value>
                <value name=""HIGH"">
                  <block type=""math_number"">
                    <field name=""NUM"">90</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo MathRandomIntegerBlock()
    {
        // FROM 1 and TO 100 as number inputs; whether both bounds are included is left to
        // math_random_int.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""math_random_int"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""FROM"">
                  <block type=""math_number"">
                    <field name=""NUM"">1</field>
                  </block>
                </value>
                <value name=""TO"">
                  <block type=""math_number"">
                    <field name=""NUM"">100</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo ShowNotificationBlock(string text, bool error = false)
    {
        // The message is looked up via Loc, so a resource key yields its localized text, and the
        // key itself is used when no resource matches. error picks the TYPE field value, ERROR or
        // INFO.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_show_notification"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""MESSAGE"">
                  <block type=""text"">
                    <field name=""TEXT"">{Loc(text)}</field>
                  </block>
                </value>
                <field name=""TYPE"">{(error ? "ERROR" : "INFO")}</field>
              </block>");
    }

    public static BlockInfo S7SetVariableWithConnectionBlock()
    {
        // VARTYPE is Int, and OFFSET and VALUE are text_2 inputs holding "0.0" and "100" as text,
        // not as number blocks.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_s7_set_variable_con"" xmlns=""{Constants.XmlNamespace}"">
                <field name=""VARTYPE"">Int</field>
                <value name=""OFFSET"">
                  <block type=""text_2"">
                    <field name=""TEXT"">0.0</field>
                  </block>
                </value>
                <value name=""VALUE"">
                  <block type=""text_2"">
                    <field name=""TEXT"">100</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo SqlExecuteNonQueryCustomBlock()
    {
        // The STATEMENT is a pb_text_build with fixed id and state attributes, and its TEXT keeps
        // its line breaks through xml:space="preserve". In this verbatim string the \' sequences
        // are not escapes, so a backslash stays before each quote in the text.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_sql_executenonquery_custom"" data=""sql"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""STATEMENT"">
                  <block type=""pb_text_build"" id=""22fe9023e036462b9dbd1ef833a66182"" state=""eyJQTEFDRUhPTERFUlMiOiJbe1wiblwiOlwidGFibGVcIixcInJcIjpbe1wic1wiOjI0LFwiZVwiOjMyfV19LHtcIm5cIjpcInRleHRfY29sdW1uXCIsXCJyXCI6W3tcInNcIjo3NCxcImVcIjo4OH1dfSx7XCJuXCI6XCJudW1iZXJfY29sdW1uXCIsXCJyXCI6W3tcInNcIjo5MyxcImVcIjoxMDl9XX1dIn0="">
                    <field name=""TEXT"" xml:space=""preserve"">INSERT INTO [database].[#[table]#]
([TextColumn],[NumberColumn])
VALUES(\'#[text_column]#\', #[number_column]#)</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo OracleExecuteNonQueryCustomBlock()
    {
        // Same STATEMENT as the SQL variant, including the same id and state, under the oracle
        // block type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_oracle_executenonquery_custom"" data=""sql"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""STATEMENT"">
                  <block type=""pb_text_build"" id=""22fe9023e036462b9dbd1ef833a66182"" state=""eyJQTEFDRUhPTERFUlMiOiJbe1wiblwiOlwidGFibGVcIixcInJcIjpbe1wic1wiOjI0LFwiZVwiOjMyfV19LHtcIm5cIjpcInRleHRfY29sdW1uXCIsXCJyXCI6W3tcInNcIjo3NCxcImVcIjo4OH1dfSx7XCJuXCI6XCJudW1iZXJfY29sdW1uXCIsXCJyXCI6W3tcInNcIjo5MyxcImVcIjoxMDl9XX1dIn0="">
                    <field name=""TEXT"" xml:space=""preserve"">INSERT INTO [database].[#[table]#]
([TextColumn],[NumberColumn])
VALUES(\'#[text_column]#\', #[number_column]#)</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo OdbcExecuteNonQueryCustomBlock()
    {
        // Same STATEMENT as the SQL variant, including the same id and state, under the odbc block
        // type; all three copies must change together.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_odbc_executenonquery_custom"" data=""sql"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""STATEMENT"">
                  <block type=""pb_text_build"" id=""22fe9023e036462b9dbd1ef833a66182"" state=""eyJQTEFDRUhPTERFUlMiOiJbe1wiblwiOlwidGFibGVcIixcInJcIjpbe1wic1wiOjI0LFwiZVwiOjMyfV19LHtcIm5cIjpcInRleHRfY29sdW1uXCIsXCJyXCI6W3tcInNcIjo3NCxcImVcIjo4OH1dfSx7XCJuXCI6XCJudW1iZXJfY29sdW1uXCIsXCJyXCI6W3tcInNcIjo5MyxcImVcIjoxMDl9XX1dIn0="">
                    <field name=""TEXT"" xml:space=""preserve"">INSERT INTO [database].[#[table]#]
([TextColumn],[NumberColumn])
VALUES(\'#[text_column]#\', #[number_column]#)</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo PBBoxSetListItemBlock()
    {
        // Only INDEX is prefilled, with 0.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_box_set_listitem_fix"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""INDEX"">
                    <block type=""math_number"">
                    <field name=""NUM"">0</field>
                    </block>
                </value>
              </block>");
    }

    public static BlockInfo PBBoxInsertListItemBlock()
    {
        // Same INDEX 0 prefill as the set variant, under the insert block type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_box_insert_listitem_fix"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""INDEX"">
                    <block type=""math_number"">
                    <field name=""NUM"">0</field>
                    </block>
                </value>
              </block>");
    }

    public static BlockInfo PBBoxAddListItemBlock()
    {
        // No inputs are prefilled.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_box_add_listitem_fix"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBBoxSetVariableBlock(string dataType)
    {
        // Same case-sensitive mapping as SetVariableBlock; an unmatched dataType yields an empty
        // VALUE block type.
        string? blockType = null;
        if (dataType == "Number")
        {
            blockType = "math_number";
        }
        else if (dataType == "String")
        {
            blockType = "text_2";
        }
        else if (dataType == "Boolean")
        {
            blockType = "logic_boolean";
        }
        // The root type is "pb_box_set_" plus dataType lower-cased plus "_index": "Boolean" gives
        // pb_box_set_boolean_index. This uses ToLower, which follows the current culture, unlike
        // the invariant lowering in SetVariableBlock.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_box_set_{dataType.ToLower()}_index"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""VALUE"">
                        <block type=""{blockType}"">
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo EdgeSetOutputPinBlock()
    {
        // The PIN field starts at 0, and VALUE is a logic_boolean set to TRUE.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_edge_setoutputpin"" xmlns=""{Constants.XmlNamespace}"">
                <field name=""PIN"">0</field>
                <value name=""VALUE"">
                  <block type=""logic_boolean"">
                    <field name=""BOOL"">TRUE</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo EdgePlaySoundBlock()
    {
        // The SOUND field starts at Warning1.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_edge_playsound"" xmlns=""{Constants.XmlNamespace}"">
                <field name=""SOUND"">Warning1</field>
              </block>");
    }

    public static BlockInfo OpcUAWriteValueWithConnectionBlock()
    {
        // NODEID is prefilled with a sample node id text, and the DATATYPE field with STRING.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_opcua_writevalue_con"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""NODEID"">
                  <block type=""text_2"">
                    <field name=""TEXT"">ns=2;s=MyTemperature</field>
                  </block>
                </value>
                <field name=""DATATYPE"">STRING</field>
              </block>");
    }

    public static BlockInfo OpcUACallMethodConnectionBlcok()
    {
        // Only NODEID is prefilled, with the same sample text as the write block.
        return BlockInfo.CreateXmlDefinition(@$"
                  <block type=""pb_opcua_callmethod_con"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""NODEID"">
                      <block type=""text_2"">
                        <field name=""TEXT"">ns=2;s=MyTemperature</field>
                      </block>
                    </value>
                  </block>");
    }

    public static BlockInfo OpcUACallMethodConnectionWithReturnValueBlcok()
    {
        // Same NODEID prefill as the call-method block, under the with-return-value type.
        return BlockInfo.CreateXmlDefinition(@$"
                  <block type=""pb_opcua_callmethod_con_with_return_value"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""NODEID"">
                      <block type=""text_2"">
                        <field name=""TEXT"">ns=2;s=MyTemperature</field>
                      </block>
                    </value>
                  </block>");
    }

    public static BlockInfo BacNetWriteValueWithConnectionBlock()
    {
        // BACNET_TYPE is text, INSTANCE_OFF_TYPE is the number 0, and VALUE is a
        // semicolon-separated sample text.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_bacnet_setvalue"" xmlns=""{Constants.XmlNamespace}"">
              <value name=""BACNET_TYPE"">
                  <block type=""text_2"">
                    <field name=""TEXT"">CharacterStringValue</field>
                  </block>
                </value>
                <value name=""INSTANCE_OFF_TYPE"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
                <value name=""VALUE"">
                          <block type=""text_2"">
                            <field name=""TEXT"">testvalue1;testvalue2;testvalue3</field>
                          </block>
                        </value>        
              </block>");
    }

    public static BlockInfo EthernetIpWriteTagWithConnectionBlock()
    {
        // PROGRAMNAME and TAGNAME are prefilled with sample texts.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_ethernet_ip_write_tag_con"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""PROGRAMNAME"">
                  <block type=""text_2"">
                    <field name=""TEXT"">program name</field>
                  </block>
                </value>
                <value name=""TAGNAME"">
                  <block type=""text_2"">
                    <field name=""TEXT"">tag name</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo BeckhoffReadVariableWithConnectionBlock()
    {
        // PROGRAMNAME and VARIABLENAME are prefilled with sample texts.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_beckhoff_read_variable_con"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""PROGRAMNAME"">
                  <block type=""text_2"">
                    <field name=""TEXT"">program name</field>
                  </block>
                </value>
                <value name=""VARIABLENAME"">
                  <block type=""text_2"">
                    <field name=""TEXT"">variable name</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo BeckhoffWriteVariableWithConnectionBlock()
    {
        // The same inputs as the read variant, under the write type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_beckhoff_write_variable_con"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""PROGRAMNAME"">
                  <block type=""text_2"">
                    <field name=""TEXT"">program name</field>
                  </block>
                </value>
                <value name=""VARIABLENAME"">
                  <block type=""text_2"">
                    <field name=""TEXT"">variable name</field>
                  </block>
                </value>
              </block>");
    }

    public static BlockInfo ModbusWriteSingleCoilWithConnectionBlock()
    {
        // ADDRESS starts at 0, and the VALUE field at BOOLEAN.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_modbus_write_single_coil_con"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""ADDRESS"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
                <field name=""VALUE"">BOOLEAN</field>
              </block>");
    }

    public static BlockInfo ModbusWriteSingleRegisterWithConnectionBlock()
    {
        // ADDRESS starts at 0, and the VALUE field at NUMBER, in contrast to the coil block.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_modbus_write_single_register_con"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""ADDRESS"">
                  <block type=""math_number"">
                    <field name=""NUM"">0</field>
                  </block>
                </value>
                <field name=""VALUE"">NUMBER</field>
              </block>");
    }

    public static BlockInfo ParameterDataflowItemColumnBlock(DataElementInfo column)
    {
        // data is "column name~output type", with the type string taken from DataHelper for this
        // column.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_get_dataflow_parameter_item_column"" data=""{column.Name}~{DataHelper.GetOutputTypeForColumnType(column)}"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo ParameterDataflowNeighborItemBlock(string type, DataElementInfoCollection? columns)
    {
        // Each column becomes "name~type", and the pairs are joined by "|". For two columns A and
        // B whose output types are String and Number, pairs is "A~String|B~Number". A null
        // collection gives an empty data attribute.
        string pairs = columns != null
            ? string.Join("|", columns.Select(column => column.Name + "~" + DataHelper.GetOutputTypeForColumnType(column)))
            : string.Empty;

        // The root type comes from the caller, so one method serves any neighbor-item block type
        // that takes this pair list.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""{type}"" data=""{pairs}"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo ParameterDataflowParameterBlock(string parameterName, Type dataType)
    {
        // data is "parameter name~output type", with the type string mapped from the CLR type by
        // DataHelper.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_get_dataflow_parameter"" data=""{parameterName}~{DataHelper.GetOutputTypeForParameterType(dataType)}"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo? FunctionScriptParameterBlock(FunctionScriptInfo functionScript, FunctionScriptParameterInfo functionScriptParameter)
    {
        // Only String, Number and Boolean parameters are supported; every other parameter type
        // gets null.
        if (functionScriptParameter.ParameterType == FunctionScriptParameterType.String ||
            functionScriptParameter.ParameterType == FunctionScriptParameterType.Number ||
            functionScriptParameter.ParameterType == FunctionScriptParameterType.Boolean)
        {
            // Returns a plain string, not XML, which becomes a BlockInfo through an implicit
            // conversion from string. A Number parameter named count gives
            // "pb_get_function_parameter_number|count".
            return $"pb_get_function_parameter_{functionScriptParameter.ParameterType.ToString().ToLowerInvariant()}|{functionScriptParameter.ParameterName}";
        }

        return null;
    }
    
    public static BlockInfo PBHubListSetListItemFixBlock()
    {
        // Only INDEX is prefilled, with 0.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_hublist_set_listitem_fix"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""INDEX"">
                    <block type=""math_number"">
                        <field name=""NUM"">0</field>
                    </block>
                </value>
              </block>");
    }

    public static BlockInfo PBSetRuntimeHubUrlBlock()
    {
        // HUBURL is prefilled with a sample URL text.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_set_runtime_hub_url"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""HUBURL"">
                        <block type=""text_2"">
                            <field name=""TEXT"">https://hub.example</field>
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo PBSetRuntimeHubGroupKeyBlock()
    {
        // GROUPKEY is prefilled with a GUID-shaped sample text.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_set_runtime_hub_group_key"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""GROUPKEY"">
                        <block type=""text_2"">
                            <field name=""TEXT"">00000000-0000-0000-0000-000000000000</field>
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo PBCloudConnectionSetStateBlock()
    {
        // CLOUDSTATE is prefilled with a logic_boolean set to FALSE.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_cloud_connection_set_state"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""CLOUDSTATE"">
                        <block type=""logic_boolean"">
                            <field name=""BOOL"">FALSE</field>
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo SetProxyBlock()
    {
        // ADDRESS holds a sample host and port, BYPASSLIST a semicolon-separated sample list, and
        // SKIPLOCAL and ENABLED both start at TRUE.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_set_proxy"" xmlns=""{Constants.XmlNamespace}"">
                <value name=""ADDRESS"">
                    <block type=""text_2"">
                    <field name=""TEXT"">127.0.0.1:8080</field>
                    </block>
                </value>
                <value name=""BYPASSLIST"">
                    <block type=""text_2"">
                    <field name=""TEXT"">localhost;127.0.0.1;*.example.com</field>
                    </block>
                </value>
                    <value name=""SKIPLOCAL"">
                        <block type=""logic_boolean"">
                            <field name=""BOOL"">TRUE</field>
                        </block>
                    </value>
                    <value name=""ENABLED"">
                        <block type=""logic_boolean"">
                            <field name=""BOOL"">TRUE</field>
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo PBTimerScriptStartBlock()
    {
        // No inputs; the block only names the timer start action.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_timer_start"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBTimerScriptStopBlock()
    {
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_timer_stop"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBIsTimerEnabled()
    {
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_timer_is_enabled"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBListIndexOfBlock(bool dataLists = true, bool variableLists = true)
    {
        // Carries only the two list-source flags in data, for example "True~True" by default.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_list_indexof"" data=""{dataLists}~{variableLists}"" xmlns=""{Constants.XmlNamespace}"">
                </block>");
    }

    public static BlockInfo PBListLastIndexOfBlock(bool dataLists = true, bool variableLists = true)
    {
        // Same data format as PBListIndexOfBlock.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_list_lastindexof"" data=""{dataLists}~{variableLists}"" xmlns=""{Constants.XmlNamespace}"">
                </block>");
    }

    public static BlockInfo PBListContainsBlock(bool dataLists = true, bool variableLists = true)
    {
        // Same data format as PBListIndexOfBlock.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_list_contains"" data=""{dataLists}~{variableLists}"" xmlns=""{Constants.XmlNamespace}"">
                </block>");
    }

    public static BlockInfo PBExportVariableListToCsvBlock()
    {
        // A self-closing root with no data or inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_export_csv_obdenixlistelement"" xmlns=""{Constants.XmlNamespace}"" />
              ");
    }
    #endregion

    #region Date
    public static BlockInfo CreateDateBlock()
    {
        // No inputs are prefilled.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""date_createlua"" xmlns=""{Constants.XmlNamespace}"">
                </block>");
    }

    public static BlockInfo ConvertDateToStringBlock()
    {
        // FORMAT is prefilled with a year-first pattern as a text_2 input.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""date_converttostring"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""FORMAT"">
                        <block type=""text_2"">
                            <field name=""TEXT"">yyyy/MM/dd HH:mm:ss</field>
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo ParseDateBlock()
    {
        // DATESTRING is an eight-digit sample in the same layout as the yyyyMMdd FORMAT, so the
        // two prefilled inputs agree.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""date_parse"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""DATESTRING"">
                        <block type=""text_2"">
                            <field name=""TEXT"">20221231</field>
                        </block>
                    </value>
                    <value name=""FORMAT"">
                        <block type=""text_2"">
                            <field name=""TEXT"">yyyyMMdd</field>
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo AddToDateBlock()
    {
        // Only ADD is prefilled, with 2; the unit it adds is left to the block's own fields.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""date_add"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""ADD"">
                        <block type=""math_number"">
                            <field name=""NUM"">2</field>
                        </block>
                    </value>
                </block>");
    }

    public static BlockInfo PBCalculateShiftDurationBlock()
    {
        // SHIFTSTART and SHIFTEND are prefilled with "08:00" and "16:00", so the sample shift
        // spans eight hours.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_date_calculate_shift_duration"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""SHIFTSTART"">
                        <block type=""text_2"">
                            <field name=""TEXT"">08:00</field>
                        </block>
                    </value>
                    <value name=""SHIFTEND"">
                        <block type=""text_2"">
                            <field name=""TEXT"">16:00</field>
                        </block>
                    </value>
                </block>");
    }
    #endregion

    #region Utilities

    public static BlockInfo PBJsonGetValueFromPathBlock()
    {
        // In this interpolated verbatim string {{ and }} become single braces, and \"" becomes a
        // backslash followed by a quote, so the JSONTEXT sample carries backslash-escaped quotes.
        // JSONPATH picks item from the second array entry if indexing is zero-based, and JSONETXT
        // supplies #ERROR# as the fallback text.
        return BlockInfo.CreateXmlDefinition(@$"
                <block type=""pb_json_getvaluefrompath"" xmlns=""{Constants.XmlNamespace}"">
                    <value name=""JSONTEXT"">
                        <block type=""text_2"">
                            <field name=""TEXT"">{{ \""property1\"": \""value1\"", \""property2\"": [ {{ \""item\"": \""value1\"" }}, {{ \""item\"": \""value2\"" }} ] }}</field>
                        </block>
                    </value>
                    <value name=""JSONPATH"">
                        <block type=""text_2"">
                            <field name=""TEXT"">property2[1].item</field>
                        </block>
                    </value>
                    <value name=""JSONETXT"">
                        <block type=""text_2"">
                            <field name=""TEXT"">#ERROR#</field>
                        </block>
                    </value>
                </block>");
    }

    #endregion

    #region Helper methods
    /// <summary>
    /// Resolves a resource key to display text for ShowNotificationBlock.
    /// </summary>
    private static string? Loc(string text)
    {
        // Null or empty input gives an empty string without a lookup.
        if (text.IsNullOrEmpty())
        {
            return string.Empty;
        }

        // When the lookup yields null, the key itself is shown, so an unknown key still produces
        // readable text.
        return ResourcesHelper.GetValue(text) ?? text;
    }

    /// <summary>
    /// Picks the VALUE block for list setters from the first list that DataHelper reports for these
    /// flags. For example, if that list's first column maps to "Number", the result is math_number.
    /// </summary>
    public static string GetBlockTypeForFirstColumnDataType(bool dataLists = true, bool variableLists = true)
    {
        // text_2 is the result whenever no list, no column or no recognised type is found.
        string typeOfBlockForColumnA = "text_2";
        // The flags decide which kinds of lists DataHelper includes; only the first name in the
        // returned array is used.
        var lists = DataHelper.GetListNames(dataLists, variableLists);
        if (lists != null && lists.Length > 0)
        {
            // Null or empty column maps leave the text_2 default in place.
            var columns = DataHelper.GetListColumnTypeMap(lists[0]);
            if (columns != null && columns.Count > 0)
            {
                // Takes the first entry in the map's enumeration order. A null type counts as
                // string, so it maps to text_2; ConvertTypeToCheckType turns the CLR type into a
                // check name.
                var columnType = (columns.FirstOrDefault().Value ?? typeof(string)).ConvertTypeToCheckType();
                if (columnType == "Number")
                {
                    typeOfBlockForColumnA = "math_number";
                }
                else if (columnType == "String")
                {
                    typeOfBlockForColumnA = "text_2";
                }
                else if (columnType == "Boolean")
                {
                    typeOfBlockForColumnA = "logic_boolean";
                }
            }
        }

        // Any check name other than the three tested keeps the text_2 default.
        return typeOfBlockForColumnA;
    }
    #endregion

    #region Snippet blocks placed as they are
    // These blocks start with no attached inputs; their dropdowns pick their first entry.

    public static BlockInfo SendTeamsMessageConnectionBlock()
    {
        // The block is placed bare, with no inputs, as this region's note states.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_teams_send_message_con"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo SendTeamsMessageWithReturnValueConnectionBlock()
    {
        // Differs from SendTeamsMessageConnectionBlock only by the with-return-value block type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_teams_send_message_with_return_value_con"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo SendTeamsMessageReplyConnectionBlock()
    {
        // A bare reply block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_teams_send_reply_con"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo CreateToDoConnectionBlock()
    {
        // A bare task-creation block.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_todo_create_task_con"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo CreateToDoWithReturnValueConnectionBlock()
    {
        // The with-return-value counterpart of CreateToDoConnectionBlock.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_todo_create_task_with_return_value_con"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo SetToDoTaskAsCompletedConnectionBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_todo_set_task_as_completed_con"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo DeleteToDoTaskConnectionBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_todo_delete_task_con"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo SetSharepointListItemConnectionBlock()
    {
        // A bare entry-setting block; its type name has no _con suffix, unlike the blocks above.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_sharepoint_set_entry"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo AddSharepointListItemConnectionBlock()
    {
        // A bare add-entry block.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_sharepoint_add_entry"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo AddSharepointListItemWithReturnValueConnectionBlock()
    {
        // The with-return-value counterpart of AddSharepointListItemConnectionBlock.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_sharepoint_add_entry_with_return_value"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo RemoveSharepointListConnectionBlock()
    {
        // A bare remove-entry block.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_sharepoint_remove_entry"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo SendScreenshotToOneDriveConnectionBlock()
    {
        // Unlike SaveBase64ToOneDriveBlock, this block has no FILENAME prefill.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_onedrive_save_screenshot_con"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo SendScreenshotToSharePointConnectionBlock()
    {
        // Unlike SaveBase64ToSharePointBlock, this block has no FILENAME prefill.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_sharepoint_save_screenshot_con"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo SendOutlookMailBlock()
    {
        // Unlike SendOutlookMailWithAttachmentBlock, this block has no TO, SUBJECT or CONTENT
        // prefills.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_outlook_send_mail_con"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo SetOutlookMailAsReadBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_microsoft_outlook_set_mail_as_read_con"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBBoxRemoveListItemBlock()
    {
        // Unlike the set and insert box list blocks, no INDEX input is prefilled here.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_box_remove_listitem_fix"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBBoxClearListItemsBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_box_clear_listitems"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBBoxRunRemoteFunctionBlock()
    {
        // The root type is pb_run_remote_func, with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_run_remote_func"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBHubListAddListItemFixBlock()
    {
        // Unlike PBHubListSetListItemFixBlock, no INDEX input is prefilled.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_hublist_add_listitem_fix"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBHubListAddListItemFixWithReturnBlock()
    {
        // The with-return counterpart of PBHubListAddListItemFixBlock.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_hublist_add_listitem_fix_with_return"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBHubListAddVariableListBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_hublist_add_variablelist"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBHubListRemoveListItemFixBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_hublist_remove_listitem_fix"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBHubListClearListBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_hublist_clear_list"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBHubIsConnectedBlock()
    {
        // The root type is pb_check_runtime_hub_connection, with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_check_runtime_hub_connection"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBHubUrlBlock()
    {
        // Reads back what PBSetRuntimeHubUrlBlock's block type sets; no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_get_runtime_hub_url"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBHubIdBlock()
    {
        // Despite the method's name, the root type is pb_get_runtime_boxid.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_get_runtime_boxid"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBGetHubUserBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_get_hub_user"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBGetCloudConnectionId()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_cloud_connection_get_id"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBRecreateCloudConnectionId()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_cloud_connection_recreate_id"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBGetCloudConnectionStateBlock()
    {
        // The getter counterpart of PBCloudConnectionSetStateBlock's block type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_cloud_connection_get_state"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo NetworkShareWriteBase64Block()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_networkshare_writebase64"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBSipCallBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_sip_call"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBSipAcceptCallBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_sip_acceptcall"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBSipDeclineCallBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_sip_declinecall"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBSystemClearBrowserCacheBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_system_clearbrowsercache"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBSystemClearBrowserCookiesBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_system_clearbrowsercookies"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo CheckProxySettings()
    {
        // Despite the method's name, the root type is pb_proxy_get_state, matching the ENABLED
        // input that SetProxyBlock writes.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_proxy_get_state"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo ReadProxySettings()
    {
        // Reads the address side of the settings that SetProxyBlock prefills.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_proxy_get_address"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo ReadProxyByPassList()
    {
        // Reads the bypass list side of the settings that SetProxyBlock prefills.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_proxy_get_bypass_list"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo ReadProxyByPassLocal()
    {
        // Reads the skip-local side of the settings that SetProxyBlock prefills.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_proxy_get_bypass_local"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PrintScreenshotBlock()
    {
        // A bare block with no inputs.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_print_screenshot"" xmlns=""{Constants.XmlNamespace}"">
              </block>");
    }

    public static BlockInfo PBRestartRemoteBoxBlock()
    {
        // Unlike the other blocks in this region, a SECONDS field is set, to 5.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_system_restart"" xmlns=""{Constants.XmlNamespace}"">
                <field name=""SECONDS"">5</field>
              </block>");
    }

    public static BlockInfo PBShutdownRemoteBoxBlock()
    {
        // Same SECONDS field of 5 as the restart block, under the shutdown type.
        return BlockInfo.CreateXmlDefinition(@$"
              <block type=""pb_system_shutdown"" xmlns=""{Constants.XmlNamespace}"">
                <field name=""SECONDS"">5</field>
              </block>");
    }

    #endregion
}
