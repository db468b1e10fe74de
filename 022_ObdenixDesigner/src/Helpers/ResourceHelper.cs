/*
 * Maps a nullable file source type to a newly created connection info object of the matching
 * resource kind.
 */
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers
{
    public class ResourceHelper
    {
        internal static ConnectionInfo CreateFromFileSourceType(FileSourceType? sourceType)
        {
            if (sourceType.HasValue)
            {
                // Each call builds a new instance. A null source, or any value outside the six
                // listed cases, yields null, which callers must handle.
                return sourceType switch
                {
                    FileSourceType.URL => new UrlResourceConnectionInfo(),
                    FileSourceType.GoogleDrive => new GoogleDriveResourceConnectionInfo(),
                    FileSourceType.Dropbox => new DropboxResourceConnectionInfo(),
                    FileSourceType.OneDrive => new OneDriveResourceConnectionInfo(),
                    FileSourceType.SharePoint => new SharePointResourceConnectionInfo(),
                    FileSourceType.NetworkShareFileDirect => new NetworkShareFileDirectResourceConnectionInfo(),
                    _ => null,
                };
            }
            else
                return null;
        }
    }
}
