/*
 * Keeps per-project SQLite data: named variables with access flags, edge devices with their
 * data-source and title mappings, and visualization key/value properties. Most reads and writes go
 * through ExecuteCommand or ExecuteCommandAsync. Each call opens a fresh connection to the file
 * found through GetObdenixFolderFunc, switches it to WAL journaling and runs UpdateDatabase before
 * handing one command to the caller's delegate. UpdateDatabase creates or migrates tables, gated
 * by the version stored in the Metadata table and by the availability flag the host supplies
 * through the settable delegates. The edge-mapping writes pass one command object through several
 * helpers, so each helper resets its text and parameters. Failures are logged and yield default
 * results unless a caller asks for them to be rethrown.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using CryptoBase = Obdenix.Common.CryptoBase;

namespace Obdenix.Runtime
{
    /// <summary>
    /// The only mutable static state is the set of delegates below. The host replaces them to bind
    /// this helper to its active project id, its availability flag and its folder layout.
    /// </summary>
    public static class DatabaseHelper
    {
        #region VISUALIZATION_PROPERTIES
        /// <summary>
        /// Interpolated into the CREATE, SELECT, INSERT and DELETE statements for visualization
        /// properties; because it is a fixed field and not user input, those statements keep a
        /// constant table name.
        /// </summary>
        private static readonly string _visualizationPropertiesTableName = "VisualizationProperties";
        #endregion

        #region GET_ACTIVE_OBDENIX_ID
        /// <summary>
        /// Returns the ObdenixID that correspondends to the database that is used by
        /// the database functions.
        /// </summary>
        public static Func<string> GetActiveObdenixIDFunc { get; set; } = () => null;
        #endregion

        #region SET_DATABASE_AVAILABILITY

        /// <summary>
        /// Returns true if the database for the store is available.
        /// </summary>
        public static Func<bool> GetDatabaseAvailableFunc { get; set; } = () => false;

        /// <summary>
        /// Sets the current availability of the active database.
        /// </summary>
        public static Action<bool> SetDatabaseAvailableAction { get; set; } = _ => { };
        #endregion

        #region GET_OBDENIX_FOLDER
        /// <summary>
        /// Gets the directory info of the directory containing database files for a specified obdenixId.
        /// </summary>
        public static Func<string, System.IO.DirectoryInfo> GetObdenixFolderFunc { get; set; } =
            obdenixId => new System.IO.DirectoryInfo(System.IO.Path.Combine(@"c:\ProgramData\Obdenix\LocalState", "Obdenixs", obdenixId ?? string.Empty));
        #endregion

        #region VARIABLES

        /// <summary>
        /// Returns the value of a variable with a specified name from the database with all known BoxVariables, or null if the variable is not known.
        /// </summary>
        /// <param name="obdenixID">The obdenix id of the database that should be used.</param>
        /// <param name="name">The name of the variable.</param>
        /// <param name="directExternalAccess">If true, the accessibility of the variable will be observed.</param>
        public static string ReadVariableValue(string obdenixID, string name, bool directExternalAccess = false)
        {
            // The check runs on its own connection before the read. An unknown name yields an
            // accessibility with no Read bit, so an external read of a missing variable throws
            // rather than returning null.
            if (directExternalAccess)
            {
                DatabaseAccessibility access = ReadVariableAccessibility(obdenixID, name);
                // HasFlag requires the Read bit to be set; a value carrying only Write fails and
                // throws.
                if (!access.HasFlag(DatabaseAccessibility.Read))
                {
                    throw new UnauthorizedAccessException($"Reading variable {name} not allowed.");
                }
            }
            // A null or empty name returns null without opening a connection. With
            // directExternalAccess set, ReadVariableAccessibility has already returned None for
            // such a name, so the throw above happens first. Database errors are logged and give
            // null, since throws is left false.
            return !name.IsNullOrEmpty() ? ExecuteCommand(obdenixID,
                command =>
                {
                    command.CommandText = "SELECT Value FROM Variables WHERE Name=@Name;";
                    command.Parameters.AddWithValue("@Name", name);
                    using (SqliteDataReader reader = command.ExecuteReader())
                        return reader.HasRows && reader.Read() ? reader.GetString(0) : null;
                }) : null;
        }


        /// <summary>
        /// Reads the accessibility of the variable with the specified name
        /// </summary>
        /// <param name="obdenixID">The obdenixID of the database that should be used.</param>
        /// <param name="name">The name of the variable.</param>
        /// <returns>The access type of the variable.</returns>
        public static DatabaseAccessibility ReadVariableAccessibility(string obdenixID, string name)
        {
            // An empty name skips the database and reports no access at all.
            if (!name.IsNullOrEmpty())
            {
                // throws is false here, so a failing query is logged and ExecuteCommand returns
                // the enum's default value instead of raising.
                return ExecuteCommand(obdenixID,
                    command =>
                    {
                        command.CommandText = "SELECT Accessibility FROM Variables WHERE Name=@Name;";
                        command.Parameters.AddWithValue("@Name", name);
                        using (SqliteDataReader reader = command.ExecuteReader())
                            return (DatabaseAccessibility)(
                                (reader.HasRows && reader.Read()) ? reader.GetInt32(0) : 0);
                    }
                );
            }

            return DatabaseAccessibility.None;
        }

        /// <summary>
        /// Asynchronous twin of ReadVariableValue. The accessibility check still runs synchronously
        /// on a separate connection before anything is awaited.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> ReadVariableValueAsync(string obdenixID, string name, bool directExternalAccess = false)
        {
            if (directExternalAccess)
            {
                DatabaseAccessibility access = ReadVariableAccessibility(obdenixID, name);
                if (!access.HasFlag(DatabaseAccessibility.Read))
                {
                    throw new UnauthorizedAccessException($"Reading variable {name} not allowed.");
                }
            }
            return !name.IsNullOrEmpty() ? await ExecuteCommandAsync(obdenixID,
                async command =>
                {
                    command.CommandText = "SELECT Value FROM Variables WHERE Name=@Name;";
                    command.Parameters.AddWithValue("@Name", name);

                    using (var reader = await command.ExecuteReaderAsync())
                        return reader.HasRows && reader.Read() ? reader.GetString(0) : null;
                }) : null;
        }

        /// <summary>
        /// Saves the specified variable to the obdenix store asynchronously.
        /// </summary>
        /// <param name="obdenixId">The obdenixID of the database that should be used.</param>
        /// <param name="name">The name of the variable.</param>
        /// <param name="value">The value of the variable.</param>
        /// <param name="externalAccessibility">The access mode to the variable.</param>
        /// <param name="directExternalAccess">If true, the accessibility of the variable is observed.</param>
        public static async System.Threading.Tasks.Task<bool> SaveVariableValueToDatabaseAsync(string obdenixId, string name, object value,
            DatabaseAccessibility? externalAccessibility, bool directExternalAccess = false)
        {
            // Writing requires the Write bit of the stored accessibility, so a variable that does
            // not exist yet cannot be created through external access.
            if (directExternalAccess)
            {
                DatabaseAccessibility access = ReadVariableAccessibility(obdenixId, name);
                if (!access.HasFlag(DatabaseAccessibility.Write))
                {
                    throw new UnauthorizedAccessException($"Writing variable {name} not allowed.");
                }
            }
            // The name check sits inside the delegate, so an empty name still opens the connection
            // and runs the schema update before returning false. A logged failure also ends as
            // false, the default of bool.
            return await ExecuteCommandAsync(obdenixId, async command =>
            {
                if (!name.IsNullOrEmpty())
                {
                    // The transaction mostly matters for the two-statement branch, so the insert
                    // and the update commit together.
                    using (SqliteTransaction transaction = command.Connection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        // With an accessibility given, it is written as well. Without one, only the
                        // value is written; an existing row keeps its Accessibility, a new row gets 0.
                        if (externalAccessibility != null)
                        {
                            // INSERT OR REPLACE swaps the whole row, so the given accessibility
                            // overwrites any stored one.
                            command.CommandText = "INSERT OR REPLACE INTO Variables (Name, Value, Accessibility) VALUES (@Name, @Value, @Accessibility);";
                            command.Parameters.AddWithValue("@Name", name);
                            // A null value is stored as an empty string, never as NULL.
                            command.Parameters.AddWithValue("@Value", value?.ToString() ?? string.Empty);
                            command.Parameters.AddWithValue("@Accessibility", (int)externalAccessibility.Value);
                        }
                        else
                        {
                            // Both statements read the same @Name and @Value bindings. The INSERT
                            // creates a missing row with the column default for Accessibility; the
                            // UPDATE then sets Value whether the row was new or not.
                            command.CommandText = "INSERT OR IGNORE INTO Variables (Name, Value) VALUES (@Name, @Value); UPDATE Variables SET Value=@Value WHERE Name=@Name;";
                            command.Parameters.AddWithValue("@Name", name);
                            command.Parameters.AddWithValue("@Value", value?.ToString() ?? string.Empty);
                        }
                        await command.ExecuteNonQueryAsync();
                        // Commit comes only after the statement succeeded. If execution throws,
                        // the transaction is disposed uncommitted and its changes are rolled back.
                        transaction.Commit();
                        return true;
                    };

                }

                return false;
            }).ConfigureAwait(false);
        }
        #endregion VARIABLES

        #region EGDE_MAPPING

        /// <summary>
        /// Reads the stored ObdenixEdgeDevices for a certain ObdenixID and Datasource.
        /// </summary>
        /// <param name="obdenixId">The obdenixID of the database that should be used.</param>
        /// <param name="datasourceName">The source of the Obdenix Edge Device.</param>
        /// <param name="titles">A specific title of the objects to fetch.</param>
        /// <param name="exportCredentials">True if credentials should be exported in the result objects.</param>
        public static async System.Threading.Tasks.Task<Dictionary<string, ObdenixEdgeMappingObjectCollection>> GetEdgeDevicesAsync(string obdenixId, string datasourceName = null,
                                                                                List<string> titles = null, bool exportCredentials = false)
        {
            // Checked before the delegate, so this exception reaches the caller even though errors
            // inside the delegate are rethrown too.
            if (string.IsNullOrEmpty(obdenixId))
                throw new ArgumentNullException(nameof(obdenixId));

            // Builds one placeholder per title. For three titles the text is "(@Title0, @Title1,
            // @Title2)"; the values are bound later to the same names.
            string titlesString = string.Empty;
            if (titles != null && titles.Any())
            {
                titlesString = "(@Title0";
                for (int t = 1; t < titles.Count; ++t)
                {
                    titlesString += $@", @Title{t}";
                }

                titlesString += ")";
            }
            // The trailing true argument makes database errors propagate instead of being logged
            // into a null result.
            return await ExecuteCommandAsync(obdenixId, async command =>
            {
                // Column positions used below: 1 EdgeType, 2 EdgeId, 3 Hostname, 4 IpAddress, 5
                // Username, 6 Password, 7 UseIpAddress, 8 Port, 9 Title, 10 DatasourceName.
                command.CommandText = "SELECT Rowid, EdgeType, EdgeId, Hostname, IpAddress, Username, Password, UseIpAddress, Port, Title, DatasourceName" +
                                      " FROM ObdenixEdgeMapping" +
                                      " INNER JOIN ObdenixEdge" +
                                      " ON ObdenixEdgeMapping.Edge=ObdenixEdge.Rowid";
                // The title filter is added only when at least one title was passed; otherwise
                // every mapping is returned.
                if (!string.IsNullOrEmpty(titlesString))
                {
                    command.CommandText += $@" WHERE ObdenixEdgeMapping.Title IN {titlesString}";
                    // Binds each title to the placeholder with the same index, built above from
                    // the same list.
                    for (int t = 0; t < titles.Count; ++t)
                    {
                        command.Parameters.AddWithValue($"@Title{t}", titles[t]);
                    }
                }

                // Narrows the result to mappings of one data source.
                if (!string.IsNullOrEmpty(datasourceName))
                {
                    command.CommandText += $@" AND ObdenixEdgeMapping.DatasourceName=@DatasourceName";
                    command.Parameters.AddWithValue("@DatasourceName", datasourceName);
                }

                command.CommandText += ';';

                using (SqliteDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false))
                {
                    Dictionary<string, ObdenixEdgeMappingObjectCollection> edgeMapping = new Dictionary<string, ObdenixEdgeMappingObjectCollection>();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Credentials start as empty strings, so they stay blank unless
                            // exportCredentials asks for them.
                            ObdenixEdgeDevice device = new ObdenixEdgeDevice
                            {
                                EdgeType = (ObdenixEdgeType)reader.GetInt32(1),
                                EdgeId = reader.GetString(2),
                                Hostname = reader.GetValue(3) == DBNull.Value ? null : reader.GetString(3),
                                IPAddress = reader.GetValue(4) == DBNull.Value ? null : reader.GetString(4),
                                Username = string.Empty,
                                Password = string.Empty,
                                UseIpAddress = reader.GetValue(7) == DBNull.Value ? null : reader.GetBoolean(7),
                                Port = reader.GetValue(8) == DBNull.Value ? null : reader.GetInt32(8),
                            };

                            // The stored password was encrypted by AddOrUpdateEdgeAsync through
                            // CryptoBase.EncryptText and is decrypted here.
                            if (exportCredentials)
                            {
                                device.Username = reader.GetString(5);
                                device.Password = CryptoBase.DecryptText(reader.GetString(6));
                            }

                            // Column 10 is DatasourceName. The dictionary is therefore keyed by
                            // data source, and each object's Name holds the Title column.
                            string title = reader.GetString(10);
                            // The first row of a data source creates its collection; later rows of
                            // the same source append to it.
                            if (!edgeMapping.ContainsKey(title))
                            {
                                edgeMapping.Add(title, new ObdenixEdgeMappingObjectCollection());
                            }

                            edgeMapping[title].Add(new ObdenixEdgeMappingObject
                                {
                                    Name = reader.GetString(9),
                                    Device = device
                                }
                            );
                        }
                    }

                    // With no matching rows the dictionary is empty, not null.
                    return edgeMapping;
                }
            }, true);
        }

        /// <summary>
        /// Adds or updates data connection mappings for Obdenix Edges in the database
        /// </summary>
        public static async System.Threading.Tasks.Task AddOrUpdateEdgeMappingAsync(string obdenixId, Dictionary<string, ObdenixEdgeMappingObjectCollection> edgeMapping)
        {
            if (string.IsNullOrEmpty(obdenixId))
                throw new ArgumentNullException(nameof(obdenixId));
            if (edgeMapping == null)
                throw new ArgumentNullException(nameof(edgeMapping));

            // throws is left false, so a failure is logged and not reported to the caller.
            // Statements already run stay applied, because nothing wraps them in one transaction.
            await ExecuteCommandAsync<object>(obdenixId, async command =>
            {
                // VACUUM, which the clear and the clean-up below run, cannot run inside a
                // transaction, so the statements run one by one.
                {
                    // All mappings of every data source are deleted first, so the passed
                    // dictionary replaces the whole mapping table instead of merging into it.
                    await ClearEdgeTitleMapAsync(obdenixId, command);

                    foreach (var dsPair in edgeMapping)
                    {
                        foreach (ObdenixEdgeMappingObject edgeMappingObject in dsPair.Value)
                        {
                            // Entries without a device are skipped and leave no mapping for their
                            // title.
                            if (edgeMappingObject.Device != null)
                            {
                                // Returns the Rowid of the matching existing edge or of the newly
                                // inserted one, so several titles can point to the same edge row.
                                long? edgeDbId = await AddOrUpdateEdgeAsync(obdenixId, edgeMappingObject.Device, command).ConfigureAwait(false);
                                // A null id, when no row can be found for the device, leaves that
                                // title unmapped.
                                if (edgeDbId is long edgeId)
                                {
                                    // The dictionary key is written as the data source and the
                                    // object's Name as the title.
                                    await AddToEdgeTitleMapAsync(obdenixId, dsPair.Key, edgeMappingObject.Name, edgeId, command);
                                }
                            }
                        }
                    }

                    // Runs after all mappings exist, so only edges no current mapping references
                    // are removed.
                    await CleanObdenixEdgeTableAsync(obdenixId, command).ConfigureAwait(false);
                }

                // Nothing is returned; T is object only to fit the generic ExecuteCommandAsync.
                return null;
            });
        }

        /// <summary>
        /// Adds a new ObdenixEdge to the database
        /// </summary>
        private static async System.Threading.Tasks.Task<long?> AddOrUpdateEdgeAsync(string obdenixId, ObdenixEdgeDevice pbEdge, SqliteCommand command)
        {
            // An empty id raises ArgumentException here, not ArgumentNullException as in the
            // sibling helpers.
            if (string.IsNullOrEmpty(obdenixId))
                throw new ArgumentException(nameof(obdenixId));
            if (pbEdge == null)
                throw new ArgumentNullException(nameof(pbEdge));

            // The same command object is reused across calls; the parameters of the lookup are
            // cleared, as a name bound twice fails the statement.
            long? edgeDbId = await GetObdenixEdgeDbIdAsync(obdenixId, pbEdge, command).ConfigureAwait(false);
            command.Parameters.Clear();
            // No match means INSERT, and SQLite assigns a new Rowid. A match means REPLACE with
            // the found Rowid, which overwrites the row in place and keeps its id.
            if (edgeDbId == null)
            {
                command.CommandText =
                    @"INSERT INTO ObdenixEdge (EdgeType, EdgeId, Hostname, IpAddress, Username, Password, UseIpAddress, Port) VALUES (@EdgeType, @EdgeId, @Hostname, @IpAddress, @Username, @Password, @UseIpAddress, @Port);";
            }
            else
            {
                // REPLACE has no column list, so the values must follow the column order of the
                // ObdenixEdge CREATE TABLE: Rowid, EdgeType, EdgeId, Hostname, IpAddress,
                // Username, Password, UseIpAddress, Port.
                command.CommandText =
                    @"REPLACE INTO ObdenixEdge VALUES (@Rowid, @EdgeType, @EdgeId, @Hostname, @IpAddress, @Username, @Password, @UseIpAddress, @Port);";
                command.Parameters.AddWithValue("@Rowid", edgeDbId);
            }

            command.Parameters.AddWithValue("@EdgeType", (int)pbEdge.EdgeType);
            // EdgeId is NOT NULL in the table, so a missing id is stored as an empty string.
            command.Parameters.AddWithValue("@EdgeId", pbEdge.EdgeId ?? string.Empty);
            // Hostname and IpAddress become SQL NULL when absent. The table's CHECK rejects a row
            // where both are NULL, and that failure surfaces as an exception from the execute
            // below.
            command.Parameters.AddWithValue("@Hostname", pbEdge.Hostname ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@IpAddress", pbEdge.IPAddress ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@Username", pbEdge.Username);
            // Only the password is encrypted before storage; the username is stored as given.
            command.Parameters.AddWithValue("@Password", CryptoBase.EncryptText(pbEdge.Password));
            command.Parameters.AddWithValue("@UseIpAddress", pbEdge.UseIpAddress ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@Port", pbEdge.Port ?? (object)DBNull.Value);

            await command.ExecuteNonQueryAsync().ConfigureAwait(false);
            // After an INSERT the new Rowid is found by running the same lookup again. That lookup
            // clears the parameters and rewrites the command text first. If it finds nothing, null
            // is returned.
            edgeDbId = edgeDbId ?? await GetObdenixEdgeDbIdAsync(obdenixId, pbEdge, command).ConfigureAwait(false);

            return edgeDbId;
        }

        /// <summary>
        /// Returns the Rowid of a obdenix edge
        /// </summary>
        private static async Task<long?> GetObdenixEdgeDbIdAsync(string obdenixId, ObdenixEdgeDevice obdenixEdge, SqliteCommand command)
        {
            if (string.IsNullOrEmpty(obdenixId))
                throw new ArgumentNullException(nameof(obdenixId));
            // A null device gives null, which the caller treats as no edge.
            if (obdenixEdge == null)
                return null;

            command.Parameters.Clear();
            // The trailing space is needed, because the WHERE clause is appended directly.
            command.CommandText = "SELECT Rowid FROM ObdenixEdge ";
            // A non-empty EdgeId alone decides the match; host, address and port are then ignored.
            if (!string.IsNullOrEmpty(obdenixEdge.EdgeId))
            {
                command.CommandText += $@"WHERE EdgeId is @EdgeId;";
                command.Parameters.AddWithValue("@EdgeId", obdenixEdge.EdgeId);
            }
            else
            {
                string hostWhereClause = string.Empty;
                // The matching depends on which host fields are set. With only an IP address set,
                // the clause is "IpAddress=@IpAddress". With only a hostname, it is
                // "Hostname=@Hostname". With both set, a row matching either one is taken.
                if (obdenixEdge.Hostname == null)
                {
                    hostWhereClause = $@"IpAddress=@IpAddress";
                    command.Parameters.AddWithValue("@IpAddress", obdenixEdge.IPAddress);
                }
                else if (obdenixEdge.IPAddress == null)
                {
                    hostWhereClause = $@"Hostname=@Hostname";
                    command.Parameters.AddWithValue("@Hostname", obdenixEdge.Hostname);
                }
                else
                {
                    hostWhereClause = $@"(Hostname=@Hostname OR IpAddress=@IpAddress)";
                    command.Parameters.AddWithValue("@Hostname", obdenixEdge.Hostname);
                    command.Parameters.AddWithValue("@IpAddress", obdenixEdge.IPAddress);
                }

                string portWhereClause = string.Empty;
                // The port narrows the match only when set. A device without a port matches rows
                // with any port.
                if (obdenixEdge.Port is int port)
                {
                    portWhereClause = $@" AND Port=@Port";
                    command.Parameters.AddWithValue("@Port", port);
                }

                command.CommandText += $"WHERE {hostWhereClause}{portWhereClause};";
            }

            using (SqliteDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false))
            {
                // Only the first matching row is used, even if several rows satisfy the clause.
                if (reader.HasRows && reader.Read())
                    return reader.GetInt64(0);
            }

            return null;
        }




        /// <summary>
        /// Removes unused Obdenix Edge rows if they are no longer needed.
        /// </summary>
        public static async Task CleanObdenixEdgeTableAsync(string obdenixId, SqliteCommand command)
        {
            if (string.IsNullOrEmpty(obdenixId))
                throw new ArgumentNullException(nameof(obdenixId));

            // The LEFT JOIN keeps edges with no mapping row, for which ObdenixEdgeMapping.Edge is
            // NULL, and those edges are deleted. VACUUM then compacts the database file.
            command.CommandText =
                @"DELETE FROM ObdenixEdge WHERE Rowid IN(SELECT ObdenixEdge.Rowid FROM ObdenixEdge LEFT JOIN ObdenixEdgeMapping ON ObdenixEdge.Rowid=ObdenixEdgeMapping.Edge WHERE ObdenixEdgeMapping.Edge IS NULL); VACUUM;";
            await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds a new mapping to the ObdenixEdgeMapping table
        /// </summary>
        private static async Task AddToEdgeTitleMapAsync(string obdenixId, string datasourceName, string title, long edgeDbId, SqliteCommand command)
        {
            if (string.IsNullOrEmpty(obdenixId))
                throw new ArgumentNullException(nameof(obdenixId));
            if (string.IsNullOrEmpty(title))
                throw new ArgumentNullException(nameof(title));

            // Parameters left over from the edge statements are removed before the new ones are
            // bound.
            command.Parameters.Clear();
            // No column list is given, so values follow the table order DatasourceName, Title,
            // Edge. The primary key (DatasourceName, Title) rejects a second mapping of the same
            // title within one data source.
            command.CommandText = $@"INSERT INTO ObdenixEdgeMapping VALUES (@DatasourceName, @Title, @EdgeDbId);";
            command.Parameters.AddWithValue("@DatasourceName", datasourceName);
            command.Parameters.AddWithValue("@Title", title);
            command.Parameters.AddWithValue("@EdgeDbId", edgeDbId);
            await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Clears the ObdenixEdgeMapping table to add new items.
        /// </summary>
        private static async Task<int> ClearEdgeTitleMapAsync(string obdenixId, SqliteCommand command)
        {
            if (string.IsNullOrEmpty(obdenixId))
                throw new ArgumentNullException(nameof(obdenixId));

            // Deletes every mapping row regardless of data source. VACUUM then compacts the file.
            command.CommandText = $@"DELETE FROM ObdenixEdgeMapping; VACUUM";

            // The result is the affected-row count that ExecuteNonQueryAsync reports for the
            // batch.
            var res = await command.ExecuteNonQueryAsync().ConfigureAwait(false);

            return res;
        }
        #endregion EDGE_MAPPING

        #region DATABASE_ACCESS
        /// <summary>
        /// Executes the specified database operation on a new connection of
        /// the Runtime.s underlying database and returns the operation's result value.
        /// </summary>
        /// <typeparam name="T">The result type of the operation.</typeparam>
        /// <param name="obdenixID">The obdenix id of the database that should be used.</param>
        /// <param name="operation">The operation to execute.</param>
        /// <param name="throws">If throws is true, exceptions are rethrown instead of logged.</param>
        /// <returns>The result value.</returns>
        public static T ExecuteCommand<T>(string obdenixID, Func<SqliteCommand, T> operation, bool throws = false)
        {
            // This check runs outside the try blocks, so whatever it raises reaches the caller
            // regardless of throws.
            obdenixID.ThrowIfNullOrWhiteSpace(nameof(obdenixID));
            // A null operation skips the database entirely and returns default(T).
            if (operation != null)
            {
                try
                {
                    // GetDatabaseFilename throws when the project folder is missing. That
                    // exception lands in the outer catch and is rethrown only when throws is true.
                    using (SqliteConnection db = new SqliteConnection(GetDatabaseFilename(obdenixID)))
                    {
                        db.Open();
                        using (var conn = db.CreateCommand())
                        {
                            // journal_mode=WAL is stored in the database file, while synchronous
                            // applies only to this connection, so both run on every open.
                            conn.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;";
                            conn.ExecuteNonQuery();

                            // The schema is checked before the operation runs, so the operation
                            // can assume its tables exist.
                            UpdateDatabase(obdenixID, db);

                            try
                            {
                                return operation(conn);
                            }
                            catch (Exception exc)
                            {
                                // With throws false, the failure is logged and control falls
                                // through to the default(T) return at the end.
                                if (throws) { throw; }
                                Log.Error(exc);
                            }
                            finally
                            {
                                // When the database is not the active project's, every connection
                                // pool is cleared, so pooled connections to that file are not kept
                                // open after the call.
                                if (GetActiveObdenixIDFunc() != obdenixID)
                                {
                                    SqliteConnection.ClearAllPools();
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    if (throws) { throw; }
                    Log.Error(exc);
                }
            }

            return default(T);
        }

        /// <summary>
        /// Executes the specified database operation asynchronous on a new connection of
        /// the Runtime.s underlying database and returns the operation's result value.
        /// </summary>
        /// <typeparam name="T">The result type of the operation.</typeparam>
        /// <param name="obdenixID">The obdenix id of the database that should be used.</param>
        /// <param name="operation">The operation to execute.</param>
        /// <param name="throws">If throws is true, exceptions are rethrown instead of logged.</param>
        /// <returns>The result value.</returns>
        public static async System.Threading.Tasks.Task<T> ExecuteCommandAsync<T>(string obdenixID, Func<SqliteCommand, System.Threading.Tasks.Task<T>> operation, bool throws = false)
        {
            obdenixID.ThrowIfNullOrWhiteSpace(nameof(obdenixID));
            if (operation != null)
            {
                try
                {
                    using (SqliteConnection db = new SqliteConnection(GetDatabaseFilename(obdenixID)))
                    {
                        await db.OpenAsync();
                        using (var command = db.CreateCommand())
                        {
                            command.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;";
                            command.ExecuteNonQuery();

                            UpdateDatabase(obdenixID, db);

                            try
                            {
                                return await operation(command);
                            }
                            catch (Exception exc)
                            {
                                if (throws) { throw; }
                                Log.Error(exc);
                            }
                            finally
                            {
                                // Runs after the awaited operation finished or failed, just as in
                                // the synchronous version.
                                if (GetActiveObdenixIDFunc() != obdenixID)
                                {
                                    SqliteConnection.ClearAllPools();
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    if (throws) { throw; }
                    Log.Error(exc);
                }
            }

            return default(T);
        }

        /// <summary>
        /// Updates the database specified by the obdenixID and the db connection.
        /// </summary>
        /// <param name="obdenixID">The ID of the database.</param>
        /// <param name="db">The database connection.</param>
        private static void UpdateDatabase(string obdenixID, SqliteConnection db)
        {
            // A call is in sync when the id is empty or equals the active project id. Trace with
            // active "A": a call for "B" runs UpdateTables every time and never touches the flag.
            // The first call for "A" while the flag is false runs UpdateTables and sets the flag;
            // later calls for "A" skip the update.
            bool isInSync = string.IsNullOrEmpty(obdenixID) || obdenixID.Equals(GetActiveObdenixIDFunc());
            if (!isInSync || !GetDatabaseAvailableFunc())
            {
                // A failed update throws, which the calling ExecuteCommand or ExecuteCommandAsync
                // logs or rethrows according to throws.
                if (!UpdateTables(db))
                {
                    throw new InvalidOperationException("Unable to create database tables for Obdenix.");
                }

                if (isInSync)
                {
                    SetDatabaseAvailableAction(true);
                }
            }
        }

        /// <summary>
        /// Updates the database tables.
        /// </summary>
        /// <returns>True if successful.</returns>
        private static bool UpdateTables(SqliteConnection db)
        {
            try
            {
                using (SqliteCommand command = db.CreateCommand())
                {
                    // New databases get the Accessibility column directly. Older ones receive it
                    // through the ALTER TABLE branch below.
                    command.CommandText =
                        @"CREATE TABLE IF NOT EXISTS Variables (Name NVARCHAR(200) PRIMARY KEY, Value NVARCHAR(8192) NULL, Accessibility INTEGER DEFAULT 0);";
                    command.ExecuteNonQuery();
                }

                // Null means no recorded version could be read, for instance because the Metadata
                // table does not exist yet.
                ProductVersion accessedVersion = ReadMetadata(db);
                // Databases with no recorded version, or last accessed by version 2.18.0.0.0 or
                // lower, get the Accessibility column check and the edge tables.
                if (accessedVersion == null || accessedVersion <= new ProductVersion(2, 18, 0, 0, 0))
                {
                    try
                    {
                        using (SqliteCommand command = db.CreateCommand())
                        {
                            // A probe query: it succeeds when the Accessibility column exists and
                            // throws a SqliteException when it does not.
                            command.CommandText = @"SELECT Accessibility FROM Variables;";
                            SqliteDataReader readCommand = command.ExecuteReader();
                            readCommand.Dispose();
                        }
                    }
                    catch (SqliteException exc)
                    {
                        // Error code 1 is SQLite's generic error code, which a missing column
                        // raises. Any other code is rethrown, ends the update and makes
                        // UpdateTables return false.
                        if (exc.SqliteErrorCode == 1) // no such column "Accessibility
                        {
                            using (SqliteCommand command = db.CreateCommand())
                            {
                                // NOT NULL DEFAULT 0 fills every existing row with 0.
                                command.CommandText =
                                    @"ALTER TABLE Variables ADD COLUMN Accessibility INTEGER NOT NULL DEFAULT 0;";
                                command.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }

                    using (SqliteCommand command = db.CreateCommand())
                    {
                        // The CHECK clause requires at least one of Hostname and IpAddress in
                        // every row.
                        command.CommandText =
                            @"CREATE TABLE IF NOT EXISTS ObdenixEdge (Rowid INTEGER PRIMARY KEY, EdgeType INTEGER NOT NULL, EdgeId NVARCHAR(200) NOT NULL, Hostname NVARCHAR(200) NULL, IpAddress NVARCHAR(200) NULL, Username NVARCHAR(200) NOT NULL, Password NVARCHAR(200) NOT NULL, UseIpAddress BOOLEAN NULL, Port INTEGER NULL, CHECK (Hostname IS NOT NULL OR IPAddress IS NOT NULL));";
                        command.ExecuteNonQuery();
                    }

                    using (SqliteCommand command = db.CreateCommand())
                    {
                        // The composite primary key allows one mapping per title within each data
                        // source.
                        command.CommandText =
                            @"CREATE TABLE IF NOT EXISTS ObdenixEdgeMapping (DatasourceName STRING NOT NULL, Title STRING NOT NULL, Edge INTEGER NULL, PRIMARY KEY(DatasourceName, Title), FOREIGN KEY (Edge) REFERENCES ObdenixEdge (Rowid) ON DELETE SET NULL );";
                        command.ExecuteNonQuery();
                    }
                }

                // Databases with no recorded version, or below 3.4.0.18.0, get the visualization
                // properties table.
                if (accessedVersion == null || accessedVersion < new ProductVersion(3, 4, 0, 18, 0))
                {
                    using (SqliteCommand command = db.CreateCommand())
                    {
                        command.CommandText =
                            $"CREATE TABLE IF NOT EXISTS {_visualizationPropertiesTableName} (Key NVARCHAR(200) PRIMARY KEY, Value NVARCHAR(200) NOT NULL);";
                        command.ExecuteNonQuery();
                    }
                }

                // Records the running version. The next call therefore reads a version at or above
                // both thresholds and skips those branches, while the Variables CREATE above still
                // runs on every update.
                WriteMetadata(db, VersionHelper.GetCurrentVersion());
                return true;
            }
            catch (Exception exc)
            {
                // Any failure is logged and turned into false, which UpdateDatabase converts into
                // an InvalidOperationException.
                Log.Error(exc);
            }

            return false;
        }

        /// <summary>
        /// Reads the current metadata from the database.
        /// </summary>
        private static ProductVersion ReadMetadata(SqliteConnection db)
        {
            // Every exception is swallowed, including a missing Metadata table, and the method
            // then returns null.
            try
            {
                using (SqliteCommand command = db.CreateCommand())
                {
                    command.CommandText = "SELECT Key, Value FROM Metadata WHERE Key='LastAccessedVersion';";
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        string value = (reader.HasRows && reader.Read()) ? reader.GetString(1) : null;
                        return new ProductVersion(value);
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Writes metadata into the database.
        /// </summary>
        private static void WriteMetadata(SqliteConnection db, ProductVersion accessedVersion)
        {
            // These argument checks sit outside the try, so they throw instead of being logged.
            if (db == null)
                throw new ArgumentNullException(nameof(db));
            if (accessedVersion == null)
                throw new ArgumentNullException(nameof(accessedVersion));
            try
            {
                using (SqliteCommand command = db.CreateCommand())
                {
                    // Metadata is created here, on the first write. A brand-new database therefore
                    // reads no version on its first update and runs every migration branch.
                    command.CommandText =
                        "CREATE TABLE IF NOT EXISTS Metadata (Key NVARCHAR(200) PRIMARY KEY, Value NVARCHAR(8192) NOT NULL);";
                    command.ExecuteNonQuery();
                }

                using (SqliteCommand command = db.CreateCommand())
                {
                    command.CommandText =
                        "INSERT OR REPLACE INTO Metadata (Key, Value) VALUES (\"LastAccessedVersion\", @Version);";
                    command.Parameters.AddWithValue("@Version", accessedVersion.ToString());
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception exc)
            {
                // Failures are only logged; UpdateTables still reports success afterwards.
                Log.Error(exc);
            }
        }

        /// <summary>
        /// Reads the value of the specified visualization property.
        /// </summary>
        /// <param name="obdenixId">The obdenixID of the database that should be used.</param>
        /// <param name="key">The property key.</param>
        public static string ReadVisualizationProperty(string obdenixId, string key)
        {
            // Missing arguments give an empty string. An unknown key, or a logged database error,
            // gives null instead.
            if (string.IsNullOrEmpty(obdenixId) || string.IsNullOrEmpty(key))
                return string.Empty;

            return ExecuteCommand(obdenixId,
                command =>
                {
                    command.CommandText =
                        $"SELECT Value FROM {_visualizationPropertiesTableName} WHERE Key=@Key;";
                    command.Parameters.AddWithValue("@Key", key);

                    using (SqliteDataReader reader = command.ExecuteReader())
                        return reader.HasRows && reader.Read() ? reader.GetString(0) : null;
                });
        }

        /// <summary>
        /// Writes a new value or deletes an entry for the specified visuzalization property to the data visaulization database.
        /// </summary>
        /// <param name="obdenixId">The obdenixID of the database that should be used.</param>
        /// <param name="key">The property key.</param>
        /// <param name="value">The property value. If value is null, entry is deleted.</param>
        public static void WriteVisualizationProperty(string obdenixId, string key, string value)
        {
            if (string.IsNullOrEmpty(obdenixId))
                throw new ArgumentNullException(nameof(obdenixId));
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));

            // if value is set
            if (!string.IsNullOrEmpty(value))
            {
                // An empty string counts as no value, so it deletes the entry just as null does.
                ExecuteCommand<int>(obdenixId,
                    command =>
                    {
                        command.CommandText =
                            $"INSERT OR REPLACE INTO {_visualizationPropertiesTableName} (Key, Value) VALUES (@Key, @Value);";
                        command.Parameters.AddWithValue("@Key", key);
                        command.Parameters.AddWithValue("@Value", value);
                        return command.ExecuteNonQuery();
                    });
            }
            else
            {
                // otherwise remove entry in database
                ExecuteCommand(obdenixId,
                    command =>
                    {
                        // Deleting a key that is not stored affects no rows and raises nothing.
                        command.CommandText =
                            $"DELETE FROM {_visualizationPropertiesTableName} WHERE Key=@Key;";
                        command.Parameters.AddWithValue("@Key", key);
                        return command.ExecuteNonQuery();
                    });
            }
        }

        public static void PerformCheckpoint(string obdenixID)
        {
            // GetDatabaseFilename throws FileNotFoundException when the project folder is missing;
            // nothing here catches it.
            using (SqliteConnection db = new SqliteConnection(GetDatabaseFilename(obdenixID)))
            {
                db.Open();
                using (var conn = db.CreateCommand())
                {
                    conn.CommandText = "PRAGMA wal_checkpoint(FULL);";
                    conn.ExecuteNonQuery();
                }

                // The explicit Close comes before the using block disposes the connection.
                db.Close();
            }
        }

        /// <summary>
        /// Checks if the database file exists for the specified obdenixId.
        /// </summary>
        /// <param name="obdenixId">The obdenixID of the database that should be used.</param>
        public static bool ExistsObdenixDatabase(string obdenixId)
        {
            // Entry 0 of GetDatabaseFiles is the main .db file; the -shm and -wal files are not
            // checked.
            obdenixId.ThrowIfNullOrWhiteSpace(nameof(obdenixId));
            return GetDatabaseFiles(obdenixId)[0].Exists;
        }

        /// <summary>
        /// Gets a list of all database files.
        /// </summary>
        public static List<System.IO.FileInfo> GetDatabaseFiles(string obdenixId)
        {
            obdenixId.ThrowIfNullOrWhiteSpace(nameof(obdenixId));
            // The order is main file, shared-memory file, WAL file. The FileInfo objects only
            // describe paths; the files may not exist.
            return new List<System.IO.FileInfo>
                   {
                       new System.IO.FileInfo(System.IO.Path.Combine(GetObdenixFolderFunc(obdenixId).FullName,
                                              $"{obdenixId}.db")),
                       new System.IO.FileInfo(System.IO.Path.Combine(GetObdenixFolderFunc(obdenixId).FullName,
                                              $"{obdenixId}.db-shm")),
                       new System.IO.FileInfo(System.IO.Path.Combine(GetObdenixFolderFunc(obdenixId).FullName,
                                              $"{obdenixId}.db-wal")),
                   };
        }

        /// <summary>
        /// Gets the database read and write flags.
        /// </summary>
        public static DatabaseAccessibility ParseAccessibility(bool canRead, bool canWrite)
        {
            // For example, (true, false) gives Read, (false, true) gives Write alone, and (true,
            // true) gives Read | Write.
            var accessibility = canRead ? DatabaseAccessibility.Read : DatabaseAccessibility.None;
            accessibility = canWrite ? accessibility | DatabaseAccessibility.Write : accessibility;
            return accessibility;
        }
        #endregion DATABASE_ACCESS

        private static string GetDatabaseFilename(string obdenixID)
        {
            // Only the folder must exist. A missing .db file inside it is created when the
            // connection opens, because the connection string sets no mode that forbids creation.
            string currentLocalStateFolder = GetObdenixFolderFunc(obdenixID).FullName;
            if (!System.IO.Directory.Exists(currentLocalStateFolder))
            {
                throw new System.IO.FileNotFoundException(
                    $"Obdenix Project with ID {obdenixID} could not be found on the Obdenix Box.");
            }

            // The file name matches entry 0 of GetDatabaseFiles.
            return $"Filename={System.IO.Path.Combine(currentLocalStateFolder, obdenixID + ".db")}";
        }
    }
}
