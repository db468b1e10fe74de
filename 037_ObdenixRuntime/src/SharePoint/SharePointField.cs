/*
 * Plain data holder for one field: a numeric index plus its names, title, type, description and
 * hidden setting, all as strings.
 */
namespace Obdenix.Runtime.SharePoint
{
    public class SharePointField
    {
        public int    Index;
        public string InternalName;
        public string Title;
        public string Type;
        public string PropertyName;
        public string Description;
        public string Hidden;
    }
}
