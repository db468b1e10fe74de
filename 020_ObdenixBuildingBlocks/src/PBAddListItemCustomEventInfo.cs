namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the add-list-item blocks ("pb_add_listitem" and its fixed-list variants).
    /// </summary>
    public class PBAddListItemCustomEventInfo : CustomEventInfo
    {
    }
}
