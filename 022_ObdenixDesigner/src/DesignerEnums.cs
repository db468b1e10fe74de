namespace Obdenix.Designer
{
    /// <summary>
    /// Which preview rows go to the HUB with a list: none, all, or appended to the rows there.
    /// </summary>
    public enum PreviewDataTransferMode
    {
        None,
        All,
        Append
    }

    /// <summary>
    /// Which nodes an OPC UA browse dialog offers for selection.
    /// </summary>
    public enum SelectOpcUaObjectModelNodeDialogBrowseType
    {
        All,
        OnlyVariables,
        OnlyObjects,
        OnlyMethods,
        VariablesAndObjects,
        ObjectsAndMethods
    }

    /// <summary>
    /// Where the script editor's search looks.
    /// </summary>
    public enum CustomEditorSearchScope
    {
        AllDocuments,
        Selection
    }

    /// <summary>
    /// The cloud storage an authorisation dialog signs in to.
    /// </summary>
    public enum AuthorisationDialogType
    {
        OneDrive,
        SharePoint,
        Dropbox
    }

    /// <summary>
    /// The part of a designer window that has the keyboard focus, so a shortcut (copy, paste,
    /// delete) acts on that part.
    /// </summary>
    public enum DesignerFocusableParts
    {
        DesignSurface,
        PbControlEditor,
        PackageExplorer,
        TemplateExplorer,
        TileExplorer,
        SearchBoxControl,
        FlowEditor
    }

    /// <summary>
    /// The Modbus read functions a Modbus data source offers; each value is its function code.
    /// </summary>
    public enum ModbusDatasourceFunctionCode : byte
    {
        COILS = 1,
        DISCRETEINPUTS = 2,
        HOLDINGREGISTERS = 3,
        INPUTREGISTERS = 4
    }
}

/// <summary>
/// The licence the HUB reports for the Designer's connection, with the HUB's numbers.
/// </summary>
public enum HubLicenseType
{
    BadLicense = -1,
    None = 0,
    Professional = 1,
    Enterprise = 2,
    Temporary = 3,
    Basic = 4,
    Community = 5
}
