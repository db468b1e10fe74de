namespace Obdenix.Designer.Core;

/// <summary>
/// What a drag from the explorer, the toolbox or the desktop carries.
/// </summary>
public enum DragDataTypes
{
    Unknown,
    Control,
    ControlGroup,
    ComponentGroup,
    ControlScript,
    ActivationScript,
    FunctionScript,
    GlobalEventScript,
    RefreshedScript,
    TimerScript,
    Data,
    DataFolder,
    Query,
    Variable,
    VariableFolder,
    Resource,
    ResourceFolder,
    Screen,
    Files
}

/// <summary>
/// The kind of resource a dragged resource is.
/// </summary>
public enum DragDataResourceTypes
{
    Unknown,
    Image,
    Video,
    PDF
}
