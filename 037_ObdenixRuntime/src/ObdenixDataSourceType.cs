/*
 * Distinguishes a data source that is a single variable from one that is a list.
 */
namespace Obdenix.Runtime
{
    public enum ObdenixDataSourceType
    {
        Variable,
        List
    }
}
