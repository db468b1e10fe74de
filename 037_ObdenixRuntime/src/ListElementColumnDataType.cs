/*
 * Types list element columns as string, number or boolean.
 */
namespace Obdenix.Runtime
{
    public enum ListElementColumnDataType
    {
        String,
        Number,
        Boolean
    }
}
