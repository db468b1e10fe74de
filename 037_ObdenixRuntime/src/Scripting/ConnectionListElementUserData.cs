/*
 * Script wrappers for connection list elements: concrete for the base element type, abstract
 * generic for subtypes; both only forward to the list element base.
 */
namespace Obdenix.Runtime.Scripting
{
    public class ConnectionListElementUserData : ListElementBaseUserData<ConnectionListElement>
    {
        public ConnectionListElementUserData(ConnectionListElement value) : base(value)
        {
        }
    }

    public abstract class ConnectionListElementUserData<T> : ListElementBaseUserData<T> where T : ConnectionListElement
    {
        public ConnectionListElementUserData(T value) : base(value)
        {
        }
    }
}
