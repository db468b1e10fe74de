namespace Obdenix {
    using System;
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    public partial class Resources {
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The IP-Address of the Rockwell PLC.
        ///ex: 192.168.18.88 ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheIPAddressOfTheRockwellPLC_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheIPAddressOfTheRockwellPLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The name of the program from which the tags are to be loaded. Without a program name, the controller-scoped tags will be loaded. ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheNameOfTheProgramFromWhichTagsAreToBeLoaded_WithoutAProgra {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheNameOfTheProgramFromWhichTagsAreToBeLoaded_WithoutAProgra", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The slot of the Rockwell PLC (Mostly 0) ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheSlotOfTheRockwellPLC_Mostly0_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheSlotOfTheRockwellPLC_Mostly0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The tag name: ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheTagName_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheTagName_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The tag name must not be empty. ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheTagNameMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheTagNameMustNotBeEmpty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The tag with the given name is already in use. ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheTagWithTheGivenNameIsAlreadyInUse_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheTagWithTheGivenNameIsAlreadyInUse_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The type of the connected Rockwell PLC ähnelt.
        /// </summary>
        public static string EditRockwellDataDialog_TheTypeOfTheConnectedRockwellPLC_ {
            get {
                return ResourceManager.GetString("EditRockwellDataDialog_TheTypeOfTheConnectedRockwellPLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die At least one template has not defined any rules. ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesDialog_AtLeastOneTemplateHasNotDefinedAnyRules_ {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesDialog_AtLeastOneTemplateHasNotDefinedAnyRules_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit rule-based templates ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesDialog_EditRuleBasedTemplates {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesDialog_EditRuleBasedTemplates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit template ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesDialog_EditRuleTemplateButton {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesDialog_EditRuleTemplateButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Templates: ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesDialog_Templates {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesDialog_Templates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die At least one rule has not defined a value ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesRulesDialog_AtLeastOneRuleHasNotDefinedAValue_ {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesRulesDialog_AtLeastOneRuleHasNotDefinedAValue_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit template rules ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesRulesDialog_EditTemplateRules {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesRulesDialog_EditTemplateRules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die For STRING and Boolean columns you can only use EQ or NE operators. ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesRulesDialog_ForStringAndBooleanColumnsYouCanOnlyUseEQOrNEOperators_ {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesRulesDialog_ForStringAndBooleanColumnsYouCanOnlyUseEQOrNEOperators_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die You need to define at least one rule. ähnelt.
        /// </summary>
        public static string EditRuleBasedTemplatesRulesDialog_YouNeedToDefineAtLeastOneRule_ {
            get {
                return ResourceManager.GetString("EditRuleBasedTemplatesRulesDialog_YouNeedToDefineAtLeastOneRule_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add a new variable ähnelt.
        /// </summary>
        public static string EditS7DataDialog_AddANewVariable_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_AddANewVariable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add Siemens S7 data ähnelt.
        /// </summary>
        public static string EditS7DataDialog_AddSiemensS7Data {
            get {
                return ResourceManager.GetString("EditS7DataDialog_AddSiemensS7Data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Byte offset ähnelt.
        /// </summary>
        public static string EditS7DataDialog_ByteOffset {
            get {
                return ResourceManager.GetString("EditS7DataDialog_ByteOffset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Could not paste variables from clipboard: 
        ///
        ///Error: Unknown.
        ///
        ///Pleas make sure you copied a supported data source. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_CouldNotPasteVariablesFromClipboard_ErrorUnknown_PleaseMakeS {
            get {
                return ResourceManager.GetString("EditS7DataDialog_CouldNotPasteVariablesFromClipboard_ErrorUnknown_PleaseMakeS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Defaulted to Int - Couldn&apos;t parse the data type {0}. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_DefaultedTo_Int_CouldNotParseTheDataType_0_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_DefaultedTo_Int_CouldNotParseTheDataType_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The following issues were encountered in the process:
        ///
        ///{0}.
        ///Please make sure you copied a supported data source. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_EncounteredIssues_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_EncounteredIssues_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge für die Hilfeseite zur Siemens-S7-Datenquelle.
        /// </summary>
        public static string EditS7DataDialog_Https_help_obdenix_com_data_sources_en_siemens_s7_html {
            get {
                return ResourceManager.GetString("EditS7DataDialog_Https_help_obdenix_com_data_sources_en_siemens_s7_html", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die IP address ähnelt.
        /// </summary>
        public static string EditS7DataDialog_IPAddress {
            get {
                return ResourceManager.GetString("EditS7DataDialog_IPAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The name is already in use. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_NameAlreadyInUse_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_NameAlreadyInUse_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Offset malformed ähnelt.
        /// </summary>
        public static string EditS7DataDialog_OffsetMalformed_ItIsOnlyPossibleToPasteDataFromUnoptimizedDa {
            get {
                return ResourceManager.GetString("EditS7DataDialog_OffsetMalformed_ItIsOnlyPossibleToPasteDataFromUnoptimizedDa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Paste variables from the TIA Portal ähnelt.
        /// </summary>
        public static string EditS7DataDialog_PasteVariablesFromTheTIAPortal_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_PasteVariablesFromTheTIAPortal_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rack ähnelt.
        /// </summary>
        public static string EditS7DataDialog_Rack {
            get {
                return ResourceManager.GetString("EditS7DataDialog_Rack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rack must be a number between 0 and 32767. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_RackMustBeANumberBetween0And32767_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_RackMustBeANumberBetween0And32767_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Skipped Row ( {0} ) - data was not in expected format ähnelt.
        /// </summary>
        public static string EditS7DataDialog_SkippedRow_DataNotInExpectedFormat_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_SkippedRow_DataNotInExpectedFormat_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Slot must be a number between 0 and 32767. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_SlotMustBeANumberBetween0And32767_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_SlotMustBeANumberBetween0And32767_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The data block of the variable. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheDataBlockOfTheVariable_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheDataBlockOfTheVariable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The data type of the variable ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheDataTypeOfTheVariable_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheDataTypeOfTheVariable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The default data block for new variables. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheDefaultDataBlockForNewVariables_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheDefaultDataBlockForNewVariables_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The IP address of the Siemens S7 PLC. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheIPAddressOfTheSiemensS7PLC_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheIPAddressOfTheSiemensS7PLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The name must contain only letters, numbers and underscores ( _ ). ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheNameMustContainOnlyLetters_NumbersAndUnderscores_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheNameMustContainOnlyLetters_NumbersAndUnderscores_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The name of the variable. Will be used for the corresponding data column ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheNameOfTheVariable_WillBeUsedForTheCorrespondingDataColumn {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheNameOfTheVariable_WillBeUsedForTheCorrespondingDataColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The rack of the Siemens S7 PLC. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheRackOfTheSiemensS7PLC_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheRackOfTheSiemensS7PLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die There is already a variable with the desired name. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_ThereIsAlreadyAVariableWithTheDesiredName_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_ThereIsAlreadyAVariableWithTheDesiredName_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The slot of the Siemens S7 PLC. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheSlotOfTheSiemensS7PLC_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheSlotOfTheSiemensS7PLC_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The start of the variable in byte/bit. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheStartOfTheVariableIn_Byte_Bit_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheStartOfTheVariableIn_Byte_Bit_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The type of the variable ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheTypeOfTheVariable_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheTypeOfTheVariable_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The variable name must not be empty. ähnelt.
        /// </summary>
        public static string EditS7DataDialog_TheVariableNameMustNotBeEmpty_ {
            get {
                return ResourceManager.GetString("EditS7DataDialog_TheVariableNameMustNotBeEmpty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Access type ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_AccessType {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_AccessType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die App-Server ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_App_Server {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_App_Server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Direct RFC ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_DirectRFC {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_DirectRFC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Logon-Group ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_LogonGroup {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_LogonGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Message-Server ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_MessageServer {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_MessageServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No SAP connection could be found. ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_NoSAPConnectionCouldBeFound_ {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_NoSAPConnectionCouldBeFound_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die RFC Type ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_RFC_Type {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_RFC_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die System No. ähnelt.
        /// </summary>
        public static string EditSapConnectionInfo_SystemNo {
            get {
                return ResourceManager.GetString("EditSapConnectionInfo_SystemNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add SAP data ähnelt.
        /// </summary>
        public static string EditSapDataDialog_AddSAPData {
            get {
                return ResourceManager.GetString("EditSapDataDialog_AddSAPData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die App-Server and system number ähnelt.
        /// </summary>
        public static string EditSapDataDialog_AppServer_SystemNo_ {
            get {
                return ResourceManager.GetString("EditSapDataDialog_AppServer_SystemNo_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call a function module with complex structure parameter ähnelt.
        /// </summary>
        public static string EditSapDataDialog_CallAFunctionModuleWithComplexStructureParameter {
            get {
                return ResourceManager.GetString("EditSapDataDialog_CallAFunctionModuleWithComplexStructureParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call a function module with complex table parameter ähnelt.
        /// </summary>
        public static string EditSapDataDialog_CallAFunctionModuleWithComplexTableParameter {
            get {
                return ResourceManager.GetString("EditSapDataDialog_CallAFunctionModuleWithComplexTableParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call a function module with complex table structure parameter ähnelt.
        /// </summary>
        public static string EditSapDataDialog_CallAFunctionModuleWithComplexTableStructureParameter {
            get {
                return ResourceManager.GetString("EditSapDataDialog_CallAFunctionModuleWithComplexTableStructureParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call a function module with import parameter ähnelt.
        /// </summary>
        public static string EditSapDataDialog_CallAFunctionModuleWithImportParameter {
            get {
                return ResourceManager.GetString("EditSapDataDialog_CallAFunctionModuleWithImportParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call a function module with a flattened RTAB parameter ähnelt.
        /// </summary>
        public static string EditSapDataDialog_CallAFunctionModuleWithTableLikeParameter {
            get {
                return ResourceManager.GetString("EditSapDataDialog_CallAFunctionModuleWithTableLikeParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Call a simple function module ähnelt.
        /// </summary>
        public static string EditSapDataDialog_CallASimpleFunctionModule {
            get {
                return ResourceManager.GetString("EditSapDataDialog_CallASimpleFunctionModule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit SAP data ähnelt.
        /// </summary>
        public static string EditSapDataDialog_EditSAPData {
            get {
                return ResourceManager.GetString("EditSapDataDialog_EditSAPData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Enter client ( MANDT ) ähnelt.
        /// </summary>
        public static string EditSapDataDialog_EnterClient {
            get {
                return ResourceManager.GetString("EditSapDataDialog_EnterClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Enter system language ( LANGU ) ähnelt.
        /// </summary>
        public static string EditSapDataDialog_EnterLanguage {
            get {
                return ResourceManager.GetString("EditSapDataDialog_EnterLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Execute an ABAP report in background ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ExecuteABAPReportInBackground {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ExecuteABAPReportInBackground", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Execute an ABAP report with complex selection parameters ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ExecuteABAPReportWithComplexSelectionParameters {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ExecuteABAPReportWithComplexSelectionParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Execute ABAP report in background with custom script ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ExecuteABAPReportWithCustomFunction {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ExecuteABAPReportWithCustomFunction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Execute an ABAP report with simple selection parameters ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ExecuteABAPReportWithSimpleSelectionParameters {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ExecuteABAPReportWithSimpleSelectionParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Execute an ABAP report with variant ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ExecuteABAPReportWithVariant {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ExecuteABAPReportWithVariant", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Execute a complex MDX statement with a BW-query ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ExecuteCompexMDXWithBWQuery {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ExecuteCompexMDXWithBWQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Execute a simple MDX statement to access an ABW cube ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ExecuteSimpleMDXToAccessABWCube {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ExecuteSimpleMDXToAccessABWCube", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge für die Hilfeseite zur SAP-Datenquelle.
        /// </summary>
        public static string EditSapDataDialog_Https_help_obdenix_com_data_sources_SAP_10_en_sap_html {
            get {
                return ResourceManager.GetString("EditSapDataDialog_Https_help_obdenix_com_data_sources_SAP_10_en_sap_html", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Loading SAP data ... ähnelt.
        /// </summary>
        public static string EditSapDataDialog_LoadingSAPData {
            get {
                return ResourceManager.GetString("EditSapDataDialog_LoadingSAPData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Message-Server, Logon-Group and SID ähnelt.
        /// </summary>
        public static string EditSapDataDialog_MessageServer_LogonGroup_SID {
            get {
                return ResourceManager.GetString("EditSapDataDialog_MessageServer_LogonGroup_SID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please provide an App-Server and a system number. ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ProvideAppServerAndSystemNumber {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ProvideAppServerAndSystemNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please provide a Message-Server, a Logon-Group and the SID. ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ProvideMessageServer_LogonGroupAndSID {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ProvideMessageServer_LogonGroupAndSID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Query with select options ähnelt.
        /// </summary>
        public static string EditSapDataDialog_QueryWithSelectOptions {
            get {
                return ResourceManager.GetString("EditSapDataDialog_QueryWithSelectOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Query with variant ähnelt.
        /// </summary>
        public static string EditSapDataDialog_QueryWithVariant {
            get {
                return ResourceManager.GetString("EditSapDataDialog_QueryWithVariant", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Simple table access ähnelt.
        /// </summary>
        public static string EditSapDataDialog_SimpleTableAccess {
            get {
                return ResourceManager.GetString("EditSapDataDialog_SimpleTableAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Simple table access with column selection ähnelt.
        /// </summary>
        public static string EditSapDataDialog_SimpleTableAccessWithColumnSelection {
            get {
                return ResourceManager.GetString("EditSapDataDialog_SimpleTableAccessWithColumnSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Simple table access with WHERE-clause ähnelt.
        /// </summary>
        public static string EditSapDataDialog_SimpleTableAccessWithWHEREClause {
            get {
                return ResourceManager.GetString("EditSapDataDialog_SimpleTableAccessWithWHEREClause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Table access with many columns. You may want to use the option &apos;column selection&apos; for this. ähnelt.
        /// </summary>
        public static string EditSapDataDialog_TableAccessWithManyColumns_MoreInfoOnHelp_obdenix_com_ {
            get {
                return ResourceManager.GetString("EditSapDataDialog_TableAccessWithManyColumns_MoreInfoOnHelp_obdenix_com_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The connection information for this data source could not be loaded. ähnelt.
        /// </summary>
        public static string EditSapDataDialog_TheConnectionInformationForThisDataSourceCouldNotBeLoaded_ {
            get {
                return ResourceManager.GetString("EditSapDataDialog_TheConnectionInformationForThisDataSourceCouldNotBeLoaded_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die To use the &apos;Direct RFC&apos;, provide an XQL-statement. ähnelt.
        /// </summary>
        public static string EditSapDataDialog_ToUseTheDirectRFC_ProvideAnXQLStatement_ {
            get {
                return ResourceManager.GetString("EditSapDataDialog_ToUseTheDirectRFC_ProvideAnXQLStatement_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown access type: {0}. ähnelt.
        /// </summary>
        public static string EditSapDataDialog_UnknownAccessType_0_ {
            get {
                return ResourceManager.GetString("EditSapDataDialog_UnknownAccessType_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die XQL-statement ähnelt.
        /// </summary>
        public static string EditSapDataDialog_XQLStatement {
            get {
                return ResourceManager.GetString("EditSapDataDialog_XQLStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit screen resolution ähnelt.
        /// </summary>
        public static string EditScreenSizeDialog_EditScreenResolution {
            get {
                return ResourceManager.GetString("EditScreenSizeDialog_EditScreenResolution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die If you change the current screen size to a smaller size than the actual project, the screen area forms will be cut off. Use screens as background images to preview the area of the display that will still be visible after changing the resolution. You can find the screens in the assets. ähnelt.
        /// </summary>
        public static string EditScreenSizeDialog_IfYouChangeTheCurrentScreenSizeToASmallerSizeThanM {
            get {
                return ResourceManager.GetString("EditScreenSizeDialog_IfYouChangeTheCurrentScreenSizeToASmallerSizeThanM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Important! ähnelt.
        /// </summary>
        public static string EditScreenSizeDialog_Important {
            get {
                return ResourceManager.GetString("EditScreenSizeDialog_Important", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die   Portrait mode ähnelt.
        /// </summary>
        public static string EditScreenSizeDialog_PortraitMode {
            get {
                return ResourceManager.GetString("EditScreenSizeDialog_PortraitMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Width x Height ähnelt.
        /// </summary>
        public static string EditScreenSizeDialog_WidthXHeight {
            get {
                return ResourceManager.GetString("EditScreenSizeDialog_WidthXHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Height is missing. ähnelt.
        /// </summary>
        public static string EditScreenSizeDialogViewModel_HeightIsMissing_ {
            get {
                return ResourceManager.GetString("EditScreenSizeDialogViewModel_HeightIsMissing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Height must be a valid value (greater than or equal to 0). ähnelt.
        /// </summary>
        public static string EditScreenSizeDialogViewModel_HeightMustBeValidValue_greaterThanOrEqual_0_ {
            get {
                return ResourceManager.GetString("EditScreenSizeDialogViewModel_HeightMustBeValidValue_greaterThanOrEqual_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Width is missing. ähnelt.
        /// </summary>
        public static string EditScreenSizeDialogViewModel_WidthIsMissing_ {
            get {
                return ResourceManager.GetString("EditScreenSizeDialogViewModel_WidthIsMissing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Width must be a valid value (greater than or equal to 0). ähnelt.
        /// </summary>
        public static string EditScreenSizeDialogViewModel_WidthMustBeValidValue_greaterThanOrEqual_0_ {
            get {
                return ResourceManager.GetString("EditScreenSizeDialogViewModel_WidthMustBeValidValue_greaterThanOrEqual_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add breakpoint ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_AddBreakpoint {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_AddBreakpoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Check blocks ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_CheckBlocks {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_CheckBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Close all tabs ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_CloseAllTabs {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_CloseAllTabs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Close other tabs ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_CloseOtherTabs {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_CloseOtherTabs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Close tab ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_CloseTab {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_CloseTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Comment out selected lines. ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_CommentOutSelectedLines_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_CommentOutSelectedLines_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Do you really want to delete the {0} script? ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_DoYouReallyWantToDeleteThe_0_Script_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_DoYouReallyWantToDeleteThe_0_Script_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Do you really want to switch to block mode? All your code will be deleted. ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_DoYouReallyWantToSwitchToBlockMode_AllYourCodeWillBeDeleted_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_DoYouReallyWantToSwitchToBlockMode_AllYourCodeWillBeDeleted_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Do you really want to switch to script mode? You will not be able to switch to blocks mode anymore! ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_DoYouReallyWantToSwitchToScriptMode_YouWillNotBeAbleToSwitch {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_DoYouReallyWantToSwitchToScriptMode_YouWillNotBeAbleToSwitch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Endless ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_Endless {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_Endless", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Error list ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_ErrorList {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_ErrorList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Execute only if data changed ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_ExecuteOnlyIfDataChanged {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_ExecuteOnlyIfDataChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Execute this script only if data changed and not for every reload of the data (pulse). If not checked, also completely recurring w/o amendments queries are updated. ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_ExecuteThisScriptOnlyIfDataChangedAndNotForEveryReloadOfTheD {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_ExecuteThisScriptOnlyIfDataChangedAndNotForEveryReloadOfTheD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Hide script ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_HideScript {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_HideScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Interval is not valid. Must be at least 100ms. ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_IntervalIsNotValidAndMustBeAtLeast100ms_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_IntervalIsNotValidAndMustBeAtLeast100ms_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Jump to next breakpoint ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_JumpToNextBreakpoint {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_JumpToNextBreakpoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Magic takes a while ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_MagicTakesAWhile {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_MagicTakesAWhile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Manual ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_Manual {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_Manual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No control mock type defined for event{0} ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_NoControlMockTypeDefinedForEvent_0_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_NoControlMockTypeDefinedForEvent_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No control model instance defined for event {0} ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_NoControlModelInstanceDefinedForEvent_0_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_NoControlModelInstanceDefinedForEvent_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No mock handler instance available for event{0} ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_NoMockHandlerInstanceAvailableForEvent_0_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_NoMockHandlerInstanceAvailableForEvent_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No mock instance created for event {0} ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_NoMockInstanceCreatedForEvent_0_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_NoMockInstanceCreatedForEvent_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Once ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_Once {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_Once", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die On Schedule ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_OnSchedule {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_OnSchedule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save &amp; Close ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_Save_Close {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_Save_Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Script data model is not supported for validation. ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_ScriptDataModelIsNotSupportedForValidation_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_ScriptDataModelIsNotSupportedForValidation_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Search ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_Search {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_Search", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show script ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_ShowScript {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_ShowScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start debugging the script with preview ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_StartDebuggingScriptWithPreview {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_StartDebuggingScriptWithPreview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Step into function call ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_StepIntoFunctionCall {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_StepIntoFunctionCall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Step over function call ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_StepOverFunctionCall {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_StepOverFunctionCall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stop debugging the script ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_StopDebuggingScript {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_StopDebuggingScript", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The blocks are all valid. ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_TheBlocksAreAllValid_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_TheBlocksAreAllValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die There are no settings for this type of script. ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_ThereAreNoSettingsForThisTypeOfScript_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_ThereAreNoSettingsForThisTypeOfScript_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The script &apos;{0}&apos; is not valid: Message: {1}- {2}. ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_TheScriptIsNotValid_0_Message_1_2_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_TheScriptIsNotValid_0_Message_1_2_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Uncomment the selected lines ähnelt.
        /// </summary>
        public static string EditScriptDataUserControl_UncommentTheSelectedLines_ {
            get {
                return ResourceManager.GetString("EditScriptDataUserControl_UncommentTheSelectedLines_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Define custom colors ähnelt.
        /// </summary>
        public static string EditSfChartCustomColorsDialog_DefineCustomColors {
            get {
                return ResourceManager.GetString("EditSfChartCustomColorsDialog_DefineCustomColors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit colors ähnelt.
        /// </summary>
        public static string EditSfChartCustomColorsDialog_EditColors {
            get {
                return ResourceManager.GetString("EditSfChartCustomColorsDialog_EditColors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add first series ähnelt.
        /// </summary>
        public static string EditSfChartSeriesDialog_AddFirstSeries {
            get {
                return ResourceManager.GetString("EditSfChartSeriesDialog_AddFirstSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add series ähnelt.
        /// </summary>
        public static string EditSfChartSeriesDialog_AddSeries {
            get {
                return ResourceManager.GetString("EditSfChartSeriesDialog_AddSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Create different diagrams as series. With several series, some diagram types do not lead to the desired result, e. g. area chart. If you need a different diagram type than the current one (line), create several diagrams and design them independently ähnelt.
        /// </summary>
        public static string EditSfChartSeriesDialog_CreateDifferentDiagramsAsSeries_WithSeveralSeries_SomeDiagra {
            get {
                return ResourceManager.GetString("EditSfChartSeriesDialog_CreateDifferentDiagramsAsSeries_WithSeveralSeries_SomeDiagra", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit chart series ähnelt.
        /// </summary>
        public static string EditSfChartSeriesDialog_EditChartSeries {
            get {
                return ResourceManager.GetString("EditSfChartSeriesDialog_EditChartSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die First add at least one series to the list. ähnelt.
        /// </summary>
        public static string EditSfChartSeriesDialog_FirstAddAtLeastOneSeriesToTheList_ {
            get {
                return ResourceManager.GetString("EditSfChartSeriesDialog_FirstAddAtLeastOneSeriesToTheList_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Pasted chart series is not compatible. ähnelt.
        /// </summary>
        public static string EditSfChartSeriesDialog_PastedChartSeriesIsNotCompatible {
            get {
                return ResourceManager.GetString("EditSfChartSeriesDialog_PastedChartSeriesIsNotCompatible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Paste series ähnelt.
        /// </summary>
        public static string EditSfChartSeriesDialog_PasteSeries {
            get {
                return ResourceManager.GetString("EditSfChartSeriesDialog_PasteSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to read chart series element from clipboard. ähnelt.
        /// </summary>
        public static string EditSfChartSeriesDialog_UnableToReadChartSeriesElementFromClipboard_ {
            get {
                return ResourceManager.GetString("EditSfChartSeriesDialog_UnableToReadChartSeriesElementFromClipboard_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add chart stripline ähnelt.
        /// </summary>
        public static string EditSfChartStripLinesDialog_AddChartStripline {
            get {
                return ResourceManager.GetString("EditSfChartStripLinesDialog_AddChartStripline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die {0} ähnelt.
        /// </summary>
        public static string EditSfChartStripLinesDialog_AddNewStriplineText {
            get {
                return ResourceManager.GetString("EditSfChartStripLinesDialog_AddNewStriplineText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit chart striplines ähnelt.
        /// </summary>
        public static string EditSfChartStripLinesDialog_EditChartStriplines {
            get {
                return ResourceManager.GetString("EditSfChartStripLinesDialog_EditChartStriplines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please first add at least one stripline to the list. ähnelt.
        /// </summary>
        public static string EditSfChartStripLinesDialog_PleaseFirstAddAtLeastOneStriplineToTheList_ {
            get {
                return ResourceManager.GetString("EditSfChartStripLinesDialog_PleaseFirstAddAtLeastOneStriplineToTheList_", resourceCulture);
            }
        }
    }
}
