/*
 * Lists log levels with Info as 1 and Error as 3; no member is 0.
 */
using System.Text.Json.Serialization;

namespace Obdenix.Designer.Scripting
{
    internal enum LogLevel
    {
        Info = 1,
        Error = 3
    }
}
