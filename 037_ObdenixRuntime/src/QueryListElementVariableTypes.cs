/*
 * States whether a query list variable is defined by a script or by JSON.
 */
namespace Obdenix.Runtime
{
    public enum QueryListElementVariableTypes
    {
        Script,
        Json
    }
}
