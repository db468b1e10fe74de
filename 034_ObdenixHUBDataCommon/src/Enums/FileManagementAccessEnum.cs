namespace Obdenix.HUB.Data.Common.Enums
{
    public enum FileManagementAccessEnum
    {
        /// <summary>
        /// NONE is -1 so READ is 0 and WRITE is 1.
        /// </summary>
        NONE = -1,
        READ,
        WRITE
    }
}
