/*
 * Column metadata built by SqlHelper from sys.columns, with a collection whose string indexer
 * finds a column by Name through GetBySelector.
 */
namespace Obdenix.BuildingBlocks
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Data;

    [DebuggerDisplay("{Name}")]
    internal class SqlTableColumnMetadata
    {
        public string Name { get; set; }

        /// <summary>
        /// Derived from SqlType by SqlHelper.ToClrType, so value types are nullable.
        /// </summary>
        public Type ClrType { get; set; }

        public SqlDbType SqlType { get; set; }
    }

    internal class SqlTableColumnMetadataCollection : Collection<SqlTableColumnMetadata>
    {
        public SqlTableColumnMetadata this[string name]
        {
            get
            {
                return this.GetBySelector(name, i => i.Name, true);
            }
        }
    }
}
