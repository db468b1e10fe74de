/*
 * Ordered list of network adapters whose Lan entry is the first item, or null when the list is
 * empty.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace Obdenix.HUB.RuntimeWrapper.Scripting;

internal class NetworkInfoCollection
    : Collection<NetworkInfo>
{
    public NetworkInfo? Lan
    {
        get { return this.FirstOrDefault(); }
    }
}
