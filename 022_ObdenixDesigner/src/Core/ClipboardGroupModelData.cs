namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Group layout carried on the clipboard: a group and the IDs of its subgroups.
    /// </summary>
    internal sealed class ClipboardGroupModelData
    {
    #region Properties

    public int GroupID { get; set; }
    public int[] SubgroupIDs { get; set; }
    #endregion
    }
}
