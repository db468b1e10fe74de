/*
 * Names a plain list of Connection objects; it adds no behaviour to List.
 */
using System.Collections.Generic;

namespace Obdenix.BuildingBlocks
{
    public class ConnectionCollection : List<Connection>
    {
    }
}
