/*
 * Declares an internal class with no members of its own.
 */
namespace Obdenix.Designer.DataModels.Data.OPCUA
{
    class OpcUaListElementMethodInformationInfo
    {

    }
}
