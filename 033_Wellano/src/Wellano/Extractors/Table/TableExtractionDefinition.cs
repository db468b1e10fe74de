/*
 * Holds the settings of a table extraction (tables, joins, WHERE/HAVING/ORDER BY clauses, row
 * paging, background job options) and turns them into an extractor for the configured function
 * module. Optional settings live in nullable fields that stay null while at their default, and the
 * public properties translate between null and the default value. JSON reading goes through those
 * property setters, so validation and default mapping also apply to loaded data. RunPreview and
 * CountRows work on deep copies, so the definition they are called on is not changed. Incoming
 * tables are merged into the existing ones rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wellano.Extractors.Common;
using Wellano.Extractors.Conversion;
using ERPConnect;
using Wellano.Json;
using Wellano.Common;
using Wellano.Logging;

namespace Wellano.Extractors.Table
{
    /// <summary>
    /// A JSON-serializable, deep-copyable description of which SAP tables and fields to read and
    /// how; the extractor built from it receives this instance as its configuration.
    /// </summary>
    internal sealed class TableExtractionDefinition : JsonSerializableObject, IExtractionDefinition, IDeepCopyable
    {
        /// <summary>
        /// Static, so it is shared by every instance; only the NewExtractor(connection) overload
        /// reads it, while NewExtractorLegacy forces legacy mode on.
        /// </summary>
        public static bool LegacySupport { get; set; }

        #region Definition

        /// <summary>
        /// Each nullable field is null while its option has its default value; the property setters
        /// map the default back to null.
        /// </summary>
        private int? rowsPerPackage;
        private int? rowOffset;
        private int? rowLimit;
        private bool? adjustsCurrencyDecimals;
        /// <summary>
        /// Null means the default RFC_READ_TABLE is used; IsDefaultFunctionName relies on this
        /// field staying null rather than holding the default name.
        /// </summary>
        private string functionName;

        /// <summary>
        /// Null when no tables are set; with two or more tables the first table's name gets a
        /// suffix, e.g. tables T1 and T2 give "T1_JOIN".
        /// </summary>
        public string TechnicalName
            => Tables == null || Tables.Count == 0 ? null :
               Tables.Count == 1 ? Tables[0].Name :
               Tables[0].Name + "_JOIN";

        /// <summary>
        /// With several tables this lists every table's description, e.g. "Join of tables D1, D2".
        /// </summary>
        public string Description
            => Tables == null || Tables.Count == 0 ? null :
               Tables.Count == 1 ? Tables[0].Description :
               "Join of tables " + string.Join(", ", Tables.Select(t => t.Description).ToArray());

        public HashSet<string> EncryptedColumns { get; set; }

        /// <summary>
        /// Function module used by extractor.
        /// </summary>
        public string FunctionName
        {
            // Falls back to the default only when the stored field is null.
            get => functionName ?? "RFC_READ_TABLE";
            set
            {
                // Stored after ToUpperTrimNull, so the string comparisons in NewResultColumns and
                // CountRows see the normalized name.
                value = value.ToUpperTrimNull();
                functionName = value;
            }
        }

        /// <summary>
        /// Indicates whether extraction is using the default function module or a custom one was specified.
        /// </summary>
        public bool IsDefaultFunctionName => functionName == null;

        /// <summary>
        /// Maximum number of rows to return.
        /// </summary>
        public int RowLimit
        {
            get
            {
                return rowLimit ?? 0;
            }
            set
            {
                // Zero is stored as null; RunPreview treats a limit of 0 as unrestricted.
                if(0 > value) throw new ArgumentOutOfRangeException(nameof(value), "must not be negative");
                rowLimit = value == 0 ? default(int?) : value;
            }
        }

        /// <summary>
        /// Maximum number of rows to retrieve at once.
        /// </summary>
        public int RowsPerPackage
        {
            get
            {
                return rowsPerPackage ?? 50000;
            }
            set
            {
                if (0 > value) throw new ArgumentOutOfRangeException(nameof(value), "must not be negative");
                // Only 50000 maps to null; 0 is accepted and stored as 0, so setting 0 makes the
                // getter return 0 rather than the default.
                rowsPerPackage = value == 50000 ? default(int?) : value;
            }
        }

        /// <summary>
        /// Number of rows to skip before retrieving rows.
        /// </summary>
        public int RowOffset
        {
            get
            {
                return rowOffset ?? 0;
            }
            set
            {
                if (0 > value) throw new ArgumentOutOfRangeException(nameof(value), "must not be negative");
                // Zero offset is stored as null, so it is omitted in the same way as the other
                // defaults.
                rowOffset = value == 0 ? default(int?) : value;
            }
        }

        /// <summary>
        ///  true to run the extraction in a background job on the sap server; otherwise false,in order to run it in a dialog session on the sap server 
        /// </summary>
        public bool RunInBackgroundJob { get; set; }

        /// <summary>
        /// Timeout for sap background job in seconds, when background job is actually used.
        /// </summary>
        public int BackgroundJobTimeout
        {
            get
            {
                return this.backgroundJobTimeout;
            }
            set
            {
                //max sap background job timeout value
                var sapMaxTimeout = 3600;

                // Negative values throw, values above 3600 are clamped, e.g. 5000 becomes 3600; 0
                // is accepted as is.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(BackgroundJobTimeout), "Can't be negative.");
                }
                else if (value > sapMaxTimeout)
                {
                    this.backgroundJobTimeout = sapMaxTimeout;
                }
                else
                {
                    this.backgroundJobTimeout = value;
                }
            }
        }

        /// <summary>
        /// Default of 180 seconds; unlike the nullable options this field always holds a value.
        /// </summary>
        private int backgroundJobTimeout = 180;

        /// <summary>
        /// HAVING-clause
        /// </summary>
        public string HavingClause { get; set; }

        /// <summary>
        /// OrderByClause
        /// </summary>
        public string OrderByClause { get; set; }

        /// <summary>
        /// Tables in FROM
        /// </summary>
        public NamedList<Table> Tables { get; set; }

        /// <summary>
        /// Joins of tables (if more than one table is selected in Tables)
        /// </summary>
        public IList<Join> Joins { get; set; }

        /// <summary>
        /// Set only by the constructor or by ObjectCopyDeep.
        /// </summary>
        public bool UpdatesMetadata { get; private set; }

        public bool AdjustsCurrencyDecimals
        {
            get => adjustsCurrencyDecimals ?? false;
            // False is stored as null, so only a true value is kept in the field that gets
            // serialized.
            set => adjustsCurrencyDecimals = value ? (bool?)true : null;
        }

        /// <summary>
        /// WHERE-clause
        /// </summary>
        public string WhereClause { get; set; }

        #endregion

        #region Constructors

        public TableExtractionDefinition()
            : base()
        {
        }

        public TableExtractionDefinition(Table table)
            : this()
        {
            // Single-table definition; TechnicalName and Description then come from this table
            // alone.
            this.Tables = new NamedList<Table> { table };
        }

        public TableExtractionDefinition(Table table, bool updatesMetadata)
            : this(table)
        {
            this.UpdatesMetadata = updatesMetadata;
        }

        #endregion

        #region Methods

        public Table GetSingleTable()
        {
            // Both checks throw rather than picking the first table, so callers needing one table
            // fail fast on null or multiple tables.
            if (Tables == null) throw new InvalidOperationException("no table selected");
            if (Tables.Count != 1) throw new InvalidOperationException("Joining tables is only supported when using Z_THEO_READ_TABLE function module");
            return Tables[0];
        }

        /// <summary>
        /// Returns null, not an empty sequence, when Tables is null; client fields are excluded
        /// from every table.
        /// </summary>
        public IEnumerable<TableField> GetSelectableFields()
        {
            return Tables?
                .SelectMany(t => t.Fields)
                .Where(f => !f.IsClientField);
        }

        /// <summary>
        /// Unlike GetSelectableFields this yields an empty sequence when Tables is null; fields
        /// come in table order, then in each table's own order.
        /// </summary>
        public IEnumerable<TableField> GetSelectedFields()
        {
            if (Tables == null)
            {
                yield break;
            }

            for (var tableIndex = 0; tableIndex < Tables.Count; tableIndex++)
            {
                foreach (var tableField in Tables[tableIndex].GetSelectedFields())
                {
                    yield return tableField;
                }
            }
        }

        public IEnumerable<ResultColumn> NewResultColumns(ColumnNameConverter columnNameConverter)
        {
            // Only /THEO/READ_TABLE uses the newer aggregate metadata; every other name, including
            // the default, gets legacy metadata.
            var useLegacyAggregateMetadata = !FunctionName.Equals("/THEO/READ_TABLE");
            return GetSelectedFields().Select(f => f.NewResultColumn(columnNameConverter, AdjustsCurrencyDecimals, useLegacyAggregateMetadata));
        }

        public void RefreshMetadata(IR3Connection connection)
        {
            if (Tables == null)
            {
                return;
            }

            foreach (var table in Tables)
            {
                // Builds a fresh table by name, loads its fields from the server, then merges it
                // into the existing Table object, which stays in the list.
                var newTable = new Table(table.Name);
                newTable.RetrieveAllFields(connection, false);

                table.Merge(newTable);
            }
        }

        private IExtractor NewExtractor(IR3Connection connection, bool legacyEnabled)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            // First asks TableFunction for a match by connection and name; if that gives null,
            // creates the function module on the connection and tries again; a second null throws.
            var tableFunction = TableFunction.New(connection, FunctionName, legacyEnabled) ?? TableFunction.New(connection.CreateFunction(FunctionName), legacyEnabled);
            if (tableFunction == null) throw new InvalidOperationException($"Function module '{FunctionName}' not supported");

            return tableFunction.NewExtractor(connection, this);
        }

        public IExtractor NewExtractor(IR3Connection connection) => NewExtractor(connection, LegacySupport);

        public IExtractor NewExtractorLegacy(IR3Connection connection) => NewExtractor(connection, true);

        /// <summary>
        /// Works on a deep copy so the caller's limits and paging stay untouched; returns the
        /// result table passed to the extractor callback, or null if the callback never runs.
        /// </summary>
        public IResultTable RunPreview(IR3Connection connection, ILog logger)
        {
            // Create preview clone
            var previewExtractionDefinition = this.CopyDeep();

            // Restrict output rows to maximum of 1000
            if (1000 < previewExtractionDefinition.RowLimit || previewExtractionDefinition.RowLimit == 0)
                previewExtractionDefinition.rowLimit = 1000;

            // Package size equals the limit, so the preview is requested in one package.
            previewExtractionDefinition.RowsPerPackage = previewExtractionDefinition.RowLimit;

            // Query table content into result set
            IResultTable resultTable = null;
            // If the callback runs more than once, the last result table wins.
            previewExtractionDefinition.NewExtractor(connection).Run(t => resultTable = t, logger);

            return resultTable;
        }

        /// <summary>
        /// Counts only the first table, even when several tables are joined; a negative TABROWS
        /// value is reported as an error.
        /// </summary>
        public int EstimateRowsCount(IR3Connection connection)
        {
            if (Tables == null || !Tables.Any()) throw new InvalidOperationException($"No tables added");
            var emRead = connection.CreateFunction("EM_GET_NUMBER_OF_ENTRIES");
            var tableLines = emRead.Tables["IT_TABLES"];

            var lineIn = tableLines.AddRow();
            lineIn["TABNAME"] = Tables[0].Name;

            emRead.Execute();
            // The count is read from the first row of the same IT_TABLES table that was filled
            // before Execute.
            var returnCode = (int)tableLines.Rows[0]["TABROWS"];
            if (returnCode < 0) throw new ERPException(string.Format($"Function Module 'EM_GET_NUMBER_OF_ENTRIES' returned error code: '{returnCode}'"));

            return returnCode;
        }

        /// <summary>
        /// Builds a deep copy that selects only the first field of the first table with a COUNT
        /// aggregate, runs it, and returns the first value of the result; only the two THEO
        /// function module names are accepted.
        /// </summary>
        public int CountRows(IR3Connection connection, ILog logger = null)
        {
            if (!"Z_THEO_READ_TABLE".Equals(FunctionName) && !"/THEO/READ_TABLE".Equals(FunctionName)) throw new InvalidOperationException($"Can only count rows when using /THEO/READ_TABLE");
            int rowCount = 0;
            var extraction = this.CopyDeep();

            // Deselect all fields in tables
            // Select only first field of first table
            foreach (var table in extraction.Tables)
                foreach (var field in table.Fields)
                    field.IsSelected = false;

            var field1 = extraction.Tables.FirstOrDefault()?.Fields.FirstOrDefault();
            // A first table with no fields yields 0 without calling the server.
            if (field1 == null) return 0;
            field1.IsSelected = true;
            field1.AggregateFunction = AggregateFunction.COUNT;

            extraction.NewExtractor(connection).Run(resultTable =>
             {
                 resultTable.SelectedRowIndex = 0;
                 // Reads column 0 of row 0, the single COUNT column selected above.
                 rowCount = (int)resultTable.GetValue(0);
             }, logger);

            return rowCount;
        }

        /// <summary>
        /// Merges incoming tables by name so that their order wins: a match is merged and moved to
        /// the incoming index, otherwise the incoming table is inserted there or appended. Example:
        /// mine [A,B], theirs [B,C]: B is merged and swapped to index 0 giving [B,A], then C is
        /// inserted at index 1 giving [B,C,A].
        /// </summary>
        private void MergeTables(NamedList<Table> theirTables)
        {
            var myTables = Tables;
            // With no existing tables the incoming list is taken over as is.
            if (myTables == null)
            {
                Tables = theirTables;
                return;
            }

            if (theirTables == null || !theirTables.Any())
            {
                // nothing to merge
                return;
            }

            for (var theirTableIndex = 0; theirTableIndex < theirTables.Count; theirTableIndex++)
            {
                var theirTable = theirTables[theirTableIndex];

                int myTableIndex;
                if (myTables.TryGetIndex(theirTable.Name, out myTableIndex))
                {
                    myTables[myTableIndex].Merge(theirTable);

                    if (theirTableIndex != myTableIndex)
                    {
                        myTables.SwitchPlaces(theirTableIndex, myTableIndex);
                    }
                }
                else if (myTables.Count > theirTableIndex)
                {
                    myTables.Insert(theirTableIndex, theirTable);
                }
                else
                {
                    myTables.Add(theirTable);
                }
            }
        }
    #endregion

        #region Serialization

        /// <summary>
        /// Function which reads Json Propierties from stream and applyies them to the corresponding object (e.g.: funtionName into functionName, rowLimit into rowLimit..) 
        /// </summary>
        /// <param name="reader">JSON Stream Reader</param>
        /// <param name="member">Property name to assign</param>
        public override void ReadJsonProperty(JsonReader reader, string member)
        {
            // Values pass through the property setters, so negative numbers throw, timeouts are
            // clamped and defaults turn back into null while reading.
            switch (member)
            {
                case nameof(functionName):
                    this.FunctionName = reader.ReadString();
                    break;
                case nameof(rowLimit):
                    this.RowLimit = reader.ReadInt32();
                    break;
                case nameof(rowsPerPackage):
                    this.RowsPerPackage = reader.ReadInt32();
                    break;
                case nameof(rowOffset):
                    this.RowOffset = reader.ReadInt32();
                    break;
                case "orderByClause":
                    this.OrderByClause = reader.ReadString();
                    break;
                case "whereClause":
                    this.WhereClause = reader.ReadString();
                    break;
                case "havingClause":
                    this.HavingClause = reader.ReadString();
                    break;
                // Tables are read into a new list and merged, so tables already present keep their
                // objects and are reordered to match the file.
                case "tables":
                    var tables = new NamedList<Table>();
                    reader.AddObjects(tables);
                    MergeTables(tables);
                    break;
                case "joins":
                    // Each join is created with a reference to this definition.
                    this.Joins = reader.ReadObjects(() => new Join(this));
                    break;
                case "runInBackgroundJob":
                    this.RunInBackgroundJob = reader.ReadBoolean();
                    break;
                case "backgroundJobTimeout":
                    this.BackgroundJobTimeout = reader.ReadInt32();
                    break;
                case "adjustCurrencyDecimals":
                    this.AdjustsCurrencyDecimals = reader.ReadBoolean();
                    break;
                // Unknown member names are handed to the base class.
                default:
                    base.ReadJsonProperty(reader, member);
                    break;
            }
        }

        /// <summary>
        /// Function to write Json fields into string. It is used to save the changes into file.
        /// </summary>
        /// <param name="writer">JsonWriter where to save the fields</param>
        public override void WriteJsonFields(JsonWriter writer)
        {
            // The nullable fields are written as stored, so options at their default are written
            // as null values, while RunInBackgroundJob and BackgroundJobTimeout always carry a
            // value.
            base.WriteJsonFields(writer);
            writer.Write(nameof(functionName), functionName);
            writer.Write(nameof(rowLimit), rowLimit);
            writer.Write(nameof(rowsPerPackage), rowsPerPackage);
            writer.Write(nameof(rowOffset), rowOffset);
            writer.Write("whereClause", WhereClause);
            writer.Write("havingClause", HavingClause);
            writer.Write("orderByClause", OrderByClause);
            writer.Write("runInBackgroundJob", (bool?)RunInBackgroundJob);
            writer.Write("backgroundJobTimeout", (int?)BackgroundJobTimeout);
            writer.Write("adjustCurrencyDecimals", adjustsCurrencyDecimals);
            writer.Write("tables", Tables?.Cast<IJsonSerializable>());
            writer.Write("joins", Joins?.Cast<IJsonSerializable>());
        }

        #endregion

        #region Copy

        /// <summary>
        /// Copies through the property setters, except functionName, which is assigned to the field
        /// so a null default stays null; Joins are copied after the object so each copied join is
        /// rebound to the new definition and its copied tables.
        /// </summary>
        public object ObjectCopyDeep()
        {
            var copiedExtractionDefinition = new TableExtractionDefinition
            {
                functionName = functionName.CopyDeep(),
                HavingClause = HavingClause.CopyDeep(),
                OrderByClause = OrderByClause.CopyDeep(),
                RowLimit = RowLimit,
                RowOffset = RowOffset,
                RowsPerPackage = RowsPerPackage,
                Tables = Tables.CopyDeep(),
                UpdatesMetadata = UpdatesMetadata,
                WhereClause = WhereClause,
                RunInBackgroundJob = RunInBackgroundJob,
                BackgroundJobTimeout = BackgroundJobTimeout,
                AdjustsCurrencyDecimals = AdjustsCurrencyDecimals,
            };

            if (this.Joins != null)
            {
                copiedExtractionDefinition.Joins = new List<Join>(this.Joins.Count);
                foreach (var join in this.Joins)
                    copiedExtractionDefinition.Joins.Add(join.CopyDeepAndUpdateReferences(copiedExtractionDefinition));
            }

            return copiedExtractionDefinition;
        }

        #endregion
    }
}
