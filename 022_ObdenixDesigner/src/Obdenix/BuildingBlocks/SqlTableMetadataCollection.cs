/*
 * Table metadata and a snapshot that pairs the table list with a map from table name to its
 * columns, as built by SqlHelper.GetTableMetadataAsync.
 */
namespace Obdenix.BuildingBlocks
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;

    [DebuggerDisplay("{Name}")]
    internal class SqlTableMetadata
    {
        public string Name { get; set; }
    }

    internal class SqlTableMetadataCollection : Collection<SqlTableMetadata>
    {
        public SqlTableMetadata this[string name]
        {
            get
            {
                return this.GetBySelector(name, i => i.Name, true);
            }
        }
    }

    internal class SqlTablesInfo
    {
        /// <summary>
        /// Copied from the Id of the ConnectionInfo the snapshot was read through.
        /// </summary>
        public string ConnectionId { get; set; }

        public SqlTableMetadataCollection Tables { get; set; }

        public Dictionary<string, SqlTableColumnMetadataCollection> TableToColumnsMap { get; set; }
    }
}
