namespace Obdenix.Designer.Core
{
    /// <summary>
    /// The handles around a selected control; each resizes from its side or corner.
    /// </summary>
    public enum ResizeThumbs
    {
        None,
        TopLeft,
        TopCenter,
        TopRight,
        CenterLeft,
        CenterCenter,
        CenterRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    /// <summary>
    /// How a moved or resized control is placed on the design surface.
    /// </summary>
    public enum SnappingOptions
    {
        None,
        FreePositioning,
        SnapToGrid,
        SnapToControls,
        OnControlBorders,
        ShowHelperLines,
        DistanceToOtherControlsAndParent
    }

    /// <summary>
    /// The edge or centre line of a control, or the margin of the surface, that a guide line marks.
    /// </summary>
    public enum BaselineItemTypes
    {
        ControlLeft,
        ControlTop,
        ControlRight,
        ControlBottom,
        ControlCenter,
        ControlLeftMargin,
        ControlTopMargin,
        ControlRightMargin,
        ControlBottomMargin,
        SurfaceLeftMargin,
        SurfaceTopMargin,
        SurfaceRightMargin,
        SurfaceBottomMargin
    }

    /// <summary>
    /// The dimension a size chrome shows.
    /// </summary>
    public enum SizeChromeParts
    {
        Width,
        Height
    }

    /// <summary>
    /// Where a dragged project tree entry lands relative to the entry under the pointer.
    /// </summary>
    public enum DropPosition
    {
        Undefined,
        Above,
        On,
        Below,
        BelowNode
    }

    /// <summary>
    /// The kinds of folder and node in the project tree.
    /// </summary>
    public enum TreeViewNodeItemTypes
    {
        Root,
        System,
        ScreenRoot,
        Screen,
        ControlGroup,
        GroupFolder,
        DataRoot,
        DataFolder,
        Data,
        DummyDataSource,
        AnalysisDataSource,
        FolderUserData,
        FolderDataSync,
        FolderDataNetwork,
        FolderDataList,
        FolderDataFile,
        QueryNode,
        VariableRoot,
        VariableFolder,
        VariableNode,
        ResourceRoot,
        ResourceFolder,
        File,
        ScriptRoot,
        ControlScriptFolder,
        GlobalFunctionsScriptFolder,
        GlobalEventsScriptFolder,
        TimerScriptFolder,
        RefreshedScriptFolder,
        ActivationScriptFolder,
        ComponentRoot,
        ComponentFolder,
        ComponentGroup,
        ComponentMaster,
        ComponentInstance,
        Template,
        LiveTile,
        HubflowRoot
    }

    /// <summary>
    /// The kinds of leaf in the project tree.
    /// </summary>
    public enum TreeViewLeafItemTypes
    {
        Control,
        Data,
        Variable,
        Resource,
        ControlScript,
        FunctionScript,
        GlobalEventScript,
        TimerScript,
        RefreshedScript,
        ActivationScript,
        Hubflow
    }

    /// <summary>
    /// Which font a font selection popup edits.
    /// </summary>
    public enum FontSelectionPopupType
    {
        Default,
        Title,
        Subtitle
    }

    /// <summary>
    /// The state of a box as the Designer last saw it.
    /// </summary>
    public enum ObdenixDeviceStates
    {
        Unloaded,
        Querying,
        ResponseAwaited,
        Running,
        NotRunning,
        Working,
        Failed,
        AccessDenied
    }

    /// <summary>
    /// The channel the Designer reaches a box over.
    /// </summary>
    public enum ObdenixDeviceConnectionTypes
    {
        Unknown,
        Http,
        Tcp,
        IoTHub,
        AzureServiceBus
    }

    /// <summary>
    /// The kinds of node in an object browser tree (OPC UA and script objects).
    /// </summary>
    public enum TreeViewObjectNodeTypes
    {
        Default,
        Folder,
        Object,
        Variable,
        Property,
        Placeholder
    }

    /// <summary>
    /// The code a QR code control draws.
    /// </summary>
    public enum PBBarcodeFormat
    {
        QR_Code,
        Code_128
    }

    /// <summary>
    /// Which tree items a marker applies to: the item, its children, or both.
    /// </summary>
    [System.Flags]
    public enum TreeViewItemSourceMarkers
    {
        None = 0,
        Self = 1,
        Children = 2,
        SelfAndChildren = Self | Children
    }

    /// <summary>
    /// The kinds of device a network search finds.
    /// </summary>
    public enum IoTDeviceType
    {
        ObdenixDevice,
        ObdenixEdgeDevice
    }
}
