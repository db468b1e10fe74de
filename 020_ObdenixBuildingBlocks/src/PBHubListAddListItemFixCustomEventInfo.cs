namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "pb_microsoft_sharepoint_add_entry" and hub list add-item blocks.
    /// </summary>
    public class PBHubListAddListItemFixCustomEventInfo : CustomEventInfo
    {
    }
}
