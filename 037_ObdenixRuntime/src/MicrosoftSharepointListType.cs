namespace Obdenix.Runtime
{
    /// <summary>Whether a SharePoint data source reads a list or a document library.</summary>
    public enum MicrosoftSharepointListType
    {
        SharepointList,
        SharepointLibrary
    }
}
