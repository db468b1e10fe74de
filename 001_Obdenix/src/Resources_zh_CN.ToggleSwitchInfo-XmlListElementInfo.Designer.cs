namespace Obdenix {
    /// <summary>
    ///   一个强型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    public partial class Resources_zh_CN {
        
        /// <summary>
        ///   查找类似 en-us 的本地化字符串。
        /// </summary>
        public static string ToggleSwitchInfo_TextActive {
            get {
                return ResourceManager.GetString("ToggleSwitchInfo_TextActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 en-us 的本地化字符串。
        /// </summary>
        public static string ToggleSwitchInfo_TextInactive {
            get {
                return ResourceManager.GetString("ToggleSwitchInfo_TextInactive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 twitter/instagram预览 的本地化字符串。
        /// </summary>
        public static string TwitterInstagramPreviewDialog_Twitter_InstagramPreview {
            get {
                return ResourceManager.GetString("TwitterInstagramPreviewDialog_Twitter_InstagramPreview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Twitter js必须定义用户名、哈希标签或查询列表！ 的本地化字符串。
        /// </summary>
        public static string TwitterListElementInfo_UsernameOrHashtagOrQueryMustBeDefinedForTwitterList_ {
            get {
                return ResourceManager.GetString("TwitterListElementInfo_UsernameOrHashtagOrQueryMustBeDefinedForTwitterList_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 复制 &quot;{0}&quot; 层次结构中的控制组 的本地化字符串。
        /// </summary>
        public static string UndoManager_CopiedControlGroupInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_CopiedControlGroupInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 框架式 &quot;{0}&quot; 层次结构中的控制组 的本地化字符串。
        /// </summary>
        public static string UndoManager_FramedControlGroupInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_FramedControlGroupInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 控制组 &quot;{0}&quot; 层次结构中的控制组 的本地化字符串。
        /// </summary>
        public static string UndoManager_GroupedControlGroupInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_GroupedControlGroupInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 在 &quot;{0}&quot; 层次结构中分组控制 的本地化字符串。
        /// </summary>
        public static string UndoManager_GroupedControlInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_GroupedControlInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 控制或组 &quot;{0}&quot; 层次结构中的控制或组 的本地化字符串。
        /// </summary>
        public static string UndoManager_GroupedControlsOrGroupsInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_GroupedControlsOrGroupsInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 &quot;{0}&quot; 层次结构的On屏幕 的本地化字符串。
        /// </summary>
        public static string UndoManager_OnScreen_0 {
            get {
                return ResourceManager.GetString("UndoManager_OnScreen_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 重新排列 &quot;{0}&quot; 层次结构中的控制组 的本地化字符串。
        /// </summary>
        public static string UndoManager_RearrangedControlGroupInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_RearrangedControlGroupInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 重新排列 &quot;{0}&quot; 层次结构中的控制 的本地化字符串。
        /// </summary>
        public static string UndoManager_RearrangedControlInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_RearrangedControlInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 在 &quot;{0}&quot; 层次结构中重排多个控件或组 的本地化字符串。
        /// </summary>
        public static string UndoManager_RearrangedMultipleControlsOrGroupsInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_RearrangedMultipleControlsOrGroupsInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 已从 &quot;{0}&quot; 的层次结构中移除控件 的本地化字符串。
        /// </summary>
        public static string UndoManager_RemovedControl_0 {
            get {
                return ResourceManager.GetString("UndoManager_RemovedControl_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 从 &quot;{0}&quot; 层次结构中移除多个控件 的本地化字符串。
        /// </summary>
        public static string UndoManager_RemovedMultipleControl_0 {
            get {
                return ResourceManager.GetString("UndoManager_RemovedMultipleControl_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 在 &quot;{0}&quot; 层次结构中取消分组控制组 的本地化字符串。
        /// </summary>
        public static string UndoManager_UngroupedControlGroupInHierarchy_0 {
            get {
                return ResourceManager.GetString("UndoManager_UngroupedControlGroupInHierarchy_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 找到无效元素 的本地化字符串。
        /// </summary>
        public static string UnusedDataElementsDialog_Title {
            get {
                return ResourceManager.GetString("UnusedDataElementsDialog_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 检测到无效的数据源 的本地化字符串。
        /// </summary>
        public static string UnusedDataElementsDialog_Title_DataSources {
            get {
                return ResourceManager.GetString("UnusedDataElementsDialog_Title_DataSources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 检测到无效的变量 的本地化字符串。
        /// </summary>
        public static string UnusedDataElementsDialog_Title_Variables {
            get {
                return ResourceManager.GetString("UnusedDataElementsDialog_Title_Variables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 URI对 &quot;{0}&quot; 是不正确的！ 的本地化字符串。
        /// </summary>
        public static string UriBasedReloadableListElementInfo_UriIsNotValidFor_0_ {
            get {
                return ResourceManager.GetString("UriBasedReloadableListElementInfo_UriIsNotValidFor_0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 添加Web源 的本地化字符串。
        /// </summary>
        public static string UrlResourceFileDialog_AddWebSource {
            get {
                return ResourceManager.GetString("UrlResourceFileDialog_AddWebSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 连接失败，服务器回答 &quot;{0}&quot;! 的本地化字符串。
        /// </summary>
        public static string UrlResourceFileDialog_ConnectionFailed_ServerRespondedWith_ {
            get {
                return ResourceManager.GetString("UrlResourceFileDialog_ConnectionFailed_ServerRespondedWith_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 资源的名称失恋了！ 的本地化字符串。
        /// </summary>
        public static string UrlResourceFileDialog_ResourceNameIsNotValid_ {
            get {
                return ResourceManager.GetString("UrlResourceFileDialog_ResourceNameIsNotValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 无法播放视频： {0}！ 的本地化字符串。
        /// </summary>
        public static string VideoItem_CouldNotPlayVideo_ {
            get {
                return ResourceManager.GetString("VideoItem_CouldNotPlayVideo_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 视频必须定义源属性！ 的本地化字符串。
        /// </summary>
        public static string Videolnfo_SourcePropertyMustBeDefinedForVideo_ {
            get {
                return ResourceManager.GetString("Videolnfo_SourcePropertyMustBeDefinedForVideo_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 暂停 的本地化字符串。
        /// </summary>
        public static string VideoMock_Pause {
            get {
                return ResourceManager.GetString("VideoMock_Pause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 暂停规划图象。 的本地化字符串。
        /// </summary>
        public static string VideoMock_PausesTheVideo_ {
            get {
                return ResourceManager.GetString("VideoMock_PausesTheVideo_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 启动视频。 的本地化字符串。
        /// </summary>
        public static string VideoMock_StartsTheVideo_ {
            get {
                return ResourceManager.GetString("VideoMock_StartsTheVideo_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 访问我们的YouTube频道以获取更多教程： 的本地化字符串。
        /// </summary>
        public static string VideosIntroduction_CheckOutYouTubeChannel_ {
            get {
                return ResourceManager.GetString("VideosIntroduction_CheckOutYouTubeChannel_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 YouTube播放列表地址 的本地化字符串。
        /// </summary>
        public static string VideosIntroduction_Https_www_youtube_com_playlist_list_PLw2o2jZ6sp2U6XHE0gpMqvX {
            get {
                return ResourceManager.GetString("VideosIntroduction_Https_www_youtube_com_playlist_list_PLw2o2jZ6sp2U6XHE0gpMqvX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 YouTube视频地址 的本地化字符串。
        /// </summary>
        public static string VideosIntroduction_Https_www_youtube_com_watch_v_UFPcmPQRG_4_https_www_youtube_ {
            get {
                return ResourceManager.GetString("VideosIntroduction_Https_www_youtube_com_watch_v_UFPcmPQRG_4_https_www_youtube_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 简绍 的本地化字符串。
        /// </summary>
        public static string VideosIntroduction_Introduction {
            get {
                return ResourceManager.GetString("VideosIntroduction_Introduction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 视图内必须包含元素ViewBoxXtensions。 的本地化字符串。
        /// </summary>
        public static string ViewboxExtensions_TheElementMustBeContainedInsideAViewboxExtensions {
            get {
                return ResourceManager.GetString("ViewboxExtensions_TheElementMustBeContainedInsideAViewboxExtensions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Web库表EntityID对 &quot;{0}&quot; 无效， 请重新 通过Web检索 方法加载表！ 的本地化字符串。
        /// </summary>
        public static string WebpageElementInfoHelper_LoadTablesListFirst_ {
            get {
                return ResourceManager.GetString("WebpageElementInfoHelper_LoadTablesListFirst_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 指定了无效的javascript 表达式。 请参考文档以获取更多信息。 的本地化字符串。
        /// </summary>
        public static string WebViewAuthenticationPropertyEditor_AuthenticationFaulty {
            get {
                return ResourceManager.GetString("WebViewAuthenticationPropertyEditor_AuthenticationFaulty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 基本认证 的本地化字符串。
        /// </summary>
        public static string WebViewAuthenticationType_BasicAuthentication {
            get {
                return ResourceManager.GetString("WebViewAuthenticationType_BasicAuthentication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 JavaScript认证 的本地化字符串。
        /// </summary>
        public static string WebViewAuthenticationType_JavaScriptAuthentication {
            get {
                return ResourceManager.GetString("WebViewAuthenticationType_JavaScriptAuthentication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 Windows身份验证 的本地化字符串。
        /// </summary>
        public static string WebViewAuthenticationType_WindowsAuthentication {
            get {
                return ResourceManager.GetString("WebViewAuthenticationType_WindowsAuthentication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 必须为WebView提供源码！ 的本地化字符串。
        /// </summary>
        public static string WebViewInfo_SourcePropertyMustBeDefinedForWebView_ {
            get {
                return ResourceManager.GetString("WebViewInfo_SourcePropertyMustBeDefinedForWebView_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 观察次数 的本地化字符串。
        /// </summary>
        public static string WebViewInfo_ViewType {
            get {
                return ResourceManager.GetString("WebViewInfo_ViewType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 脚本在认证后执行。 另外，可以将EVEN构建为带有GIS的webview，并在之前执行javascript！ 的本地化字符串。
        /// </summary>
        public static string WebViewJavaScriptInjectionDialog_TheScriptIsExecutedAfterTheAuthentication_AdditionallyTheScr {
            get {
                return ResourceManager.GetString("WebViewJavaScriptInjectionDialog_TheScriptIsExecutedAfterTheAuthentication_AdditionallyTheScr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 请注意：脚本将被插入到消息语言中！ 的本地化字符串。
        /// </summary>
        public static string WebViewJavaScriptInjectionDialog_Tip {
            get {
                return ResourceManager.GetString("WebViewJavaScriptInjectionDialog_Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 未引用脚本 的本地化字符串。
        /// </summary>
        public static string WebViewJavaScriptInjectionPropertyEditor_NoScriptInjected {
            get {
                return ResourceManager.GetString("WebViewJavaScriptInjectionPropertyEditor_NoScriptInjected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 引用的脚本（{0} 个字符）。 的本地化字符串。
        /// </summary>
        public static string WebViewJavaScriptInjectionPropertyEditor_ScriptInjected {
            get {
                return ResourceManager.GetString("WebViewJavaScriptInjectionPropertyEditor_ScriptInjected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 搜索...。 的本地化字符串。
        /// </summary>
        public static string WifiDialog_Searching_ {
            get {
                return ResourceManager.GetString("WifiDialog_Searching_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 出错了！ 请确认WIFI适配器已连接，并且您的BOX支持此功能。 的本地化字符串。
        /// </summary>
        public static string WifiDialog_SomethingFailed_PleaseCheckAWIFIAdapterIsConnectedAndYourBox {
            get {
                return ResourceManager.GetString("WifiDialog_SomethingFailed_PleaseCheckAWIFIAdapterIsConnectedAndYourBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 WIFI. 的本地化字符串。
        /// </summary>
        public static string WifiDialog_WIFI {
            get {
                return ResourceManager.GetString("WifiDialog_WIFI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 WPS. 的本地化字符串。
        /// </summary>
        public static string WifiDialog_WPS {
            get {
                return ResourceManager.GetString("WifiDialog_WPS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 CleanUp块 的本地化字符串。
        /// </summary>
        public static string Workspace_CleanUpBlocks {
            get {
                return ResourceManager.GetString("Workspace_CleanUpBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 折叠块 的本地化字符串。
        /// </summary>
        public static string Workspace_CollapseBlocks {
            get {
                return ResourceManager.GetString("Workspace_CollapseBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 复制所有模块 的本地化字符串。
        /// </summary>
        public static string Workspace_CopyAllBlocks {
            get {
                return ResourceManager.GetString("Workspace_CopyAllBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 删除 %0 块。 的本地化字符串。
        /// </summary>
        public static string Workspace_Delete_0_Blocks {
            get {
                return ResourceManager.GetString("Workspace_Delete_0_Blocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 删除块 的本地化字符串。
        /// </summary>
        public static string Workspace_DeleteBlocks {
            get {
                return ResourceManager.GetString("Workspace_DeleteBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 扩展块 的本地化字符串。
        /// </summary>
        public static string Workspace_ExpandBlocks {
            get {
                return ResourceManager.GetString("Workspace_ExpandBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 切换颜色 的本地化字符串。
        /// </summary>
        public static string Workspace_SwitchColours {
            get {
                return ResourceManager.GetString("Workspace_SwitchColours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 将 s 从 0 切换到 v 到 1 的颜色。 的本地化字符串。
        /// </summary>
        public static string Workspace_SwitchColours_S_0_V_1_ {
            get {
                return ResourceManager.GetString("Workspace_SwitchColours_S_0_V_1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 无法从URL &quot;{0}&quot; 读取/预加载/处理XML数据 的本地化字符串。
        /// </summary>
        public static string XmlDataHelper_UnableToReadAndProcessXMLData_ {
            get {
                return ResourceManager.GetString("XmlDataHelper_UnableToReadAndProcessXMLData_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 XP源XML路径无效 的本地化字符串。
        /// </summary>
        public static string XmlElementInfoHelper_XMLPathIsNotValid_ {
            get {
                return ResourceManager.GetString("XmlElementInfoHelper_XMLPathIsNotValid_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 必须定义源元素XDR文件名称！ 的本地化字符串。
        /// </summary>
        public static string XmlListElementInfo_ElementNameMustBeDefinedForXMLList_ {
            get {
                return ResourceManager.GetString("XmlListElementInfo_ElementNameMustBeDefinedForXMLList_", resourceCulture);
            }
        }
    }
}
