/*
 * Reads a data element by its name and sets the value of a named element.
 */
namespace Obdenix.Runtime
{
    public interface IDataContainer
    {
        DataElement GetDataElement(string name);

        void SetDataElement(string name, object value);
    }
}
