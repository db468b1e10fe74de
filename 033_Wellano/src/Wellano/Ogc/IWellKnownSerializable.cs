using System.Text;

namespace Wellano.Ogc
{
    /// <summary>
    /// A value that writes itself as well-known text and (extended) well-known binary and reads itself back.
    /// </summary>
    public interface IWellKnownSerializable<T>
    {
        WkbDimensions WkbDimensions { get; }
        void AsText(in StringBuilder builder);
        EwkbWriter AsBinary(in EwkbWriter writer);
        EwkbReader Read(in EwkbReader reader, out T t);
    }
}
