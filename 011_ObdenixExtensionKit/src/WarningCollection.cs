/*
 * A separate message type for warnings, with no behavior of its own.
 */
using System.Runtime.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class WarningCollection : MessageCollection  { }
}
