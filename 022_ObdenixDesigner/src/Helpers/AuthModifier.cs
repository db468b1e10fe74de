/*
 * Lists three auth modifiers: Normal, Json and Xml, numbered 0 to 2.
 */
namespace Obdenix.Designer.Helpers
{
    public enum AuthModifier
    {
        Normal = 0,
        Json = 1,
        Xml = 2,        
    }
}
