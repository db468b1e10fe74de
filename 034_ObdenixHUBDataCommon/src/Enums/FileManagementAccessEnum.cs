namespace Obdenix.HUB.Data.Common.Enums
{
    public enum FileManagementAccessEnum
    {
        /// <summary>
        /// NONE is -1 so READ is 0 and WRITE is 1.
        /// </summary>
        NONE = -1,
        READ,
        WRITE,

        // The names the file management code uses for the same three levels; rights are compared
        // by level (a higher level includes the lower ones).
        None = NONE,
        Read = READ,
        ReadOnlyAccess = READ,
        Edit = WRITE,
        Full = WRITE,
        FullAccess = WRITE,
        ReadWriteExecute = WRITE
    }
}
