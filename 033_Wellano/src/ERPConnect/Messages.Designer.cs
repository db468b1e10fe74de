namespace ERPConnect {
    /// <summary>
    ///   Strongly-typed and parameterized string resources.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ERPConnect.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string _0_isnotavalidTID {
            get {
                return ResourceManager.GetString("_0_isnotavalidTID", resourceCulture);
            }
        }
        
        internal static string Badauthentication {
            get {
                return ResourceManager.GetString("Badauthentication", resourceCulture);
            }
        }
        
        internal static string Cannotconvert_0_toaninternalRFCtype {
            get {
                return ResourceManager.GetString("Cannotconvert_0_toaninternalRFCtype", resourceCulture);
            }
        }
        
        internal static string CannotconvertRFCtype_0_toascalarsystemtype {
            get {
                return ResourceManager.GetString("CannotconvertRFCtype_0_toascalarsystemtype", resourceCulture);
            }
        }
        
        internal static string Cantaddthisstructurebecausethecolumnshavetobethesame {
            get {
                return ResourceManager.GetString("Cantaddthisstructurebecausethecolumnshavetobethesame", resourceCulture);
            }
        }
        
        internal static string CantinitializesastructurewithzerolengthPleasecheck {
            get {
                return ResourceManager.GetString("CantinitializesastructurewithzerolengthPleasecheck", resourceCulture);
            }
        }
        
        internal static string Cantretrievestructureinfoforascalarparameter {
            get {
                return ResourceManager.GetString("Cantretrievestructureinfoforascalarparameter", resourceCulture);
            }
        }
        
        internal static string ConnectionIsNotValid {
            get {
                return ResourceManager.GetString("ConnectionIsNotValid", resourceCulture);
            }
        }
        
        internal static string Couldnotcreatenewinternaltable {
            get {
                return ResourceManager.GetString("Couldnotcreatenewinternaltable", resourceCulture);
            }
        }
        
        internal static string CouldnotfindElement_0 {
            get {
                return ResourceManager.GetString("CouldnotfindElement_0", resourceCulture);
            }
        }
        
        internal static string Couldnotfindstructurenodefortable_0 {
            get {
                return ResourceManager.GetString("Couldnotfindstructurenodefortable_0", resourceCulture);
            }
        }
        
        internal static string Couldnotlocatecontrolrecord {
            get {
                return ResourceManager.GetString("Couldnotlocatecontrolrecord", resourceCulture);
            }
        }
        
        internal static string Donotuseprimaykeypackagingwithoutacustomfunctionmodule {
            get {
                return ResourceManager.GetString("Donotuseprimaykeypackagingwithoutacustomfunctionmodule", resourceCulture);
            }
        }
        
        internal static string ErrorduringconnecttoSAPgateway {
            get {
                return ResourceManager.GetString("ErrorduringconnecttoSAPgateway", resourceCulture);
            }
        }
        
        internal static string ErrorduringdispatchofincomingfunctionLastreturn_0 {
            get {
                return ResourceManager.GetString("ErrorduringdispatchofincomingfunctionLastreturn_0", resourceCulture);
            }
        }
        
        internal static string Errorduringinstallationoffunction {
            get {
                return ResourceManager.GetString("Errorduringinstallationoffunction", resourceCulture);
            }
        }
        
        internal static string ErrorduringSAPmemoryallocation {
            get {
                return ResourceManager.GetString("ErrorduringSAPmemoryallocation", resourceCulture);
            }
        }
        
        internal static string ErrorwhilereadingHierarchies {
            get {
                return ResourceManager.GetString("ErrorwhilereadingHierarchies", resourceCulture);
            }
        }
        
        internal static string ErrorwhilereadingMembers {
            get {
                return ResourceManager.GetString("ErrorwhilereadingMembers", resourceCulture);
            }
        }
        
        internal static string ErrorwhileretrievinginformationaboutRFCconnection {
            get {
                return ResourceManager.GetString("ErrorwhileretrievinginformationaboutRFCconnection", resourceCulture);
            }
        }
        
        internal static string Errorwhiletryingtoclose {
            get {
                return ResourceManager.GetString("Errorwhiletryingtoclose", resourceCulture);
            }
        }
        
        internal static string Executionfailed {
            get {
                return ResourceManager.GetString("Executionfailed", resourceCulture);
            }
        }
        
        internal static string InstallLibrfc32WOW64 {
            get {
                return ResourceManager.GetString("InstallLibrfc32WOW64", resourceCulture);
            }
        }
        
        internal static string InstallLibrfc32x64 {
            get {
                return ResourceManager.GetString("InstallLibrfc32x64", resourceCulture);
            }
        }
        
        internal static string InstallLibrfc32x86 {
            get {
                return ResourceManager.GetString("InstallLibrfc32x86", resourceCulture);
            }
        }
        
        internal static string InstallNetWeaverLibariesx86 {
            get {
                return ResourceManager.GetString("InstallNetWeaverLibariesx86", resourceCulture);
            }
        }
        
        internal static string InstallNetWeaverLibrariesWOW64 {
            get {
                return ResourceManager.GetString("InstallNetWeaverLibrariesWOW64", resourceCulture);
            }
        }

        internal static string InstallNetWeaverLibrariesx64 {
            get {
                return ResourceManager.GetString("InstallNetWeaverLibrariesx64", resourceCulture);
            }
        }
        
        internal static string InternalFunction_0_returned_1 {
            get {
                return ResourceManager.GetString("InternalFunction_0_returned_1", resourceCulture);
            }
        }
        
        internal static string ItGetLinereturned0 {
            get {
                return ResourceManager.GetString("ItGetLinereturned0", resourceCulture);
            }
        }
        
        internal static string Messagecouldnotbefound {
            get {
                return ResourceManager.GetString("Messagecouldnotbefound", resourceCulture);
            }
        }
        
        internal static string Methodisnotimplemented {
            get {
                return ResourceManager.GetString("Methodisnotimplemented", resourceCulture);
            }
        }
        
        internal static string NoChangingsnodefound {
            get {
                return ResourceManager.GetString("NoChangingsnodefound", resourceCulture);
            }
        }
        
        internal static string Nocolumnsdefined {
            get {
                return ResourceManager.GetString("Nocolumnsdefined", resourceCulture);
            }
        }
        
        internal static string NoConnectionAssigned {
            get {
                return ResourceManager.GetString("NoConnectionAssigned", resourceCulture);
            }
        }
        
        internal static string NoCubepropertyassigned {
            get {
                return ResourceManager.GetString("NoCubepropertyassigned", resourceCulture);
            }
        }
        
        internal static string NoCubepropertyassignedtoDimensionclass {
            get {
                return ResourceManager.GetString("NoCubepropertyassignedtoDimensionclass", resourceCulture);
            }
        }
        
        internal static string NoCubepropertyassignedtoVariableclass {
            get {
                return ResourceManager.GetString("NoCubepropertyassignedtoVariableclass", resourceCulture);
            }
        }
        
        internal static string Nodatacouldbeselected {
            get {
                return ResourceManager.GetString("Nodatacouldbeselected", resourceCulture);
            }
        }
        
        internal static string NoDimensionsnodefound {
            get {
                return ResourceManager.GetString("NoDimensionsnodefound", resourceCulture);
            }
        }
        
        internal static string NoExportsnodefound {
            get {
                return ResourceManager.GetString("NoExportsnodefound", resourceCulture);
            }
        }
        
        internal static string NoIdocnumbergiven {
            get {
                return ResourceManager.GetString("NoIdocnumbergiven", resourceCulture);
            }
        }
        
        internal static string NoImportsnodefound {
            get {
                return ResourceManager.GetString("NoImportsnodefound", resourceCulture);
            }
        }
        
        internal static string NoMeasuresnodefound {
            get {
                return ResourceManager.GetString("NoMeasuresnodefound", resourceCulture);
            }
        }
        
        internal static string Nonodesfound {
            get {
                return ResourceManager.GetString("Nonodesfound", resourceCulture);
            }
        }
        
        internal static string NoRfcFunctionnodefound {
            get {
                return ResourceManager.GetString("NoRfcFunctionnodefound", resourceCulture);
            }
        }
        
        internal static string Nosegmentsfound {
            get {
                return ResourceManager.GetString("Nosegmentsfound", resourceCulture);
            }
        }
        
        internal static string Noselecteddimensionsfound {
            get {
                return ResourceManager.GetString("Noselecteddimensionsfound", resourceCulture);
            }
        }
        
        internal static string NoSSOwithSOAP {
            get {
                return ResourceManager.GetString("NoSSOwithSOAP", resourceCulture);
            }
        }
        
        internal static string NoTablesnodefound {
            get {
                return ResourceManager.GetString("NoTablesnodefound", resourceCulture);
            }
        }
        
        internal static string Notallofthelogonpropertiesaresetcorrectly {
            get {
                return ResourceManager.GetString("Notallofthelogonpropertiesaresetcorrectly", resourceCulture);
            }
        }
        
        internal static string Notifycouldnotbereceived {
            get {
                return ResourceManager.GetString("Notifycouldnotbereceived", resourceCulture);
            }
        }
        
        internal static string NoVariablesnodefound {
            get {
                return ResourceManager.GetString("NoVariablesnodefound", resourceCulture);
            }
        }
        
        internal static string Novariantorvariantinvalid {
            get {
                return ResourceManager.GetString("Novariantorvariantinvalid", resourceCulture);
            }
        }
        
        internal static string ParamClass_0_notallowedinthiscontext {
            get {
                return ResourceManager.GetString("ParamClass_0_notallowedinthiscontext", resourceCulture);
            }
        }
        
        internal static string PleasedefineaselectionorusetheMaxRowsproperty {
            get {
                return ResourceManager.GetString("PleasedefineaselectionorusetheMaxRowsproperty", resourceCulture);
            }
        }
        
        internal static string Pleasedonotassignavalueoftype_0_toaRFCparameteroftype_1 {
            get {
                return ResourceManager.GetString("Pleasedonotassignavalueoftype_0_toaRFCparameteroftype_1", resourceCulture);
            }
        }
        
        internal static string PleasedonotuseaconnectionstringwhileClientProtocolissettoHttpSoap {
            get {
                return ResourceManager.GetString("PleasedonotuseaconnectionstringwhileClientProtocolissettoHttpSoap", resourceCulture);
            }
        }
        
        internal static string PleasemakesurethatthefieldsUserGroupandNamearefilledcorrectly {
            get {
                return ResourceManager.GetString("PleasemakesurethatthefieldsUserGroupandNamearefilledcorrectly", resourceCulture);
            }
        }
        
        internal static string Querydoesnotexists {
            get {
                return ResourceManager.GetString("Querydoesnotexists", resourceCulture);
            }
        }
        
        internal static string Querylocked {
            get {
                return ResourceManager.GetString("Querylocked", resourceCulture);
            }
        }
        
        internal static string Querymusthaveavariant {
            get {
                return ResourceManager.GetString("Querymusthaveavariant", resourceCulture);
            }
        }
        
        internal static string RFCServerobjectcouldnotberegisteredCheckyournetworkconfiguration {
            get {
                return ResourceManager.GetString("RFCServerobjectcouldnotberegisteredCheckyournetworkconfiguration", resourceCulture);
            }
        }
        
        internal static string Segment_0_notvalidforthisIdoc {
            get {
                return ResourceManager.GetString("Segment_0_notvalidforthisIdoc", resourceCulture);
            }
        }
        
        internal static string Serveralreadyrunning {
            get {
                return ResourceManager.GetString("Serveralreadyrunning", resourceCulture);
            }
        }
        
        internal static string Serverisnotrunning {
            get {
                return ResourceManager.GetString("Serverisnotrunning", resourceCulture);
            }
        }
        
        internal static string SorryDebuggingisnotsupoortedwhenusingtheSOAPprotocol {
            get {
                return ResourceManager.GetString("SorryDebuggingisnotsupoortedwhenusingtheSOAPprotocol", resourceCulture);
            }
        }
        
        internal static string SQLtoolong {
            get {
                return ResourceManager.GetString("SQLtoolong", resourceCulture);
            }
        }
        
        internal static string Systemfailureduringcall {
            get {
                return ResourceManager.GetString("Systemfailureduringcall", resourceCulture);
            }
        }
        
        internal static string Systemfailureduringcall2 {
            get {
                return ResourceManager.GetString("Systemfailureduringcall2", resourceCulture);
            }
        }
        
        internal static string Tablehaswidth0 {
            get {
                return ResourceManager.GetString("Tablehaswidth0", resourceCulture);
            }
        }
        
        internal static string TheIdocdatabufferswidthis1000bytes {
            get {
                return ResourceManager.GetString("TheIdocdatabufferswidthis1000bytes", resourceCulture);
            }
        }
        
        internal static string Theselectionparameter_0_isobligatoryandthereisnovalueprovided {
            get {
                return ResourceManager.GetString("Theselectionparameter_0_isobligatoryandthereisnovalueprovided", resourceCulture);
            }
        }
        
        internal static string Thisisnotavalidschemafile {
            get {
                return ResourceManager.GetString("Thisisnotavalidschemafile", resourceCulture);
            }
        }
        
        internal static string TimeoutwhilewaitingforRequest {
            get {
                return ResourceManager.GetString("TimeoutwhilewaitingforRequest", resourceCulture);
            }
        }
        
        internal static string Type_0_isnotallowedinConvertsStringToRawBytes {
            get {
                return ResourceManager.GetString("Type_0_isnotallowedinConvertsStringToRawBytes", resourceCulture);
            }
        }
        
        internal static string Type_0_notsupportedinthiscontext {
            get {
                return ResourceManager.GetString("Type_0_notsupportedinthiscontext", resourceCulture);
            }
        }
        
        internal static string Typenotsupportedinthiscontext {
            get {
                return ResourceManager.GetString("Typenotsupportedinthiscontext", resourceCulture);
            }
        }
        
        internal static string UnabletoallocateParamSpace {
            get {
                return ResourceManager.GetString("UnabletoallocateParamSpace", resourceCulture);
            }
        }
        
        internal static string UnabletoallocateSpaceforTable_0_Line_1 {
            get {
                return ResourceManager.GetString("UnabletoallocateSpaceforTable_0_Line_1", resourceCulture);
            }
        }
        
        internal static string UnabletoconfirmTID {
            get {
                return ResourceManager.GetString("UnabletoconfirmTID", resourceCulture);
            }
        }
        
        internal static string Unabletoconvert_0 {
            get {
                return ResourceManager.GetString("Unabletoconvert_0", resourceCulture);
            }
        }
        
        internal static string Unabletoconvertvalue_0_todecimal {
            get {
                return ResourceManager.GetString("Unabletoconvertvalue_0_todecimal", resourceCulture);
            }
        }
        
        internal static string UnabletodetectRequestType {
            get {
                return ResourceManager.GetString("UnabletodetectRequestType", resourceCulture);
            }
        }
        
        internal static string Unabletofindmethod_0_atObjectType_1 {
            get {
                return ResourceManager.GetString("Unabletofindmethod_0_atObjectType_1", resourceCulture);
            }
        }
        
        internal static string UnabletoobtainaSSOticket {
            get {
                return ResourceManager.GetString("UnabletoobtainaSSOticket", resourceCulture);
            }
        }
        
        internal static string UnabletoobtainTID {
            get {
                return ResourceManager.GetString("UnabletoobtainTID", resourceCulture);
            }
        }
        
        internal static string Unabletoopenconnectionto_0 {
            get {
                return ResourceManager.GetString("Unabletoopenconnectionto_0", resourceCulture);
            }
        }
        
        internal static string UnabletostartRequest {
            get {
                return ResourceManager.GetString("UnabletostartRequest", resourceCulture);
            }
        }
        
        internal static string Usergroupdoesnotexist {
            get {
                return ResourceManager.GetString("Usergroupdoesnotexist", resourceCulture);
            }
        }
    }
}
