namespace Obdenix.HUB.BLL.BackgroundOperations
{
    /// <summary>
    /// Name of the live-updates group that gets the background operation notifications of one
    /// user in one organization.
    /// </summary>
    public static class BackgroundOperationGroupKey
    {
        public static string For(int organizationId, int userId) => $"backgroundOperations-{organizationId}-{userId}";
    }
}
