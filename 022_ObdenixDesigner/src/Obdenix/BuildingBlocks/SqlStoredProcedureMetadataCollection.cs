/*
 * Holds stored procedure metadata and a snapshot that pairs a procedure list with a map from
 * procedure name to parameters. Both collections add a string indexer that looks entries up by
 * Name through GetBySelector.
 */
namespace Obdenix.BuildingBlocks
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Data;

    [DebuggerDisplay("{Name}")]
    internal class SqlStoredProcedureMetadata
    {
        public string Name { get; set; }
    }

    internal class SqlStoredProcedureMetadataCollection : Collection<SqlStoredProcedureMetadata>
    {
        public SqlStoredProcedureMetadata this[string name]
        {
            get
            {
                return this.GetBySelector(name, i => i.Name, true);
            }
        }
    }

    [DebuggerDisplay("{Name}")]
    internal class SqlStoredProcedureParameterMetadata
    {
        public string Name { get; set; }

        public bool Output { get; set; }

        /// <summary>
        /// As filled by SqlHelper, this is the catalog max_length, so it is -1 for max-sized types
        /// and 4 for the RETVAL entry.
        /// </summary>
        public short Length { get; set; }

        public Type ClrType { get; set; }

        public SqlDbType SqlType { get; set; }
    }

    internal class SqlStoredProcedureParameterMetadataCollection : Collection<SqlStoredProcedureParameterMetadata>
    {
        public SqlStoredProcedureParameterMetadata this[string name]
        {
            get
            {
                return this.GetBySelector(name, i => i.Name, true);
            }
        }
    }

    internal class SqlStoredProceduresInfo
    {
        public string ConnectionId { get; set; }

        public SqlStoredProcedureMetadataCollection StoredProcedures { get; set; }

        /// <summary>
        /// Each collection follows parameter_id order and may end with RETVAL.
        /// </summary>
        public Dictionary<string, SqlStoredProcedureParameterMetadataCollection> StoredProcedureToParametersMap { get; set; }
    }
}
