/*
 * Collection of ConnectionInfo objects addressed by Id. It adds add, update and remove rules, a
 * pruning pass that drops connections no longer referenced by the package, and encryption of the
 * whole collection. Lookups go through the string indexer, and RemoveConnection follows each
 * removal with CleanUnreferenced on the current main window's package. EncryptConnections and
 * DecryptConnections take a deep clone first and restore it if any item throws, then rethrow. JSON
 * goes through a custom converter, and ToJson with a password encrypts the live items before
 * serializing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.JSON;

namespace Obdenix.Designer.ConnectionManager;

[JsonConverter(typeof(ConnectionSetInfoCollectionJsonConverter))]
public class ConnectionInfoCollection : InfoObjectCollection<ConnectionInfo>
{
    public ConnectionInfo this[string id]
    {
        // Returns null when no item has the id; ContainsId, AddOrUpdateConnection and
        // RemoveConnection rely on that.
        get { return GetByStringSelector(id, c => c.Id, true); }
    }

    public List<ConnectionInfo> GetAllOfType(Type type)
    {
        // A null type, or one outside the ConnectionInfo hierarchy, gives an empty list instead of
        // an exception.
        if (type == null || !type.GetBaseTypes().Contains(typeof(ConnectionInfo)) && type != typeof(ConnectionInfo))
        {
            return new List<ConnectionInfo>();
        }

        // Matches the exact type or any subclass; for example, asking for EthernetIpConnectionInfo
        // also returns RockwellConnectionInfo items.
        return this.Where(c => c.GetType().Equals(type) || c.GetType().GetBaseTypes().Contains(type)).ToList();
    }

    /// <summary>
    ///     Adds the connection if id deos not already exist.
    /// </summary>
    /// <param name="connection">To add.</param>
    public void AddOrIgnore(ConnectionInfo connection)
    {
        if (connection == null)
        {
            return;
        }

        // For a duplicate Id the connection already in the collection wins. An empty Id is not
        // treated as a duplicate, because ContainsId returns false for it.
        if (ContainsId(connection.Id))
        {
            return;
        }

        Add(connection);
    }

    public void AddOrUpdateConnection(ConnectionInfo credentials)
    {
        // Null connections and connections without an Id are ignored.
        if (credentials == null || string.IsNullOrEmpty(credentials.Id))
        {
            return;
        }

        var existingCredential = this[credentials.Id];
        if (existingCredential == null)
        {
            Add(credentials);
            return;
        }

        // When the stored connection is property-equal, it is kept as is. Otherwise it is removed
        // and the new instance is added at the end.
        if (!existingCredential.Equals(credentials))
        {
            this.Remove(existingCredential);
            Add(credentials);
        }
    }

    public bool RemoveConnection(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return false;
        }

        var existingCredential = this[id];
        if (existingCredential != null)
        {
            var result = this.Remove(existingCredential);
            // Pruning runs after every successful removal, so other unreferenced connections
            // disappear too. This overload needs MainWindow.Current to have a package.
            CleanUnreferenced();
            return result;
        }

        return false;
    }

    public bool IsEquivalentTo(ConnectionInfoCollection other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other == null)
        {
            // A null other collection counts as equivalent only when this collection is empty.
            return Count == 0;
        }

        if (Count != other.Count)
        {
            return false;
        }

        foreach (var conn in this)
        {
            // An item without an Id cannot be matched, so it makes the collections non-equivalent.
            if (string.IsNullOrWhiteSpace(conn?.Id))
            {
                return false;
            }

            // Equal counts plus a property-equal match by Id for each item means the same set,
            // provided Ids are unique.
            var foundConn = other[conn.Id];
            if (foundConn == null || !conn.Equals(foundConn))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    ///     Removes all unused connections.
    /// </summary>
    public void CleanUnreferenced()
    {
        CleanUnreferenced(MainWindow.Current.ViewModel.Package);
    }

    /// <summary>
    ///     Removes all unused connections.
    /// </summary>
    /// <param name="package">The package.</param>
    /// <param name="packageTempFilePath">If of the package file that contains this connection collection.</param>
    public void CleanUnreferenced(PackageInfo package, string packageTempFilePath = null)
    {
        if (package == null)
        {
            // Fails fast, because pruning without a package would remove every connection.
            throw new ArgumentNullException(nameof(package));
        }

        var ids = new List<string>();

        // Collects Ids from list elements that name a connection directly, and from resource-based
        // list elements whose resource carries a connection.
        foreach (var elem in package.Data.Elements)
        {
            var listElem = elem as ConnectionListElementInfo;
            if (listElem != null && !ids.Contains(listElem.ConnectionId) && !string.IsNullOrEmpty(listElem.ConnectionId))
            {
                // ConnectionListElementInfo directly references a connection
                ids.Add(listElem.ConnectionId);
                continue;
            }

            var resourceElem = elem as ResourceBasedReloadableListElementInfo;
            if (resourceElem != null)
            {
                // ResourceBases contain resources that may need a connection
                var cloudRes = resourceElem.Resource as ConnectionResourceInfo;
                if (cloudRes != null && !ids.Contains(cloudRes.ConnectionId) &&
                    !string.IsNullOrEmpty(cloudRes.ConnectionId))
                {
                    ids.Add(cloudRes.ConnectionId);
                }
            }
        }

        // collect ids through scripts (e.g. prefab)
        ids.AddRange(package.GetConnectionIdsUsedInScripts(packageTempFilePath));

        // collect ids from resource pages
        ids.AddRange(package.GetConnectionIdsUsedInResources());

        // collect ids from controls
        ids.AddRange(package.GetConnectionIdsUsedInControls());

        // remove unused
        var conns = this.ToArray();
        foreach (var conn in conns)
        {
            // Duplicate Ids from the different sources do no harm here, since only membership is
            // tested.
            if (!ids.Contains(conn.Id))
            {
                this.Remove(conn);
            }
        }
    }

    /// <summary>
    ///     Creates an unique connection id from baseId.
    /// </summary>
    /// <param name="baseId">The base id.</param>
    /// <returns>An unique string.</returns>
    public static string CreateUniqueIdFromString(string baseId)
    {
        return ConnectionManagerHelper.CreateUniqueIdFromString(baseId);
    }

    public bool ContainsId(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return false;
        }

        return this[id] != null;
    }

    protected override object CloneOverride()
    {
        var col = new ConnectionInfoCollection();
        foreach (var item in this)
        {
            // Each item is cloned, so the copy shares no connection instances with the original.
            var clone = item.Clone() as ConnectionInfo;
            col.Add(clone);
        }

        return col;
    }

    public string ToJson(string password)
    {
        if (!string.IsNullOrEmpty(password))
        {
            // Encryption happens in place, so after the call the collection itself holds the
            // encrypted values.
            EncryptConnections(password);
        }
        return ToJson();
    }

    private string ToJson()
    {
        return JsonHelper.SerializeConnections(this);
    }

    public void EncryptConnections(string key)
    {
        // Snapshot taken before any change. If one item fails partway, the collection is cleared
        // and refilled with these clones, so it ends up with new instances holding the old values,
        // and the error is then rethrown.
        var list = this.Clone() as ConnectionInfoCollection;
        try
        {
            foreach (var item in this)
            {
                item.EncryptConnection(key);
            }
        }
        catch
        {
            this.Clear();
            foreach (var item in list)
            {
                this.Add(item);
            }

            throw;
        }
    }

    public void DecryptConnections(string key)
    {
        // Same restore-on-failure pattern as EncryptConnections, so a wrong key leaves the values
        // as they were before the call.
        var list = this.Clone() as ConnectionInfoCollection;
        try
        {
            foreach (var item in this)
            {
                item.DecryptConnection(key);
            }
        }
        catch
        {
            this.Clear();
            foreach (var item in list)
            {
                this.Add(item);
            }

            throw;
        }
    }
}
