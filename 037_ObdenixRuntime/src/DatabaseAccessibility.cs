/*
 * Describes database access as none, read or write; None is the default value 0.
 */
namespace Obdenix.Runtime
{
    public enum DatabaseAccessibility
    {
        None,
        Read,
        Write
    }
}
