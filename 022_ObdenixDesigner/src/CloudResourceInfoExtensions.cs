using System;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    /// <summary>
    /// Provides a collection of extension methods in order to simplify code snippets.
    /// </summary>
    internal static class CloudResourceInfoExtensions
    {
        /// <summary>
        /// Gets the file source type of CRUD resources that is used by data source adapters.
        /// </summary>
        /// <exception cref="System.NotSupportedException">
        /// Resource type is not supported.
        /// </exception>
        public static FileSourceType GetFileSourceType(this CloudResourceInfo value)
        {
            FileSourceType result;
            // Only these four resource types map to a file source type. A null value falls through
            // to the default case, and its message then shows UNDEF.
            switch (value)
            {
                case DropboxResourceInfo _:
                    result = FileSourceType.Dropbox;
                    break;

                case OneDriveResourceInfo _:
                    result = FileSourceType.OneDrive;
                    break;

                case SharePointResourceInfo _:
                    result = FileSourceType.SharePoint;
                    break;

                case GoogleDriveResourceInfo _:
                    result = FileSourceType.GoogleDrive;
                    break;

                default:
                    // Any new resource type needs its own case here, otherwise this method throws
                    // for it.
                    throw new NotSupportedException($"Resource of type '{value?.GetType().Name ?? "UNDEF"}' is not supported");
            }
            return result;
        }
    }
}
