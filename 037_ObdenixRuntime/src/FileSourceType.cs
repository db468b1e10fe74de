/*
 * Lists file source kinds with explicit integer values, so the numbers stay stable if members are
 * reordered; Unknown is 9, not the last value.
 */
namespace Obdenix.Runtime
{
    public enum FileSourceType
    {
        File = 0,
        OneDrive = 1,
        SharePoint = 2,
        Office365 = 3,
        Dropbox = 4,
        GoogleDrive = 5,
        URL = 6,
        NetworkShareFileDirect = 7,
        Hub = 8,
        Unknown = 9,
        GoogleSpreadsheet = 10,
        OneDriveFileShared = 11,
        SharepointFileShared = 12,
        GoogleDriveFileShared = 13
    }
}
