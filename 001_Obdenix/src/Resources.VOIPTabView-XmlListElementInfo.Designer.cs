namespace Obdenix {
    public partial class Resources {
        
        public static string VOIPTabView_VOIPProvider {
            get {
                return ResourceManager.GetString("VOIPTabView_VOIPProvider", resourceCulture);
            }
        }
        
        public static string WebpageElementInfoHelper_LoadTablesListFirst_ {
            get {
                return ResourceManager.GetString("WebpageElementInfoHelper_LoadTablesListFirst_", resourceCulture);
            }
        }
        
        public static string WebViewAuthenticationPropertyEditor_AuthenticationFaulty {
            get {
                return ResourceManager.GetString("WebViewAuthenticationPropertyEditor_AuthenticationFaulty", resourceCulture);
            }
        }
        
        public static string WebViewAuthenticationType_BasicAuthentication {
            get {
                return ResourceManager.GetString("WebViewAuthenticationType_BasicAuthentication", resourceCulture);
            }
        }
        
        public static string WebViewAuthenticationType_JavaScriptAuthentication {
            get {
                return ResourceManager.GetString("WebViewAuthenticationType_JavaScriptAuthentication", resourceCulture);
            }
        }
        
        public static string WebViewAuthenticationType_WindowsAuthentication {
            get {
                return ResourceManager.GetString("WebViewAuthenticationType_WindowsAuthentication", resourceCulture);
            }
        }
        
        public static string WebViewInfo_FullPower {
            get {
                return ResourceManager.GetString("WebViewInfo_FullPower", resourceCulture);
            }
        }
        
        public static string WebViewInfo_FullPower_Description {
            get {
                return ResourceManager.GetString("WebViewInfo_FullPower_Description", resourceCulture);
            }
        }
        
        public static string WebViewInfo_SourcePropertyMustBeDefinedForWebView_ {
            get {
                return ResourceManager.GetString("WebViewInfo_SourcePropertyMustBeDefinedForWebView_", resourceCulture);
            }
        }
        
        public static string WebViewInfo_ViewType {
            get {
                return ResourceManager.GetString("WebViewInfo_ViewType", resourceCulture);
            }
        }
        
        public static string WebViewJavaScriptInjectionDialog_TheScriptIsExecutedAfterTheAuthentication_AdditionallyTheScr {
            get {
                return ResourceManager.GetString("WebViewJavaScriptInjectionDialog_TheScriptIsExecutedAfterTheAuthentication_AdditionallyTheScr", resourceCulture);
            }
        }
        
        public static string WebViewJavaScriptInjectionDialog_Tip {
            get {
                return ResourceManager.GetString("WebViewJavaScriptInjectionDialog_Tip", resourceCulture);
            }
        }
        
        public static string WebViewJavaScriptInjectionPropertyEditor_NoScriptInjected {
            get {
                return ResourceManager.GetString("WebViewJavaScriptInjectionPropertyEditor_NoScriptInjected", resourceCulture);
            }
        }
        
        public static string WebViewJavaScriptInjectionPropertyEditor_ScriptInjected {
            get {
                return ResourceManager.GetString("WebViewJavaScriptInjectionPropertyEditor_ScriptInjected", resourceCulture);
            }
        }
        
        public static string WifiDialog_Searching_ {
            get {
                return ResourceManager.GetString("WifiDialog_Searching_", resourceCulture);
            }
        }
        
        public static string WifiDialog_SomethingFailed_PleaseCheckAWIFIAdapterIsConnectedAndYourBox {
            get {
                return ResourceManager.GetString("WifiDialog_SomethingFailed_PleaseCheckAWIFIAdapterIsConnectedAndYourBox", resourceCulture);
            }
        }
        
        public static string WifiDialog_WIFI {
            get {
                return ResourceManager.GetString("WifiDialog_WIFI", resourceCulture);
            }
        }
        
        public static string WifiDialog_WPS {
            get {
                return ResourceManager.GetString("WifiDialog_WPS", resourceCulture);
            }
        }
        
        public static string Workspace_AddComment {
            get {
                return ResourceManager.GetString("Workspace_AddComment", resourceCulture);
            }
        }
        
        public static string Workspace_CleanUpBlocks {
            get {
                return ResourceManager.GetString("Workspace_CleanUpBlocks", resourceCulture);
            }
        }
        
        public static string Workspace_CollapseBlocks {
            get {
                return ResourceManager.GetString("Workspace_CollapseBlocks", resourceCulture);
            }
        }
        
        public static string Workspace_CopyAllBlocks {
            get {
                return ResourceManager.GetString("Workspace_CopyAllBlocks", resourceCulture);
            }
        }
        
        public static string Workspace_Delete_0_Blocks {
            get {
                return ResourceManager.GetString("Workspace_Delete_0_Blocks", resourceCulture);
            }
        }
        
        public static string Workspace_DeleteBlocks {
            get {
                return ResourceManager.GetString("Workspace_DeleteBlocks", resourceCulture);
            }
        }
        
        public static string Workspace_ExpandBlocks {
            get {
                return ResourceManager.GetString("Workspace_ExpandBlocks", resourceCulture);
            }
        }
        
        public static string Workspace_SwitchColours {
            get {
                return ResourceManager.GetString("Workspace_SwitchColours", resourceCulture);
            }
        }
        
        public static string Workspace_SwitchColours_S_0_V_1_ {
            get {
                return ResourceManager.GetString("Workspace_SwitchColours_S_0_V_1_", resourceCulture);
            }
        }
        
        public static string X509CertificateHelper_TheFilename_0_DoesNotContainAnyOfTheExpectedCertificateTypes {
            get {
                return ResourceManager.GetString("X509CertificateHelper_TheFilename_0_DoesNotContainAnyOfTheExpectedCertificateTypes", resourceCulture);
            }
        }
        
        public static string X509CertificateHelper_TheFilenameOfTheCertificateIsEmpty {
            get {
                return ResourceManager.GetString("X509CertificateHelper_TheFilenameOfTheCertificateIsEmpty", resourceCulture);
            }
        }
        
        public static string XmlDataHelper_UnableToReadAndProcessXMLData_ {
            get {
                return ResourceManager.GetString("XmlDataHelper_UnableToReadAndProcessXMLData_", resourceCulture);
            }
        }
        
        public static string XmlElementInfoHelper_XMLIsInValid_ {
            get {
                return ResourceManager.GetString("XmlElementInfoHelper_XMLIsInValid_", resourceCulture);
            }
        }
        
        public static string XmlElementInfoHelper_XMLPathIsNotValid_ {
            get {
                return ResourceManager.GetString("XmlElementInfoHelper_XMLPathIsNotValid_", resourceCulture);
            }
        }
        
        public static string XmlListElementInfo_ElementNameMustBeDefinedForXMLList_ {
            get {
                return ResourceManager.GetString("XmlListElementInfo_ElementNameMustBeDefinedForXMLList_", resourceCulture);
            }
        }
    }
}
