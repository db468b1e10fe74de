namespace Obdenix.Designer.Core;

/// <summary>
/// Names under which the Designer keeps objects in <see cref="ObjectContext"/>.
/// </summary>
public static class ObjectContextID
{
    public const string ChartAxisPrimary = nameof(ChartAxisPrimary);
    public const string ChartBinding = nameof(ChartBinding);
    public const string ChartControl = nameof(ChartControl);
    public const string ChartModel = nameof(ChartModel);
    public const string Controls = nameof(Controls);
    public const string ControlsActive = nameof(ControlsActive);
    public const string ControlsCF = nameof(ControlsCF);
    public const string DesignerDoubleClickSelection = nameof(DesignerDoubleClickSelection);
    public const string DoNotCheckForExistingDataSourceColumns = nameof(DoNotCheckForExistingDataSourceColumns);
    public const string ExplorerControlSelection = nameof(ExplorerControlSelection);
    public const string ExplorerGroupSelection = nameof(ExplorerGroupSelection);
    public const string ExplorerRubberbandSelection = nameof(ExplorerRubberbandSelection);
    public const string IndexInCollection = nameof(IndexInCollection);
    public const string LiveTileBoxControl = nameof(LiveTileBoxControl);
    public const string ScreenBackgrounds = nameof(ScreenBackgrounds);
    public const string ScreenToControlsMap = nameof(ScreenToControlsMap);
    public const string ScreensCF = nameof(ScreensCF);
    public const string TemplateDesignerAcTile = nameof(TemplateDesignerAcTile);
    public const string TemplateDesignerActive = nameof(TemplateDesignerActive);
    public const string TemplateDesignerCreate = nameof(TemplateDesignerCreate);
    public const string TemplateDesignerSModel = nameof(TemplateDesignerSModel);
    public const string TemplateDesignerSource = nameof(TemplateDesignerSource);
    public const string TemplateDesignerSpName = nameof(TemplateDesignerSpName);
    public const string TemplateDesignerSrcIdx = nameof(TemplateDesignerSrcIdx);
    public const string TemplateDesignerSubDes = nameof(TemplateDesignerSubDes);
    public const string TemplateDesignerSubItm = nameof(TemplateDesignerSubItm);
    public const string TemplateDesignerSubMdl = nameof(TemplateDesignerSubMdl);
    public const string ToXamlParentDataContextBinding = nameof(ToXamlParentDataContextBinding);
    public const string UndoAddedControlList = nameof(UndoAddedControlList);
    public const string UndoCollectCPActions = nameof(UndoCollectCPActions);
    public const string UndoNoActionCreation = nameof(UndoNoActionCreation);
    public const string UndoPropertySpecials = nameof(UndoPropertySpecials);
    public const string UndoSetCurrentValues = nameof(UndoSetCurrentValues);
    public const string UsedDataElements = nameof(UsedDataElements);
    public const string UsedStyles = nameof(UsedStyles);
}
