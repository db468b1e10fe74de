using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Extensions
{
    public static class ResourceInfoExtensions
    {
        /// <summary>
        /// Checks, whether or not a given fileresource object has the possibility to export its corresponding file from the table storage to its original source
        /// (if the original sourcs was e.g. SharePoint, FTP, etc.)
        /// </summary>
        public static bool CanExportTo(this ResourceInfo resource)
        {
            // Only direct network-share file resources can be exported; derived types match too,
            // every other resource type returns false.
            if (resource is NetworkShareFileDirectResourceInfo)
            {
                return true;
            }
            return false;
        }
    }
}
