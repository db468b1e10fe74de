/*
 * Gets data elements by name and adds them, either ignoring or updating any existing ones.
 */
namespace Obdenix.Runtime.Scripting
{
    public interface IDataElementProvider
    {
        DataElement GetElement(string name);

        void AddOrIgnoreElement(DataElement element);

        void AddOrUpdateElement(DataElement element);
    }
}
