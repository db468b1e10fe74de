namespace Obdenix {
    using System;
    
    
    public partial class Resources_en_US {
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Inactive ähnelt.
        /// </summary>
        public static string ToggleSwitchInfo_TextInactive {
            get {
                return ResourceManager.GetString("ToggleSwitchInfo_TextInactive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Twitter &amp; Instagram-Preview ähnelt.
        /// </summary>
        public static string TwitterInstagramPreviewDialog_Twitter_InstagramPreview {
            get {
                return ResourceManager.GetString("TwitterInstagramPreviewDialog_Twitter_InstagramPreview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Username or Hashtag or Query must be defined for Twitter-List! ähnelt.
        /// </summary>
        public static string TwitterListElementInfo_UsernameOrHashtagOrQueryMustBeDefinedForTwitterList_ {
            get {
                return ResourceManager.GetString("TwitterListElementInfo_UsernameOrHashtagOrQueryMustBeDefinedForTwitterList_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Copied (Control group {0} in hierarchy) ähnelt.
        /// </summary>
        public static string UndoManager_CopiedControlGroupInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_CopiedControlGroupInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Framed (Control group {0} in hierarchy) ähnelt.
        /// </summary>
        public static string UndoManager_FramedControlGroupInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_FramedControlGroupInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Grouped (Control group {0} in hierarchy) ähnelt.
        /// </summary>
        public static string UndoManager_GroupedControlGroupInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_GroupedControlGroupInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Grouped (Control {0} in hierarchy) ähnelt.
        /// </summary>
        public static string UndoManager_GroupedControlInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_GroupedControlInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Grouped (controls or groups {0}) in hierarchy ähnelt.
        /// </summary>
        public static string UndoManager_GroupedControlsOrGroupsInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_GroupedControlsOrGroupsInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Outside screen (limit {0}) ähnelt.
        /// </summary>
        public static string UndoManager_OnScreen_0 {
            get {
                return ResourceManager.GetString("UndoManager_OnScreen_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rearranged (Control group {0} in hierarchy) ähnelt.
        /// </summary>
        public static string UndoManager_RearrangedControlGroupInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_RearrangedControlGroupInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rearranged (Control {0} in hierarchy) ähnelt.
        /// </summary>
        public static string UndoManager_RearrangedControlInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_RearrangedControlInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rearranged (multiple controls or groups {0}) in hierarchy ähnelt.
        /// </summary>
        public static string UndoManager_RearrangedMultipleControlsOrGroupsInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_RearrangedMultipleControlsOrGroupsInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Deleted (Control {0}) ähnelt.
        /// </summary>
        public static string UndoManager_RemovedControl_0 {
            get {
                return ResourceManager.GetString("UndoManager_RemovedControl_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Deleted (multiple controls {0}) ähnelt.
        /// </summary>
        public static string UndoManager_RemovedMultipleControl_0 {
            get {
                return ResourceManager.GetString("UndoManager_RemovedMultipleControl_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ungrouped (Control group {0} in hierarchy) ähnelt.
        /// </summary>
        public static string UndoManager_UngroupedControlGroupInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_UngroupedControlGroupInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Find unused Data Elements ähnelt.
        /// </summary>
        public static string UnusedDataElementsDialog_Title {
            get {
                return ResourceManager.GetString("UnusedDataElementsDialog_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Find unused Data Sources ähnelt.
        /// </summary>
        public static string UnusedDataElementsDialog_Title_DataSources {
            get {
                return ResourceManager.GetString("UnusedDataElementsDialog_Title_DataSources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Find unused Variables ähnelt.
        /// </summary>
        public static string UnusedDataElementsDialog_Title_Variables {
            get {
                return ResourceManager.GetString("UnusedDataElementsDialog_Title_Variables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Uri is not valid for {0}. ähnelt.
        /// </summary>
        public static string UriBasedReloadableListElementInfo_UriIsNotValidFor_0_ {
            get {
                return ResourceManager.GetString("UriBasedReloadableListElementInfo_UriIsNotValidFor_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add web source ähnelt.
        /// </summary>
        public static string UrlResourceFileDialog_AddWebSource {
            get {
                return ResourceManager.GetString("UrlResourceFileDialog_AddWebSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Connection failed. Server responded with: ähnelt.
        /// </summary>
        public static string UrlResourceFileDialog_ConnectionFailed_ServerRespondedWith_ {
            get {
                return ResourceManager.GetString("UrlResourceFileDialog_ConnectionFailed_ServerRespondedWith_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Resource name is not valid! ähnelt.
        /// </summary>
        public static string UrlResourceFileDialog_ResourceNameIsNotValid_ {
            get {
                return ResourceManager.GetString("UrlResourceFileDialog_ResourceNameIsNotValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to play the video. ähnelt.
        /// </summary>
        public static string VideoItem_CouldNotPlayVideo_ {
            get {
                return ResourceManager.GetString("VideoItem_CouldNotPlayVideo_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Video must be defined for Video! ähnelt.
        /// </summary>
        public static string Videolnfo_SourcePropertyMustBeDefinedForVideo_ {
            get {
                return ResourceManager.GetString("Videolnfo_SourcePropertyMustBeDefinedForVideo_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Pause ähnelt.
        /// </summary>
        public static string VideoMock_Pause {
            get {
                return ResourceManager.GetString("VideoMock_Pause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Pauses the video ähnelt.
        /// </summary>
        public static string VideoMock_PausesTheVideo_ {
            get {
                return ResourceManager.GetString("VideoMock_PausesTheVideo_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Starts the video ähnelt.
        /// </summary>
        public static string VideoMock_StartsTheVideo_ {
            get {
                return ResourceManager.GetString("VideoMock_StartsTheVideo_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Check out our YouTube-Channel: ähnelt.
        /// </summary>
        public static string VideosIntroduction_CheckOutYouTubeChannel_ {
            get {
                return ResourceManager.GetString("VideosIntroduction_CheckOutYouTubeChannel_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge mit der Adresse einer Playlist.
        /// </summary>
        public static string VideosIntroduction_Https_www_youtube_com_playlist_list_PLw2o2jZ6sp2U6XHE0gpMqvX {
            get {
                return ResourceManager.GetString("VideosIntroduction_Https_www_youtube_com_playlist_list_PLw2o2jZ6sp2U6XHE0gpMqvX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge mit den Adressen mehrerer Videos.
        /// </summary>
        public static string VideosIntroduction_Https_www_youtube_com_watch_v_UFPcmPQRG_4_https_www_youtube_ {
            get {
                return ResourceManager.GetString("VideosIntroduction_Https_www_youtube_com_watch_v_UFPcmPQRG_4_https_www_youtube_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Here are some introducing ähnelt.
        /// </summary>
        public static string VideosIntroduction_Introduction {
            get {
                return ResourceManager.GetString("VideosIntroduction_Introduction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The element must be contained inside a ViewboxExtensions ähnelt.
        /// </summary>
        public static string ViewboxExtensions_TheElementMustBeContainedInsideAViewboxExtensions {
            get {
                return ResourceManager.GetString("ViewboxExtensions_TheElementMustBeContainedInsideAViewboxExtensions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Load tables list first. ähnelt.
        /// </summary>
        public static string WebpageElementInfoHelper_LoadTablesListFirst_ {
            get {
                return ResourceManager.GetString("WebpageElementInfoHelper_LoadTablesListFirst_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Authentication faulty. ähnelt.
        /// </summary>
        public static string WebViewAuthenticationPropertyEditor_AuthenticationFaulty {
            get {
                return ResourceManager.GetString("WebViewAuthenticationPropertyEditor_AuthenticationFaulty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Basic authentication ähnelt.
        /// </summary>
        public static string WebViewAuthenticationType_BasicAuthentication {
            get {
                return ResourceManager.GetString("WebViewAuthenticationType_BasicAuthentication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die JavaScript authentication ähnelt.
        /// </summary>
        public static string WebViewAuthenticationType_JavaScriptAuthentication {
            get {
                return ResourceManager.GetString("WebViewAuthenticationType_JavaScriptAuthentication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Windows authentication ähnelt.
        /// </summary>
        public static string WebViewAuthenticationType_WindowsAuthentication {
            get {
                return ResourceManager.GetString("WebViewAuthenticationType_WindowsAuthentication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Source property must be defined for WebView! ähnelt.
        /// </summary>
        public static string WebViewInfo_SourcePropertyMustBeDefinedForWebView_ {
            get {
                return ResourceManager.GetString("WebViewInfo_SourcePropertyMustBeDefinedForWebView_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Web view ähnelt.
        /// </summary>
        public static string WebViewInfo_ViewType {
            get {
                return ResourceManager.GetString("WebViewInfo_ViewType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The script is executed after the authentication. Additionally, the script is executed deeply in the DOM of a website possibly with iFrames. ähnelt.
        /// </summary>
        public static string WebViewJavaScriptInjectionDialog_TheScriptIsExecutedAfterTheAuthentication_AdditionallyTheScr {
            get {
                return ResourceManager.GetString("WebViewJavaScriptInjectionDialog_TheScriptIsExecutedAfterTheAuthentication_AdditionallyTheScr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tip ähnelt.
        /// </summary>
        public static string WebViewJavaScriptInjectionDialog_Tip {
            get {
                return ResourceManager.GetString("WebViewJavaScriptInjectionDialog_Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die no JavaScript Authentication has been set up ähnelt.
        /// </summary>
        public static string WebViewJavaScriptInjectionPropertyEditor_NoScriptInjected {
            get {
                return ResourceManager.GetString("WebViewJavaScriptInjectionPropertyEditor_NoScriptInjected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die a JavaScript Authentication has been set up ähnelt.
        /// </summary>
        public static string WebViewJavaScriptInjectionPropertyEditor_ScriptInjected {
            get {
                return ResourceManager.GetString("WebViewJavaScriptInjectionPropertyEditor_ScriptInjected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Searching... ähnelt.
        /// </summary>
        public static string WifiDialog_Searching_ {
            get {
                return ResourceManager.GetString("WifiDialog_Searching_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something failed. Please check, that a WIFI-Adapter is connected and your Box is online and builds up a connection to the cloud ähnelt.
        /// </summary>
        public static string WifiDialog_SomethingFailed_PleaseCheckAWIFIAdapterIsConnectedAndYourBox {
            get {
                return ResourceManager.GetString("WifiDialog_SomethingFailed_PleaseCheckAWIFIAdapterIsConnectedAndYourBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wi-Fi ähnelt.
        /// </summary>
        public static string WifiDialog_WIFI {
            get {
                return ResourceManager.GetString("WifiDialog_WIFI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die WPS ähnelt.
        /// </summary>
        public static string WifiDialog_WPS {
            get {
                return ResourceManager.GetString("WifiDialog_WPS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tidy Up ähnelt.
        /// </summary>
        public static string Workspace_CleanUpBlocks {
            get {
                return ResourceManager.GetString("Workspace_CleanUpBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Hide Contents ähnelt.
        /// </summary>
        public static string Workspace_CollapseBlocks {
            get {
                return ResourceManager.GetString("Workspace_CollapseBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Duplicate ähnelt.
        /// </summary>
        public static string Workspace_CopyAllBlocks {
            get {
                return ResourceManager.GetString("Workspace_CopyAllBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Delete {0} Blocks ähnelt.
        /// </summary>
        public static string Workspace_Delete_0_Blocks {
            get {
                return ResourceManager.GetString("Workspace_Delete_0_Blocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Delete 2 Blocks ähnelt.
        /// </summary>
        public static string Workspace_DeleteBlocks {
            get {
                return ResourceManager.GetString("Workspace_DeleteBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show Contents ähnelt.
        /// </summary>
        public static string Workspace_ExpandBlocks {
            get {
                return ResourceManager.GetString("Workspace_ExpandBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Switch Colours ähnelt.
        /// </summary>
        public static string Workspace_SwitchColours {
            get {
                return ResourceManager.GetString("Workspace_SwitchColours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Switch all Texts and Backgrounds ähnelt.
        /// </summary>
        public static string Workspace_SwitchColours_S_0_V_1_ {
            get {
                return ResourceManager.GetString("Workspace_SwitchColours_S_0_V_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Selected {0} is not valid. ähnelt.
        /// </summary>
        public static string XmlDataHelper_UnableToReadAndProcessXMLData_ {
            get {
                return ResourceManager.GetString("XmlDataHelper_UnableToReadAndProcessXMLData_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die XML Path is not valid. ähnelt.
        /// </summary>
        public static string XmlElementInfoHelper_XMLPathIsNotValid_ {
            get {
                return ResourceManager.GetString("XmlElementInfoHelper_XMLPathIsNotValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Element name must be defined for XML-List! ähnelt.
        /// </summary>
        public static string XmlListElementInfo_ElementNameMustBeDefinedForXMLList_ {
            get {
                return ResourceManager.GetString("XmlListElementInfo_ElementNameMustBeDefinedForXMLList_", resourceCulture);
            }
        }
    }
}
