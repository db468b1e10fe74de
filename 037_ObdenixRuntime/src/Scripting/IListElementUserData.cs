/*
 * Exposes the list element attached to script user data.
 */
namespace Obdenix.Runtime.Scripting
{
    public interface IListElementUserData
    {
        ListElement ListElement { get; }
    }
}
