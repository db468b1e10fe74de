namespace Obdenix.HUB.BLL.Services
{
    /// <summary>
    /// The kinds of license the HUB distinguishes.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// Values are explicit, so stored numbers stay stable if members are reordered.
        /// </summary>
        HubOnly = 0,

        HubAndFlows = 1,

        Essential = 2,

        Ultimate = 3,
    }
}
