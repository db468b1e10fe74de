namespace Obdenix.Designer.DataModels.ObdenixHUB
{
    public enum ObdenixHubBoxJoinState
    {
        /// <summary>
        /// No member is 0, so default(ObdenixHubBoxJoinState) matches none of these names.
        /// </summary>
        Unknown = -1,
        AlreadyTrusted = 1,
        WaitingToBeTrusted = 2,
        NotTrusted = 3
    }
}
