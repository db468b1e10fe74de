namespace Obdenix {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Nachschlagen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    public partial class Resources {
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This value identifies the last error that occurred. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheLastOccurredError_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheLastOccurredError_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die &apos;the location to which the list should be exported &apos; ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheLocationToWhichTheListShouldBeExported {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheLocationToWhichTheListShouldBeExported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The mac address of the Ethernet interface. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheMacAddressEthernet_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheMacAddressEthernet_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The mac address of the wifi interface. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheMacAddressWiFi_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheMacAddressWiFi_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The name of the current shown screen. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheNameOfTheCurrentShownScreen_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNameOfTheCurrentShownScreen_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die &apos;the name of the Obdenix edge box triggering &apos; ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheNameOfTheObdenixEdgeBoxTriggering {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNameOfTheObdenixEdgeBoxTriggering", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The new values of the updated OPCUA node. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheNewDatavaluesAssociatedWithThisRefreshedEvent_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewDatavaluesAssociatedWithThisRefreshedEvent_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The new value of Input 1, can be nil if the connection status changed. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheNewValueOfIN0_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfIN0_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The new value of Input 2, can be nil if the connection status changed. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheNewValueOfIN1_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfIN1_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The new value of Input 3, can be nil if the connection status changed. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheNewValueOfIN2_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfIN2_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The new value of Input 4, can be nil if the connection status changed. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheNewValueOfIN3_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfIN3_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The current value of Output 1, can be nil if the connection status changed. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheNewValueOfOUT0_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfOUT0_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The current value of Output 2, can be nil if the connection status changed. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheNewValueOfOUT1_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfOUT1_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The current value of Output 3, can be nil if the connection status changed. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheNewValueOfOUT2_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfOUT2_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The current value of Output 4, can be nil if the connection status changed. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheNewValueOfOUT3_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfOUT3_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The current value of Result, can be nil if the connection status changed. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheNewValueOfText_CanBeNilIfTheConnectionStatusChanged_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheNewValueOfText_CanBeNilIfTheConnectionStatusChanged_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die the parameters of the current dataflow. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheParametersOfTheCurrentDataflow_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheParametersOfTheCurrentDataflow_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die the values of the current row. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheValuesOfTheCurrentRow_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheValuesOfTheCurrentRow_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The variable list to export. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TheVariableListToExport {
            get {
                return ResourceManager.GetString("SnippetsCollection_TheVariableListToExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die this dataflow ähnelt.
        /// </summary>
        public static string SnippetsCollection_ThisDataflow {
            get {
                return ResourceManager.GetString("SnippetsCollection_ThisDataflow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This event ähnelt.
        /// </summary>
        public static string SnippetsCollection_ThisEvent {
            get {
                return ResourceManager.GetString("SnippetsCollection_ThisEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die this styled list ähnelt.
        /// </summary>
        public static string SnippetsCollection_ThisStyledList {
            get {
                return ResourceManager.GetString("SnippetsCollection_ThisStyledList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die this styled tile collection ähnelt.
        /// </summary>
        public static string SnippetsCollection_ThisStyledTileCollection {
            get {
                return ResourceManager.GetString("SnippetsCollection_ThisStyledTileCollection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die To Folder ähnelt.
        /// </summary>
        public static string SnippetsCollection_To_Folder {
            get {
                return ResourceManager.GetString("SnippetsCollection_To_Folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die To Base64 ähnelt.
        /// </summary>
        public static string SnippetsCollection_ToBase64 {
            get {
                return ResourceManager.GetString("SnippetsCollection_ToBase64", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The mqtt message to to send ähnelt.
        /// </summary>
        public static string SnippetsCollection_ToMessage {
            get {
                return ResourceManager.GetString("SnippetsCollection_ToMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The topic of the last message. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TopicOfTheLastMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TopicOfTheLastMessage_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The topic of the last message to receive ähnelt.
        /// </summary>
        public static string SnippetsCollection_TopicOfTheLastMessage_1 {
            get {
                return ResourceManager.GetString("SnippetsCollection_TopicOfTheLastMessage_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Trim white spaces ähnelt.
        /// </summary>
        public static string SnippetsCollection_TrimWhitespaces {
            get {
                return ResourceManager.GetString("SnippetsCollection_TrimWhitespaces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die True if connected, false otherwise. can be nil if data and not the connection changed. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TrueIfConnected_FalseOtherwise_CanBeNilIfDataAndNotTheConnec {
            get {
                return ResourceManager.GetString("SnippetsCollection_TrueIfConnected_FalseOtherwise_CanBeNilIfDataAndNotTheConnec", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die True if the Obdenix edge box was reachable. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TrueIfTheObdenixEdgeBox {
            get {
                return ResourceManager.GetString("SnippetsCollection_TrueIfTheObdenixEdgeBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die True if the script is currently running, false otherwise. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TrueIfTheScriptIsCurrentlyRunning_FalseOtherwise_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TrueIfTheScriptIsCurrentlyRunning_FalseOtherwise_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The type of modifier pressed as string. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TypeOfModifierPressedAsString_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TypeOfModifierPressedAsString_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The type of the last notification #opc.ua.messages.type#Data Value# #opc.ua.messages.type#Event# ähnelt.
        /// </summary>
        public static string SnippetsCollection_TypeOfTheLastNotification_OpcUAMessageTypes_DataValue_Event_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TypeOfTheLastNotification_OpcUAMessageTypes_DataValue_Event_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The type of the virtual key pressed as string. ähnelt.
        /// </summary>
        public static string SnippetsCollection_TypeOfVirtualKeyPressedAsString_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_TypeOfVirtualKeyPressedAsString_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unsubscribe from node ähnelt.
        /// </summary>
        public static string SnippetsCollection_UnsubscribeFromNode {
            get {
                return ResourceManager.GetString("SnippetsCollection_UnsubscribeFromNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unsubscribe from topic ähnelt.
        /// </summary>
        public static string SnippetsCollection_UnsubscribeFromTopic {
            get {
                return ResourceManager.GetString("SnippetsCollection_UnsubscribeFromTopic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unsubscribes from an opc ua node. ähnelt.
        /// </summary>
        public static string SnippetsCollection_UnsubscribesFromAnOPCUANode_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_UnsubscribesFromAnOPCUANode_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die until it has ähnelt.
        /// </summary>
        public static string SnippetsCollection_UntilItHas {
            get {
                return ResourceManager.GetString("SnippetsCollection_UntilItHas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Update insert delete ähnelt.
        /// </summary>
        public static string SnippetsCollection_Update_Insert_Delete {
            get {
                return ResourceManager.GetString("SnippetsCollection_Update_Insert_Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The value of the last message. ähnelt.
        /// </summary>
        public static string SnippetsCollection_ValueOfTheLastMessage_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_ValueOfTheLastMessage_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Values ähnelt.
        /// </summary>
        public static string SnippetsCollection_Values {
            get {
                return ResourceManager.GetString("SnippetsCollection_Values", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Variable lists ähnelt.
        /// </summary>
        public static string SnippetsCollection_VariableLists {
            get {
                return ResourceManager.GetString("SnippetsCollection_VariableLists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Variable lists csv export ähnelt.
        /// </summary>
        public static string SnippetsCollection_VariableListsCSVExport {
            get {
                return ResourceManager.GetString("SnippetsCollection_VariableListsCSVExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die vertical shake ähnelt.
        /// </summary>
        public static string SnippetsCollection_VerticalShake {
            get {
                return ResourceManager.GetString("SnippetsCollection_VerticalShake", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die visible collapsed ähnelt.
        /// </summary>
        public static string SnippetsCollection_Visible_Collapsed {
            get {
                return ResourceManager.GetString("SnippetsCollection_Visible_Collapsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Voltage ähnelt.
        /// </summary>
        public static string SnippetsCollection_Voltage {
            get {
                return ResourceManager.GetString("SnippetsCollection_Voltage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die was refreshed ähnelt.
        /// </summary>
        public static string SnippetsCollection_WasRefreshed {
            get {
                return ResourceManager.GetString("SnippetsCollection_WasRefreshed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Was value refreshed ähnelt.
        /// </summary>
        public static string SnippetsCollection_WasValueRefreshed {
            get {
                return ResourceManager.GetString("SnippetsCollection_WasValueRefreshed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die While ähnelt.
        /// </summary>
        public static string SnippetsCollection_While {
            get {
                return ResourceManager.GetString("SnippetsCollection_While", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die With file name prefix ähnelt.
        /// </summary>
        public static string SnippetsCollection_WithFileNamePrefix {
            get {
                return ResourceManager.GetString("SnippetsCollection_WithFileNamePrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write a single boolean value to a specified address on the modbus server ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteASingleBooleanValueToASpecifiedAddressOnTheModbusServer {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteASingleBooleanValueToASpecifiedAddressOnTheModbusServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die writes a single register value to a specified address on the modbus server. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteASingleRegisterValueToASpecifiedAddressOnTheModbusServe {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteASingleRegisterValueToASpecifiedAddressOnTheModbusServe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write a value to a datablock variable. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteAValueToADatablockVariable_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteAValueToADatablockVariable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write a value to an input. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteAValueToAnInput_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteAValueToAnInput_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write a value to an output. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteAValueToAnOutput_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteAValueToAnOutput_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write a value to memory. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteAValueToMemory_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteAValueToMemory_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Base64 string ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteBase64 {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteBase64", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write multiple boolean values to the modbus server, starting at a specified address. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteMultipleBooleanValuesToTheModbusServer_StartingAtASpeci {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteMultipleBooleanValuesToTheModbusServer_StartingAtASpeci", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die writes multiple coils to the modbus server. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteMultipleCoils {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteMultipleCoils", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Writes multiple floating point registers ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteMultipleFloatingPointRegisters {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteMultipleFloatingPointRegisters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die writes multiple floating point values to registers of the modbus server. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteMultipleFloatingPointValuesToRegistersOfTheModbusServer {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteMultipleFloatingPointValuesToRegistersOfTheModbusServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die writes multiple registers to the modbus server. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteMultipleRegisters {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteMultipleRegisters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write multiple register values to the modbus server, starting at a specified address. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteMultipleRegisterValuesToTheModbusServer_StartingAtASpec {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteMultipleRegisterValuesToTheModbusServer_StartingAtASpec", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die writes a Base64 string as bytes to the network share file. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WritesABase64StringAsBytesToTheNetworkShareFile_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WritesABase64StringAsBytesToTheNetworkShareFile_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Writes a text into the log file. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WritesATextIntoTheLogFile_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WritesATextIntoTheLogFile_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write tag value to plc ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteTagValueToPlc_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteTagValueToPlc_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write the value to a node of the OPC UA server. ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteTheValueToANodeOfTheOPCUAServer_ {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteTheValueToANodeOfTheOPCUAServer_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write to PLC ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteToPLC {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteToPLC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write variable ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteVariable {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write variable value to the PLC ähnelt.
        /// </summary>
        public static string SnippetsCollection_WriteVariableValueToThePlc {
            get {
                return ResourceManager.GetString("SnippetsCollection_WriteVariableValueToThePlc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die X coordinate ähnelt.
        /// </summary>
        public static string SnippetsCollection_XCoordinate {
            get {
                return ResourceManager.GetString("SnippetsCollection_XCoordinate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die the X-coordinate of the clicked point in the preview. ähnelt.
        /// </summary>
        public static string SnippetsCollection_XCoordinateOfTheClickedPoint {
            get {
                return ResourceManager.GetString("SnippetsCollection_XCoordinateOfTheClickedPoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Y Coordinate ähnelt.
        /// </summary>
        public static string SnippetsCollection_YCoordinate {
            get {
                return ResourceManager.GetString("SnippetsCollection_YCoordinate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die the Y-coordinate of the clicked point in the preview. ähnelt.
        /// </summary>
        public static string SnippetsCollection_YCoordinateOfTheClickedPoint {
            get {
                return ResourceManager.GetString("SnippetsCollection_YCoordinateOfTheClickedPoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die zigzag bounce ähnelt.
        /// </summary>
        public static string SnippetsCollection_ZigzagBounce {
            get {
                return ResourceManager.GetString("SnippetsCollection_ZigzagBounce", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Calls the $Function ähnelt.
        /// </summary>
        public static string SnippetsCollections_CallsFunction {
            get {
                return ResourceManager.GetString("SnippetsCollections_CallsFunction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No JSON data could be loaded. ähnelt.
        /// </summary>
        public static string SpecifyJsonControl_NoJsonDataCouldBeLoaded {
            get {
                return ResourceManager.GetString("SpecifyJsonControl_NoJsonDataCouldBeLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No XML data could be loaded. ähnelt.
        /// </summary>
        public static string SpecifyXmlControl_NoXmlDataCouldBeLoaded {
            get {
                return ResourceManager.GetString("SpecifyXmlControl_NoXmlDataCouldBeLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wrong number of arguments to executeStoredProcedure(storedProcedureName, args, using: SqlQuerySource). ähnelt.
        /// </summary>
        public static string SqlModule_WrongNumberOfArgumentsTo_executeStoredProcedure_ {
            get {
                return ResourceManager.GetString("SqlModule_WrongNumberOfArgumentsTo_executeStoredProcedure_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Invalid or corrupt STEP/STP file. ähnelt.
        /// </summary>
        public static string StepViewer_ErrorInvalidData {
            get {
                return ResourceManager.GetString("StepViewer_ErrorInvalidData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Failed to load the STEP model. ähnelt.
        /// </summary>
        public static string StepViewer_ErrorLoadFailed {
            get {
                return ResourceManager.GetString("StepViewer_ErrorLoadFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Cannot read STEP source. ähnelt.
        /// </summary>
        public static string StepViewer_ErrorNotReadable {
            get {
                return ResourceManager.GetString("StepViewer_ErrorNotReadable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die STEP model is too large to display. ähnelt.
        /// </summary>
        public static string StepViewer_ErrorTooLarge {
            get {
                return ResourceManager.GetString("StepViewer_ErrorTooLarge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Loading STEP… ähnelt.
        /// </summary>
        public static string StepViewer_StatusLoading {
            get {
                return ResourceManager.GetString("StepViewer_StatusLoading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No STEP content. ähnelt.
        /// </summary>
        public static string StepViewer_StatusNoModel {
            get {
                return ResourceManager.GetString("StepViewer_StatusNoModel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Active Color ähnelt.
        /// </summary>
        public static string StepViewerInfo_ActiveColor {
            get {
                return ResourceManager.GetString("StepViewerInfo_ActiveColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Color to apply to selected parts. ähnelt.
        /// </summary>
        public static string StepViewerInfo_ActiveColor_Description {
            get {
                return ResourceManager.GetString("StepViewerInfo_ActiveColor_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Active ähnelt.
        /// </summary>
        public static string StepViewerInfo_ColumnNameActive {
            get {
                return ResourceManager.GetString("StepViewerInfo_ColumnNameActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Whether the part is highlighted. ähnelt.
        /// </summary>
        public static string StepViewerInfo_ColumnNameActive_Description {
            get {
                return ResourceManager.GetString("StepViewerInfo_ColumnNameActive_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Group ähnelt.
        /// </summary>
        public static string StepViewerInfo_ColumnNameGroup {
            get {
                return ResourceManager.GetString("StepViewerInfo_ColumnNameGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Color group of the part. ähnelt.
        /// </summary>
        public static string StepViewerInfo_ColumnNameGroup_Description {
            get {
                return ResourceManager.GetString("StepViewerInfo_ColumnNameGroup_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Name ähnelt.
        /// </summary>
        public static string StepViewerInfo_ColumnNameName {
            get {
                return ResourceManager.GetString("StepViewerInfo_ColumnNameName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Name of the part. ähnelt.
        /// </summary>
        public static string StepViewerInfo_ColumnNameName_Description {
            get {
                return ResourceManager.GetString("StepViewerInfo_ColumnNameName_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Visible ähnelt.
        /// </summary>
        public static string StepViewerInfo_ColumnNameVisible {
            get {
                return ResourceManager.GetString("StepViewerInfo_ColumnNameVisible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Whether the part is visible. ähnelt.
        /// </summary>
        public static string StepViewerInfo_ColumnNameVisible_Description {
            get {
                return ResourceManager.GetString("StepViewerInfo_ColumnNameVisible_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Create parts list ähnelt.
        /// </summary>
        public static string StepViewerInfo_CreatePartsList {
            get {
                return ResourceManager.GetString("StepViewerInfo_CreatePartsList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Interactive ähnelt.
        /// </summary>
        public static string StepViewerInfo_Interactive {
            get {
                return ResourceManager.GetString("StepViewerInfo_Interactive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Enables rotate, pan, and zoom when the binding allows interaction. ähnelt.
        /// </summary>
        public static string StepViewerInfo_Interactive_Description {
            get {
                return ResourceManager.GetString("StepViewerInfo_Interactive_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Data source ähnelt.
        /// </summary>
        public static string StepViewerInfo_ModelSource {
            get {
                return ResourceManager.GetString("StepViewerInfo_ModelSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die File path, URL, inline STEP text, or a file input reference ähnelt.
        /// </summary>
        public static string StepViewerInfo_ModelSource_Description {
            get {
                return ResourceManager.GetString("StepViewerInfo_ModelSource_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die File path, URL, inline STEP text, or a file input reference. ähnelt.
        /// </summary>
        public static string StepViewerInfo_ModelSource_Script_Description {
            get {
                return ResourceManager.GetString("StepViewerInfo_ModelSource_Script_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Parts list ähnelt.
        /// </summary>
        public static string StepViewerInfo_PartsList {
            get {
                return ResourceManager.GetString("StepViewerInfo_PartsList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Variable that receives the parts list text. ähnelt.
        /// </summary>
        public static string StepViewerInfo_PartsList_Description {
            get {
                return ResourceManager.GetString("StepViewerInfo_PartsList_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die change to ähnelt.
        /// </summary>
        public static string StringChangeCaseBlock_ChangeTo {
            get {
                return ResourceManager.GetString("StringChangeCaseBlock_ChangeTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die lower case ähnelt.
        /// </summary>
        public static string StringChangeCaseBlock_LowerCase {
            get {
                return ResourceManager.GetString("StringChangeCaseBlock_LowerCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die upper case ähnelt.
        /// </summary>
        public static string StringChangeCaseBlock_UpperCase {
            get {
                return ResourceManager.GetString("StringChangeCaseBlock_UpperCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die first ähnelt.
        /// </summary>
        public static string StringCharAtBlock_FirstLetter {
            get {
                return ResourceManager.GetString("StringCharAtBlock_FirstLetter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die from end ähnelt.
        /// </summary>
        public static string StringCharAtBlock_FromEnd {
            get {
                return ResourceManager.GetString("StringCharAtBlock_FromEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die from start ähnelt.
        /// </summary>
        public static string StringCharAtBlock_FromStart {
            get {
                return ResourceManager.GetString("StringCharAtBlock_FromStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die last ähnelt.
        /// </summary>
        public static string StringCharAtBlock_LastLetter {
            get {
                return ResourceManager.GetString("StringCharAtBlock_LastLetter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die random ähnelt.
        /// </summary>
        public static string StringCharAtBlock_RandomLetter {
            get {
                return ResourceManager.GetString("StringCharAtBlock_RandomLetter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Regex ähnelt.
        /// </summary>
        public static string StringConstraintType_Regex {
            get {
                return ResourceManager.GetString("StringConstraintType_Regex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Values ähnelt.
        /// </summary>
        public static string StringConstraintType_Values {
            get {
                return ResourceManager.GetString("StringConstraintType_Values", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die contains ähnelt.
        /// </summary>
        public static string StringContainsPatternBlock_Contains {
            get {
                return ResourceManager.GetString("StringContainsPatternBlock_Contains", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die the pattern ähnelt.
        /// </summary>
        public static string StringContainsPatternBlock_ThePattern {
            get {
                return ResourceManager.GetString("StringContainsPatternBlock_ThePattern", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Searches for the specified pattern in this string. If the pattern should be found, the block returns true. ähnelt.
        /// </summary>
        public static string StringContainsPatternBlock_ToolTip {
            get {
                return ResourceManager.GetString("StringContainsPatternBlock_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add simple number block ähnelt.
        /// </summary>
        public static string StringConvertBlock_QuickAdd_AddSimpleNumberBlock {
            get {
                return ResourceManager.GetString("StringConvertBlock_QuickAdd_AddSimpleNumberBlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die first ähnelt.
        /// </summary>
        public static string StringIndexOfBlock_First {
            get {
                return ResourceManager.GetString("StringIndexOfBlock_First", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die last ähnelt.
        /// </summary>
        public static string StringIndexOfBlock_Last {
            get {
                return ResourceManager.GetString("StringIndexOfBlock_Last", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ends with ähnelt.
        /// </summary>
        public static string StringStartsOrEndsWithBlock_Ends {
            get {
                return ResourceManager.GetString("StringStartsOrEndsWithBlock_Ends", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Starts with ähnelt.
        /// </summary>
        public static string StringStartsOrEndsWithBlock_Starts {
            get {
                return ResourceManager.GetString("StringStartsOrEndsWithBlock_Starts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die both sides ähnelt.
        /// </summary>
        public static string StringTrimBlock_BothSides {
            get {
                return ResourceManager.GetString("StringTrimBlock_BothSides", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die left side ähnelt.
        /// </summary>
        public static string StringTrimBlock_LeftSide {
            get {
                return ResourceManager.GetString("StringTrimBlock_LeftSide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die right side ähnelt.
        /// </summary>
        public static string StringTrimBlock_RightSide {
            get {
                return ResourceManager.GetString("StringTrimBlock_RightSide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Subscription ähnelt.
        /// </summary>
        public static string SubscriptionFlowTriggerUserControl_Title {
            get {
                return ResourceManager.GetString("SubscriptionFlowTriggerUserControl_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Close current tab ähnelt.
        /// </summary>
        public static string SyncfusionComponents_CloseCurrentTab {
            get {
                return ResourceManager.GetString("SyncfusionComponents_CloseCurrentTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die First Tab ähnelt.
        /// </summary>
        public static string SyncfusionComponents_FirstTab {
            get {
                return ResourceManager.GetString("SyncfusionComponents_FirstTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Get Some Help in Our Help Center ähnelt.
        /// </summary>
        public static string SyncfusionComponents_GetSomeHelpInOurHelpCenter {
            get {
                return ResourceManager.GetString("SyncfusionComponents_GetSomeHelpInOurHelpCenter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Last Tab ähnelt.
        /// </summary>
        public static string SyncfusionComponents_LastTab {
            get {
                return ResourceManager.GetString("SyncfusionComponents_LastTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Maximize ähnelt.
        /// </summary>
        public static string SyncfusionComponents_Maximize {
            get {
                return ResourceManager.GetString("SyncfusionComponents_Maximize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Minimize ähnelt.
        /// </summary>
        public static string SyncfusionComponents_Minimize {
            get {
                return ResourceManager.GetString("SyncfusionComponents_Minimize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Next Page ähnelt.
        /// </summary>
        public static string SyncfusionComponents_NextPage {
            get {
                return ResourceManager.GetString("SyncfusionComponents_NextPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show next tabs ähnelt.
        /// </summary>
        public static string SyncfusionComponents_NextTab {
            get {
                return ResourceManager.GetString("SyncfusionComponents_NextTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Open Context Menu ähnelt.
        /// </summary>
        public static string SyncfusionComponents_OpenContextMenu {
            get {
                return ResourceManager.GetString("SyncfusionComponents_OpenContextMenu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Previous Page ähnelt.
        /// </summary>
        public static string SyncfusionComponents_PreviousPage {
            get {
                return ResourceManager.GetString("SyncfusionComponents_PreviousPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show previous tabs ähnelt.
        /// </summary>
        public static string SyncfusionComponents_PreviousTab {
            get {
                return ResourceManager.GetString("SyncfusionComponents_PreviousTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Restore ähnelt.
        /// </summary>
        public static string SyncfusionComponents_Restore {
            get {
                return ResourceManager.GetString("SyncfusionComponents_Restore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Simple key ähnelt.
        /// </summary>
        public static string SyncTest_SimpleKey {
            get {
                return ResourceManager.GetString("SyncTest_SimpleKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die With, a Comma ähnelt.
        /// </summary>
        public static string SyncTest_WithComma {
            get {
                return ResourceManager.GetString("SyncTest_WithComma", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die With placeholder {0} ähnelt.
        /// </summary>
        public static string SyncTest_WithPlaceholder_0_ {
            get {
                return ResourceManager.GetString("SyncTest_WithPlaceholder_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Do you want to save the script? ähnelt.
        /// </summary>
        public static string SyntaxEditorChangeScriptWarningDialog_DoYouWantToSaveTheScript_ {
            get {
                return ResourceManager.GetString("SyntaxEditorChangeScriptWarningDialog_DoYouWantToSaveTheScript_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die All documents ähnelt.
        /// </summary>
        public static string SyntaxEditorSearchViewDialog_AllDocuments {
            get {
                return ResourceManager.GetString("SyntaxEditorSearchViewDialog_AllDocuments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die occurrence(s) replaced. ähnelt.
        /// </summary>
        public static string SyntaxEditorSearchViewDialog_Occurrence_s_Replaced_ {
            get {
                return ResourceManager.GetString("SyntaxEditorSearchViewDialog_Occurrence_s_Replaced_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The following specified text was not found: ähnelt.
        /// </summary>
        public static string SyntaxEditorSearchViewDialog_TheFollowingSpecifiedTextWasNotFound_ {
            get {
                return ResourceManager.GetString("SyntaxEditorSearchViewDialog_TheFollowingSpecifiedTextWasNotFound_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Find All ähnelt.
        /// </summary>
        public static string SyntaxEditorSearchViewStyle_FindAll {
            get {
                return ResourceManager.GetString("SyntaxEditorSearchViewStyle_FindAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die An error occurred: {0} ähnelt.
        /// </summary>
        public static string TableGrid_AnErrorOccurred_0_ {
            get {
                return ResourceManager.GetString("TableGrid_AnErrorOccurred_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Control type {0} not known ähnelt.
        /// </summary>
        public static string TableGrid_ControlType_0_Unknown {
            get {
                return ResourceManager.GetString("TableGrid_ControlType_0_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die There is no data available. ähnelt.
        /// </summary>
        public static string TableGrid_ThereIsNoDataAvailable {
            get {
                return ResourceManager.GetString("TableGrid_ThereIsNoDataAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Alignment ähnelt.
        /// </summary>
        public static string TableGridColumnsModelDialog_Alignment {
            get {
                return ResourceManager.GetString("TableGridColumnsModelDialog_Alignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Caption ähnelt.
        /// </summary>
        public static string TableGridColumnsModelDialog_Caption {
            get {
                return ResourceManager.GetString("TableGridColumnsModelDialog_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Data element name ähnelt.
        /// </summary>
        public static string TableGridColumnsModelDialog_DataElementName {
            get {
                return ResourceManager.GetString("TableGridColumnsModelDialog_DataElementName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die You can change the order of the columns by swapping 2 rows via drag and drop. ähnelt.
        /// </summary>
        public static string TableGridColumnsModelDialog_Hint_YouCanChangeOrderOfColumnsViaDragAndDrop_ {
            get {
                return ResourceManager.GetString("TableGridColumnsModelDialog_Hint_YouCanChangeOrderOfColumnsViaDragAndDrop_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specific Font ähnelt.
        /// </summary>
        public static string TableGridColumnsModelDialog_SpecificFont {
            get {
                return ResourceManager.GetString("TableGridColumnsModelDialog_SpecificFont", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Do you really want to reset the columns? ähnelt.
        /// </summary>
        public static string TableGridColumnsPropertyEditor_DoYouReallyWantToResetTheColumns_ {
            get {
                return ResourceManager.GetString("TableGridColumnsPropertyEditor_DoYouReallyWantToResetTheColumns_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Reset column changes ähnelt.
        /// </summary>
        public static string TableGridColumnsPropertyEditor_ResetColumnChanges {
            get {
                return ResourceManager.GetString("TableGridColumnsPropertyEditor_ResetColumnChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Active Cell Color ähnelt.
        /// </summary>
        public static string TableGridInfo_ActiveCellColor {
            get {
                return ResourceManager.GetString("TableGridInfo_ActiveCellColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Active Row Color ähnelt.
        /// </summary>
        public static string TableGridInfo_ActiveRowColor {
            get {
                return ResourceManager.GetString("TableGridInfo_ActiveRowColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Body Background ähnelt.
        /// </summary>
        public static string TableGridInfo_BodyBackground {
            get {
                return ResourceManager.GetString("TableGridInfo_BodyBackground", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Body Font ähnelt.
        /// </summary>
        public static string TableGridInfo_BodyFont {
            get {
                return ResourceManager.GetString("TableGridInfo_BodyFont", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The BorderBrush property is not valid. Assign the property &apos;{0}&apos; with a SolidColorBrush. ähnelt.
        /// </summary>
        public static string TableGridInfo_BorderBrushPropertyIsNotValid_ {
            get {
                return ResourceManager.GetString("TableGridInfo_BorderBrushPropertyIsNotValid_", resourceCulture);
            }
        }
    }
}
