/*
 * Plain data holder for one list column as returned by field loads; Hidden is kept as text, not a
 * bool.
 */
namespace Obdenix.Runtime.SharePoint
{
    public class SharePointField
    {
        public int Index;
        public string InternalName;
        public string Title;
        public string Type;
        public string PropertyName;
        public string Description;
        public string Hidden;
    }
}
