/*
 * Plain data holder for a list's GUID, title and hidden flag.
 */
namespace Obdenix.Runtime.SharePoint
{
    public class SharePointListItem
    {
        public string Guid { get; set; }
        public bool Hidden { get; set; }
        public string Title { get; set; }
    }
}
