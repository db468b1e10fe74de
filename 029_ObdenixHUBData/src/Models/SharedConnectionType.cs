/*
 * Names a kind of shared connection and holds the connections of that kind; the constructor starts
 * that collection as an empty set.
 */
using System.Collections.Generic;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class SharedConnectionType
    {
        public SharedConnectionType()
        {
            SharedConnections = new HashSet<SharedConnection>();
        }

        public int SharedConnectionTypeId { get; set; }
        public string TypeName { get; set; }

        public virtual ICollection<SharedConnection> SharedConnections { get; set; }
    }
}
