/*
 * Types query list parameters as string, number or boolean.
 */
namespace Obdenix.Runtime
{
    public enum QueryListElementParameterTypes
    {
        String,
        Number,
        Boolean
    }
}
