/*
 * Provides per-project SQLite storage: each call opens a fresh connection to the project's .db
 * file, switches it to WAL journaling, runs the schema migration and then hands a single command
 * to a caller-supplied delegate. Variable reads and writes, visualization properties and the
 * edge-device tables all go through ExecuteCommand or ExecuteCommandAsync, which log and swallow
 * failures unless throws is set. The edge helpers share one command and transaction supplied by
 * AddOrUpdateEdgeMappingAsync and run in a fixed order: clear the title map, upsert and map each
 * device, prune unmapped devices, commit, then vacuum. Migration progress is kept in a Metadata
 * table and, for the currently open project, in the viewer engine's DatabaseAvailable flag.
 */
using Microsoft.Data.Sqlite;
using Obdenix.Common;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Holds no instance state; the only shared state is the viewer engine's DatabaseAvailable
    /// flag, which UpdateDatabase reads and sets.
    /// </summary>
    public static class DatabaseHelper
    {
        /// <summary>
        /// The table name is spliced into SQL text by interpolation, because SQL identifiers cannot
        /// be bound as parameters; the create, read, write and delete statements all use this one
        /// constant.
        /// </summary>
        private static readonly string _visualizationPropertiesTableName = "VisualizationProperties";

        /// <summary>
        /// Returns the stored text of a variable, or null when the name is empty, no row matches,
        /// or the query fails and is logged by ExecuteCommand.
        /// </summary>
        public static string ReadVariableValue(string obdenixID, string name, bool directExternalAccess = false)
        {
            // The permission check runs before the empty-name test, so an empty name with
            // directExternalAccess reads the accessibility as None and throws instead of returning
            // null.
            if (directExternalAccess)
            {
                var accessibility = ReadVariableAccessibility(obdenixID, name);
                if (!accessibility.HasFlag(DatabaseAccessibility.Read))
                {
                    // Thrown outside ExecuteCommand, so it always reaches the caller rather than
                    // being logged and swallowed.
                    throw new UnauthorizedAccessException($"Reading variable {name} not allowed.");
                }
            }

            if (!name.IsNullOrEmpty())
            {
                return ExecuteCommand(obdenixID, command =>
                {
                    command.CommandText = @"SELECT Value FROM Variables WHERE Name=@Name;";
                    command.Parameters.AddWithValue("@Name", name);
                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first matching row is read; Name is the primary key, so at most
                        // one can exist.
                        return (reader.HasRows && reader.Read()) ? reader.GetString(0) : null;
                    }
                });
            }

            return null;
        }

        /// <summary>
        /// Returns the Accessibility flags of a variable as stored in its integer column; callers
        /// test them with HasFlag for Read or Write.
        /// </summary>
        public static DatabaseAccessibility ReadVariableAccessibility(string obdenixID, string name)
        {
            if (!name.IsNullOrEmpty())
            {
                return ExecuteCommand(obdenixID, command =>
                {
                    command.CommandText = @"SELECT Accessibility FROM Variables WHERE Name=@Name;";
                    command.Parameters.AddWithValue("@Name", name);
                    using (var reader = command.ExecuteReader())
                    {
                        // A missing row is cast from 0 rather than returned as an explicit enum
                        // member, so unknown names get no flags at all.
                        return (DatabaseAccessibility)((reader.HasRows && reader.Read()) ? reader.GetInt32(0) : 0);
                    }
                });
            }

            return DatabaseAccessibility.None;
        }

        /// <summary>
        /// Async twin of ReadVariableValue with the same null rules; note that the accessibility
        /// check is still the synchronous query.
        /// </summary>
        public static async Task<string> ReadVariableValueAsync(string obdenixID, string name, bool directExternalAccess = false)
        {
            if (directExternalAccess)
            {
                var accessibility = ReadVariableAccessibility(obdenixID, name);
                if (!accessibility.HasFlag(DatabaseAccessibility.Read))
                {
                    throw new UnauthorizedAccessException($"Reading variable {name} not allowed.");
                }
            }

            if (!name.IsNullOrEmpty())
            {
                return await ExecuteCommandAsync(obdenixID, async command =>
                {
                    command.CommandText = @"SELECT Value FROM Variables WHERE Name=@Name;";
                    command.Parameters.AddWithValue("@Name", name);
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        return (reader.HasRows && reader.Read()) ? reader.GetString(0) : null;
                    }
                });
            }

            return null;
        }

        /// <summary>
        /// Writes the value as its ToString() text, and null is stored as an empty string. With an
        /// accessibility, the row is fully replaced including its permissions. Without one, only
        /// the value is written; an existing row keeps its Accessibility, a new row gets 0. Returns
        /// false for an empty name and default(false) when the write fails and is logged.
        /// </summary>
        public static async Task<bool> SaveVariableValueToDatabaseAsync(string obdenixId, string name, object value, DatabaseAccessibility? externalAccessibility, bool directExternalAccess = false)
        {
            // The check reads the existing row's flags, so a direct external write is judged by
            // the permissions already stored for that name, not by externalAccessibility.
            if (directExternalAccess)
            {
                var accessibility = ReadVariableAccessibility(obdenixId, name);
                if (!accessibility.HasFlag(DatabaseAccessibility.Write))
                {
                    throw new UnauthorizedAccessException($"Writing variable {name} not allowed.");
                }
            }

            return await ExecuteCommandAsync(obdenixId, async command =>
            {
                // The empty-name test sits inside the delegate, so a connection is still opened
                // and the migration still runs before false is returned.
                if (!name.IsNullOrEmpty())
                {
                    // The transaction makes the two statements of the value-only branch commit
                    // together, so a row is never left inserted without its value update.
                    using (var transaction = command.Connection.BeginTransaction())
                    {
                        command.Transaction = transaction;

                        if (externalAccessibility.HasValue)
                        {
                            // INSERT OR REPLACE deletes and rewrites the whole row, so the given
                            // accessibility overwrites whatever permissions were stored before.
                            command.CommandText = @"INSERT OR REPLACE INTO Variables (Name, Value, Accessibility) VALUES (@Name, @Value, @Accessibility);";
                            command.Parameters.AddWithValue("@Name", name);
                            // The value is stored as its ToString text, for example the integer 42
                            // becomes "42".
                            command.Parameters.AddWithValue("@Value", value?.ToString() ?? string.Empty);
                            command.Parameters.AddWithValue("@Accessibility", (int)externalAccessibility.Value);
                        }
                        else
                        {
                            // INSERT OR IGNORE creates the row only when the name is new, taking
                            // the column default Accessibility of 0; the following UPDATE then
                            // sets the value in both cases while leaving existing permissions
                            // untouched.
                            command.CommandText = @"INSERT OR IGNORE INTO Variables (Name, Value) VALUES (@Name, @Value); UPDATE Variables SET Value=@Value WHERE Name=@Name;";
                            command.Parameters.AddWithValue("@Name", name);
                            command.Parameters.AddWithValue("@Value", value?.ToString() ?? string.Empty);
                        }

                        // The same parameters serve both statements of the text, since SQLite
                        // binds @Name and @Value by name for each.
                        await command.ExecuteNonQueryAsync();
                        transaction.Commit();

                        return true;
                    }
                }

                return false;
            }).ConfigureAwait(false);
        }

        #region ObdenixEdge

        /// <summary>
        /// Returns edge devices grouped by data source name, each entry listing the mapped titles
        /// and their device. Passing throws: true lets database errors reach the caller instead of
        /// yielding null.
        /// </summary>
        public static async Task<Dictionary<string, ObdenixEdgeMappingObjectCollection>> GetEdgeDevicesAsync(string obdenixId, string datasourceName = null, List<string> titles = null, bool exportCredentials = false)
        {
            if (string.IsNullOrEmpty(obdenixId)) throw new ArgumentNullException(nameof(obdenixId));

            // Builds one placeholder per title, for example three titles give "(@Title0, @Title1,
            // @Title2)", and the values are bound in the same index order further down.
            var titlesString = string.Empty;
            if (titles != null && titles.Any())
            {
                titlesString = "(@Title0";
                for (var i = 1; i < titles.Count; i++)
                {
                    titlesString += ", @Title" + i;
                }
                titlesString += ")";
            }

            return await ExecuteCommandAsync(obdenixId, async command =>
            {
                // The column indices read below follow this SELECT order: 1 EdgeType, 2 EdgeId, 3
                // Hostname, 4 IpAddress, 5 Username, 6 Password, 7 UseIpAddress, 8 Port, 9 Title,
                // 10 DatasourceName.
                command.CommandText = "SELECT Rowid, EdgeType, EdgeId, Hostname, IpAddress, Username, Password, UseIpAddress, Port, Title, DatasourceName"
                    + " FROM ObdenixEdgeMapping INNER JOIN ObdenixEdge ON ObdenixEdgeMapping.Edge=ObdenixEdge.Rowid";
                if (!string.IsNullOrEmpty(titlesString))
                {
                    command.CommandText += " WHERE ObdenixEdgeMapping.Title IN " + titlesString;
                    for (var i = 0; i < titles.Count; i++)
                    {
                        command.Parameters.AddWithValue("@Title" + i, titles[i]);
                    }
                }

                if (!string.IsNullOrEmpty(datasourceName))
                {
                    command.CommandText += " AND ObdenixEdgeMapping.DatasourceName=@DatasourceName";
                    command.Parameters.AddWithValue("@DatasourceName", datasourceName);
                }

                command.CommandText += ";";

                using (var reader = await command.ExecuteReaderAsync().ConfigureAwait(false))
                {
                    var map = new Dictionary<string, ObdenixEdgeMappingObjectCollection>();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Nullable columns are checked against DBNull first because the typed
                            // getters cannot return null; credentials start empty so they are left
                            // out unless requested.
                            var edgeDevice = new ObdenixEdgeDevice()
                            {
                                EdgeType = (ObdenixEdgeType)reader.GetInt32(1),
                                EdgeId = reader.GetString(2),
                                Hostname = reader.GetValue(3) == DBNull.Value ? null : reader.GetString(3),
                                IPAddress = reader.GetValue(4) == DBNull.Value ? null : reader.GetString(4),
                                Username = string.Empty,
                                Password = string.Empty,
                                UseIpAddress = reader.GetValue(7) == DBNull.Value ? null : (bool?)reader.GetBoolean(7),
                                Port = reader.GetValue(8) == DBNull.Value ? null : (int?)reader.GetInt32(8),
                            };

                            // Only with exportCredentials is the stored password decrypted and the
                            // username copied into the result.
                            if (exportCredentials)
                            {
                                edgeDevice.Username = reader.GetString(5);
                                edgeDevice.Password = CryptoBase.DecryptText(reader.GetString(6));
                            }

                            // Rows are grouped by data source; the first row for a data source
                            // creates its collection and later rows append to it.
                            var dataSourceName = reader.GetString(10);
                            if (!map.ContainsKey(dataSourceName))
                            {
                                map.Add(dataSourceName, new ObdenixEdgeMappingObjectCollection());
                            }
                            // The mapping's Title becomes the object's Name, mirroring how
                            // AddOrUpdateEdgeMappingAsync writes edgeMappingObject.Name into the
                            // Title column.
                            map[dataSourceName].Add(new ObdenixEdgeMappingObject
                            {
                                Name = reader.GetString(9),
                                Device = edgeDevice,
                            });
                        };
                    }

                    return map;
                }
            }, throws: true);
        }

        /// <summary>
        /// Writes a new edge device to the ObdenixEdge table and maps them to the respective titles in ObdenixEdgeMapping.
        /// If the particular edge device already exists, it will be overwritten.
        /// </summary>
        /// <param name="obdenixId">string</param>
        /// <param name="edgeMapping">Dictionary<string, ObdenixEdgeMappingObjectCollection></param>
        /// <returns></returns>
        public static async Task AddOrUpdateEdgeMappingAsync(string obdenixId, Dictionary<string, ObdenixEdgeMappingObjectCollection> edgeMapping)
        {
            // Both arguments are checked before any connection is opened.
            if (string.IsNullOrEmpty(obdenixId)) throw new ArgumentNullException(obdenixId);
            if (edgeMapping == null) throw new ArgumentNullException(nameof(edgeMapping));

            // Uses object as the result type only because ExecuteCommandAsync needs one; the
            // delegate returns null. With throws left false, a failure is logged, and the
            // uncommitted transaction is rolled back when it is disposed.
            await ExecuteCommandAsync<object>(obdenixId, async command =>
            {
                // Every helper called below reuses this command, so each of them must leave
                // command.Transaction set to take part in the transaction.
                using (var transaction = command.Connection.BeginTransaction())
                {
                    command.Transaction = transaction;

                    // Both this and CleanObdenixEdgeTableAsync append VACUUM to their DELETE only
                    // outside a transaction, so VACUUM runs once after the commit below.
                    await ClearEdgeTitleMapAsync(obdenixId, command);

                    // The whole mapping is rebuilt from the dictionary: any title not present in
                    // edgeMapping stays deleted after the clear above. A repeated title within one
                    // data source would violate the mapping table's primary key and make the
                    // insert throw.
                    foreach (var dsPair in edgeMapping)
                    {
                        foreach (var edgeMappingObject in dsPair.Value)
                        {
                            // Mapping objects without a device are skipped, so their titles end up
                            // unmapped.
                            if (edgeMappingObject.Device != null)
                            {
                                long? edgeDbId = await AddOrUpdateEdgeAsync(obdenixId, edgeMappingObject.Device, command).ConfigureAwait(false);
                                if (edgeDbId != null)
                                {
                                    await AddToEdgeTitleMapAsync(obdenixId, dsPair.Key, edgeMappingObject.Name, (long)edgeDbId, command);
                                }
                            }
                        }
                    }
                    
                    // Runs after all mappings are written, so only devices that no title
                    // references any more are deleted.
                    await CleanObdenixEdgeTableAsync(obdenixId, command).ConfigureAwait(false);

                    transaction.Commit();

                    // Detached from the finished transaction because SQLite cannot run VACUUM
                    // inside a transaction.
                    command.Transaction = null;
                    command.CommandText = @"VACUUM;";
                    await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                }

                return null;
            });
        }

        /// <summary>
        /// Looks up the device by identity (see GetObdenixEdgeDbIdAsync), then inserts it or
        /// replaces it under the same Rowid so existing references stay valid. Returns the row id,
        /// read back by a second lookup after an insert. The password is encrypted before storing.
        /// </summary>
        private static async Task<long?> AddOrUpdateEdgeAsync(string obdenixId, ObdenixEdgeDevice pbEdge, SqliteCommand command)
        {
            // Resolves the device's row id, then inserts a new row or rewrites the existing one,
            // as described in the summary.
            if (string.IsNullOrEmpty(obdenixId)) throw new ArgumentException(nameof(obdenixId));
            if (pbEdge == null) throw new ArgumentNullException(nameof(pbEdge));

            var edgeDbId = await GetObdenixEdgeDbIdAsync(obdenixId, pbEdge, command).ConfigureAwait(false);

            if (edgeDbId == null)
            {
                command.CommandText = @"INSERT INTO ObdenixEdge (EdgeType, EdgeId, Hostname, IpAddress, Username, Password, UseIpAddress, Port)"
                    + " VALUES (@EdgeType, @EdgeId, @Hostname, @IpAddress, @Username, @Password, @UseIpAddress, @Port);";
            }
            else
            {
                // Positional REPLACE relies on the column order of the ObdenixEdge definition in
                // UpdateTables.
                command.CommandText = @"REPLACE INTO ObdenixEdge VALUES (@Rowid, @EdgeType, @EdgeId, @Hostname, @IpAddress, @Username, @Password, @UseIpAddress, @Port);";
                command.Parameters.AddWithValue("@Rowid", edgeDbId);
            }

            // Null Hostname, IpAddress, UseIpAddress and Port are bound as DBNull so the columns
            // stay NULL; a null EdgeId is stored as an empty string to satisfy its NOT NULL
            // column.
            command.Parameters.AddWithValue("@EdgeType", (int)pbEdge.EdgeType);
            command.Parameters.AddWithValue("@EdgeId", pbEdge.EdgeId ?? string.Empty);
            command.Parameters.AddWithValue("@Hostname", (object)pbEdge.Hostname ?? DBNull.Value);
            command.Parameters.AddWithValue("@IpAddress", (object)pbEdge.IPAddress ?? DBNull.Value);
            command.Parameters.AddWithValue("@Username", pbEdge.Username);
            // Only the encrypted form of the password is written; GetEdgeDevicesAsync decrypts it
            // when credentials are exported.
            command.Parameters.AddWithValue("@Password", CryptoBase.EncryptText(pbEdge.Password));
            command.Parameters.AddWithValue("@UseIpAddress", (object)pbEdge.UseIpAddress ?? DBNull.Value);
            command.Parameters.AddWithValue("@Port", (object)pbEdge.Port ?? DBNull.Value);

            await command.ExecuteNonQueryAsync().ConfigureAwait(false);
            // After an update the known id is returned directly; after an insert the identity
            // lookup is run again to fetch the new Rowid.
            return edgeDbId ?? (await GetObdenixEdgeDbIdAsync(obdenixId, pbEdge, command).ConfigureAwait(false));
        }

        /// <summary>
        /// Finds a stored device by identity and returns its Rowid, or null when none matches or
        /// the device is null.
        /// </summary>
        private static async Task<long?> GetObdenixEdgeDbIdAsync(string obdenixId, ObdenixEdgeDevice obdenixEdge, SqliteCommand command)
        {
            if (string.IsNullOrEmpty(obdenixId)) throw new ArgumentNullException(nameof(obdenixId));
            if (obdenixEdge == null) return null;

            command.CommandText = "SELECT Rowid FROM ObdenixEdge ";
            // A non-empty EdgeId is the identity on its own; otherwise the device is matched by
            // hostname and/or IP address, narrowed by port when one is given.
            if (!string.IsNullOrEmpty(obdenixEdge.EdgeId))
            {
                command.CommandText += "WHERE EdgeId is @EdgeId;";
                command.Parameters.AddWithValue("@EdgeId", obdenixEdge.EdgeId);
            }
            else
            {
                var hostnameString = string.Empty;
                // Example: Hostname "box1", IPAddress null and Port 8080 give "SELECT Rowid FROM
                // ObdenixEdge WHERE Hostname=@Hostname AND Port=@Port;". When both hostname and IP
                // are set, either one matching is enough.
                if (obdenixEdge.Hostname == null)
                {
                    hostnameString = "IpAddress=@IpAddress";
                    command.Parameters.AddWithValue("@IpAddress", obdenixEdge.IPAddress);
                }
                else if (obdenixEdge.IPAddress == null)
                {
                    hostnameString = "Hostname=@Hostname";
                    command.Parameters.AddWithValue("@Hostname", obdenixEdge.Hostname);
                }
                else
                {
                    hostnameString = "(Hostname=@Hostname OR IpAddress=@IpAddress)";
                    command.Parameters.AddWithValue("@Hostname", obdenixEdge.Hostname);
                    command.Parameters.AddWithValue("@IpAddress", obdenixEdge.IPAddress);
                }

                var portString = string.Empty;
                if (obdenixEdge.Port != null)
                {
                    portString = " AND Port=@Port";
                    command.Parameters.AddWithValue("@Port", obdenixEdge.Port);
                }

                command.CommandText += "WHERE " + hostnameString + portString + ";";
            }

            using (var reader = await command.ExecuteReaderAsync().ConfigureAwait(false))
            {
                // Only the first matching row is used if several stored devices fit the criteria.
                return (reader.HasRows && reader.Read()) ? (long?)reader.GetInt64(0) : null;
            }
        }

        /// <summary>
        /// Deletes all unmapped ObdenixEdges from the database
        /// </summary>
        /// <param name="obdenixId"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public static async Task CleanObdenixEdgeTableAsync(string obdenixId, SqliteCommand command)
        {
            if (string.IsNullOrEmpty(obdenixId)) throw new ArgumentNullException(nameof(obdenixId));

            // The LEFT JOIN keeps devices with no mapping row, where the joined Edge column is
            // NULL, and those are the rows deleted; VACUUM is appended only when no transaction is
            // active, because it cannot run inside one.
            command.CommandText = @"DELETE FROM ObdenixEdge WHERE Rowid IN(SELECT ObdenixEdge.Rowid FROM ObdenixEdge LEFT JOIN ObdenixEdgeMapping ON ObdenixEdge.Rowid=ObdenixEdgeMapping.Edge WHERE ObdenixEdgeMapping.Edge IS NULL);"
                + (command.Transaction == null ? " VACUUM;" : string.Empty);
            await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds one title-to-device row; the positional VALUES follow the mapping table's column
        /// order DatasourceName, Title, Edge.
        /// </summary>
        private static async Task AddToEdgeTitleMapAsync(string obdenixId, string datasourceName, string title, long edgeDbId, SqliteCommand command)
        {
            if (string.IsNullOrEmpty(obdenixId)) throw new ArgumentNullException(nameof(obdenixId));
            if (string.IsNullOrEmpty(title)) throw new ArgumentNullException(nameof(title));

            command.CommandText = @"INSERT INTO ObdenixEdgeMapping VALUES (@DatasourceName, @Title, @EdgeDbId);";
            command.Parameters.AddWithValue("@DatasourceName", datasourceName);
            command.Parameters.AddWithValue("@Title", title);
            command.Parameters.AddWithValue("@EdgeDbId", edgeDbId);

            await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes every mapping row and returns the count reported by ExecuteNonQuery; as in the
        /// cleanup method, VACUUM is added only outside a transaction.
        /// </summary>
        private static async Task<int> ClearEdgeTitleMapAsync(string obdenixId, SqliteCommand command)
        {
            if (string.IsNullOrEmpty(obdenixId)) throw new ArgumentNullException(nameof(obdenixId));

            command.CommandText = command.Transaction == null ? @"DELETE FROM ObdenixEdgeMapping; VACUUM" : @"DELETE FROM ObdenixEdgeMapping;";
            return await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        }

        #endregion

        /// <summary>
        /// Opens a new connection for each call and disposes it afterwards, so nothing is held open
        /// between calls. Returns the delegate's result, or default(T) when operation is null or
        /// any step fails with throws false.
        /// </summary>
        public static T ExecuteCommand<T>(string obdenixID, Func<SqliteCommand, T> operation, bool throws = false)
        {
            obdenixID.ThrowIfNullOrWhiteSpace(nameof(obdenixID));

            if (operation != null)
            {
                try
                {
                    using (var db = new SqliteConnection(GetDatabaseFilename(obdenixID)))
                    {
                        db.Open();

                        using (var command = db.CreateCommand())
                        {
                            // Every connection sets WAL journaling and NORMAL sync before work
                            // starts; WAL is why GetDatabaseFiles also lists the -shm and -wal
                            // companion files.
                            command.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;";
                            command.ExecuteNonQuery();

                            // The migration runs before the delegate so every operation sees the
                            // current schema; when it fails the InvalidOperationException falls to
                            // the outer catch.
                            UpdateDatabase(obdenixID, db);

                            try
                            {
                                return operation(command);
                            }
                            catch (Exception ex)
                            {
                                if (throws)
                                {
                                    throw;
                                }
                                else
                                {
                                    Log.Error(ex);
                                }
                            }
                            finally
                            {
                                // For a project other than the one currently loaded in the viewer,
                                // all pooled SQLite connections are cleared, so no pooled handle
                                // stays open on that other project's file.
                                if (RuntimePage.Current.ViewerEngine.ObdenixID != obdenixID)
                                {
                                    SqliteConnection.ClearAllPools();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (throws)
                    {
                        throw;
                    }
                    else
                    {
                        Log.Error(ex);
                    }
                }
            }

            return default;
        }

        public static async Task<T> ExecuteCommandAsync<T>(string obdenixID, Func<SqliteCommand, Task<T>> operation, bool throws = false)
        {
            obdenixID.ThrowIfNullOrWhiteSpace(nameof(obdenixID));

            if (operation != null)
            {
                try
                {
                    using (var db = new SqliteConnection(GetDatabaseFilename(obdenixID)))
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
                            catch (Exception ex)
                            {
                                if (throws)
                                {
                                    throw;
                                }
                                else
                                {
                                    Log.Error(ex);
                                }
                            }
                            finally
                            {
                                if (RuntimePage.Current.ViewerEngine.ObdenixID != obdenixID)
                                {
                                    SqliteConnection.ClearAllPools();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (throws)
                    {
                        throw;
                    }
                    else
                    {
                        Log.Error(ex);
                    }
                }
            }

            return default;
        }

        /// <summary>
        /// For the currently loaded project the migration runs once and DatabaseAvailable then
        /// skips it; for any other project ID it runs on every call. A null or empty ID counts as
        /// current, though both execute methods reject whitespace IDs first.
        /// </summary>
        private static void UpdateDatabase(string obdenixID, SqliteConnection db)
        {
            bool currentVersion = String.IsNullOrEmpty(obdenixID) || obdenixID.Equals(RuntimePage.Current.ViewerEngine.ObdenixID);
            if (!(currentVersion && RuntimePage.Current.ViewerEngine.DatabaseAvailable))
            {
                if (!UpdateTables(db))
                {
                    // Thrown when UpdateTables reports failure, after it has already logged the
                    // cause.
                    throw new InvalidOperationException("Unable to create database tables for Obdenix.");
                }

                // The flag is set only for the current project, so other projects are migrated
                // again next time.
                if (currentVersion)
                {
                    RuntimePage.Current.ViewerEngine.DatabaseAvailable = true;
                }
            }
        }

        /// <summary>
        /// Adjusts the database if ObdenixCore version changes
        /// and write currently used version to database
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        private static bool UpdateTables(SqliteConnection db)
        {
            // Any failure in the migration steps is logged and turned into false, which
            // UpdateDatabase converts into an exception.
            try
            {
                using (var command = db.CreateCommand())
                {
                    command.CommandText = @"CREATE TABLE IF NOT EXISTS Variables (Name NVARCHAR(200) PRIMARY KEY, Value NVARCHAR(8192) NULL, Accessibility INTEGER DEFAULT 0);";
                    command.ExecuteNonQuery();
                }

                // A null version means the Metadata table could not be read, as on a database that
                // has never been migrated, so every step below runs.
                var lastAccessedVersion = ReadMetadata(db);
                // For databases last opened at version 2.18.0.0.0 or older, the Accessibility
                // column and the two edge tables are ensured; the CREATE statements are
                // idempotent, so repeating them is harmless.
                if (lastAccessedVersion == null || lastAccessedVersion <= new ProductVersion(2, 18, 0, 0, 0))
                {
                    try
                    {
                        using (var command = db.CreateCommand())
                        {
                            command.CommandText = @"SELECT Accessibility FROM Variables;";
                            // This probe only tests whether the Accessibility column exists; the
                            // reader is disposed at once without reading.
                            command.ExecuteReader().Dispose();
                        }
                    }
                    catch (SqliteException sqlite_ex)
                    {
                        // SQLite's generic error code 1 is raised, among other cases, for an
                        // unknown column, so the column is added; any other SQLite error aborts
                        // the migration.
                        if (sqlite_ex.SqliteErrorCode == 1)
                        {
                            using (var command = db.CreateCommand())
                            {
                                command.CommandText = @"ALTER TABLE Variables ADD COLUMN Accessibility INTEGER NOT NULL DEFAULT 0;";
                                command.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }

                    using (var command = db.CreateCommand())
                    {
                        // The CHECK constraint requires at least one of Hostname or IpAddress,
                        // which is what GetObdenixEdgeDbIdAsync matches on when EdgeId is empty.
                        command.CommandText = @"CREATE TABLE IF NOT EXISTS ObdenixEdge (Rowid INTEGER PRIMARY KEY, EdgeType INTEGER NOT NULL, EdgeId NVARCHAR(200) NOT NULL,"
                            + " Hostname NVARCHAR(200) NULL, IpAddress NVARCHAR(200) NULL, Username NVARCHAR(200) NOT NULL, Password NVARCHAR(200) NOT NULL, UseIpAddress BOOLEAN NULL,"
                            + " Port INTEGER NULL, CHECK (Hostname IS NOT NULL OR IPAddress IS NOT NULL));";
                        command.ExecuteNonQuery();
                    }

                    using (var command = db.CreateCommand())
                    {
                        // Edge is the foreign key into ObdenixEdge.Rowid. Rows left with a null
                        // Edge are dropped by the INNER JOIN in GetEdgeDevicesAsync.
                        command.CommandText = @"CREATE TABLE IF NOT EXISTS ObdenixEdgeMapping (DatasourceName STRING NOT NULL, Title STRING NOT NULL, Edge INTEGER NULL,"
                            + " PRIMARY KEY(DatasourceName, Title), FOREIGN KEY (Edge) REFERENCES ObdenixEdge (Rowid) ON DELETE SET NULL );";
                        command.ExecuteNonQuery();
                    }
                }

                // Versions below 3.4.0.18.0 gain the VisualizationProperties table.
                if (lastAccessedVersion == null || lastAccessedVersion < new ProductVersion(3, 4, 0, 18, 0))
                {
                    using (var command = db.CreateCommand())
                    {
                        command.CommandText = $"CREATE TABLE IF NOT EXISTS {_visualizationPropertiesTableName} (Key NVARCHAR(200) PRIMARY KEY, Value NVARCHAR(200) NOT NULL);";
                        command.ExecuteNonQuery();
                    }
                }
                

                // Recording the running version here makes the version-gated steps above skip on
                // later openings of this file.
                WriteMetadata(db, VersionHelper.GetCurrentVersion());

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads how Obdenix had last accessed the database file
        /// and returns as a <see cref="ProductVersion"/>
        /// </summary>
        /// <param name="db"></param>
        private static ProductVersion ReadMetadata(SqliteConnection db)
        {
            // Any failure, such as the Metadata table not existing yet, yields null so that
            // UpdateTables runs every step.
            try
            {
                using (var command = db.CreateCommand())
                {
                    command.CommandText = @"SELECT Key, Value FROM Metadata WHERE Key='LastAccessedVersion';";

                    using (var reader = command.ExecuteReader())
                    {
                        return new ProductVersion((reader.HasRows && reader.Read()) ? reader.GetString(1) : null);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the used version of Obdenix to the database table Metadata.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="accessedVersion">Version of ObdenixCore.dll used to access the database</param>
        private static void WriteMetadata(SqliteConnection db, ProductVersion accessedVersion)
        {
            // Null arguments throw before the try, so they are not caught by the logging below.
            if (db == null) throw new ArgumentNullException(nameof(db));
            if (accessedVersion == null) throw new ArgumentNullException(nameof(accessedVersion));

            try
            {
                using (var command = db.CreateCommand())
                {
                    // The Metadata table is created here on first write, which is why ReadMetadata
                    // can fail on a database never migrated before.
                    command.CommandText = @"CREATE TABLE IF NOT EXISTS Metadata (Key NVARCHAR(200) PRIMARY KEY, Value NVARCHAR(8192) NOT NULL);";
                    command.ExecuteNonQuery();
                }

                using (var command = db.CreateCommand())
                {
                    // There is one LastAccessedVersion row, replaced on each migration; a write
                    // failure is only logged, so UpdateTables still reports success.
                    command.CommandText = @"INSERT OR REPLACE INTO Metadata (Key, Value) VALUES (""LastAccessedVersion"", @Version);";
                    command.Parameters.AddWithValue("@Version", accessedVersion.ToString());
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Returns the Value of the given key from the VisualizationProperties table.
        /// <br>Returns null, if the key can't be found.</br>
        /// </summary>
        public static string ReadVisualizationProperty(string obdenixId, string key)
        {
            // An empty ID or key returns string.Empty without touching the database, while a key
            // that is not found, or a failed query, returns null.
            if (string.IsNullOrEmpty(obdenixId) || string.IsNullOrEmpty(key))  return string.Empty;

            return ExecuteCommand(obdenixId, command =>
            {
                command.CommandText = @$"SELECT Value FROM {_visualizationPropertiesTableName} WHERE Key=@Key;";
                command.Parameters.AddWithValue("@Key", key);
                using (var reader = command.ExecuteReader())
                {
                    return reader.HasRows && reader.Read() ? reader.GetString(0) : null;
                }
            });
        }

        /// <summary>
        /// Inserts or replaces a key-value pair in the VisualizationProperties table.
        /// <br>If the value is null, the key will be deleted in the table.</br>
        /// </summary>
        public static void WriteVisualizationProperty(string obdenixId, string key, string value)
        {
            // Both arguments are required and checked before any connection is opened.
            if (string.IsNullOrEmpty(obdenixId)) throw new ArgumentNullException(nameof(obdenixId));
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException(nameof(key));

            // An empty string is treated like null: both remove the key instead of writing it.
            if (!string.IsNullOrEmpty(value))
            {
                ExecuteCommand(obdenixId, command =>
                {
                    command.CommandText = @$"INSERT OR REPLACE INTO {_visualizationPropertiesTableName} (Key, Value) VALUES (@Key, @Value);";
                    command.Parameters.AddWithValue("@Key", key);
                    command.Parameters.AddWithValue("@Value", value);

                    // The affected-row count is returned only to give the delegate a result type;
                    // the outer call discards it.
                    return command.ExecuteNonQuery();
                });
                return;
            }

            ExecuteCommand(obdenixId, command =>
            {
                // Deleting a key that does not exist changes no rows and raises no error.
                command.CommandText = @$"DELETE FROM {_visualizationPropertiesTableName} WHERE Key=@Key;";
                command.Parameters.AddWithValue("@Key", key);

                return command.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Forces a full WAL checkpoint, copying the write-ahead log into the main .db file. Unlike
        /// the execute methods it runs no migration and catches nothing, so a missing project
        /// folder or SQLite error reaches the caller.
        /// </summary>
        public static void PerformCheckpoint(string obdenixID)
        {
            using (var db = new SqliteConnection(GetDatabaseFilename(obdenixID)))
            {
                db.Open();
                using (var command = db.CreateCommand())
                {
                    command.CommandText = "PRAGMA wal_checkpoint(FULL);";
                    command.ExecuteNonQuery();
                }
                db.Close();
            }
        }

        /// <summary>
        /// Checks only the main .db file, the first entry of GetDatabaseFiles, not its WAL
        /// companions.
        /// </summary>
        public static bool ExistsObdenixDatabase(string obdenixId)
        {
            obdenixId.ThrowIfNullOrWhiteSpace(nameof(obdenixId));

            return GetDatabaseFiles(obdenixId)[0].Exists;
        }

        /// <summary>
        /// Returns the main database file followed by its WAL shared-memory and write-ahead log
        /// files, all in the project folder; a FileInfo is returned even when the file does not
        /// exist.
        /// </summary>
        public static List<FileInfo> GetDatabaseFiles(string obdenixId)
        {
            obdenixId.ThrowIfNullOrWhiteSpace(nameof(obdenixId));

            return new List<FileInfo>
            {
                new FileInfo(Path.Combine(FolderHelper.GetObdenixFolder(obdenixId).FullName, obdenixId + ".db")),
                new FileInfo(Path.Combine(FolderHelper.GetObdenixFolder(obdenixId).FullName, obdenixId + ".db-shm")),
                new FileInfo(Path.Combine(FolderHelper.GetObdenixFolder(obdenixId).FullName, obdenixId + ".db-wal"))
            };
        }

        /// <summary>
        /// Combines the two booleans into flags; for example canRead true and canWrite true give
        /// Read | Write, and both false give None.
        /// </summary>
        public static DatabaseAccessibility ParseAccessibility(bool canRead, bool canWrite)
        {
            DatabaseAccessibility rtrn = canRead ? DatabaseAccessibility.Read : DatabaseAccessibility.None;
            rtrn = canWrite ? rtrn | DatabaseAccessibility.Write : rtrn;

            return rtrn;
        }

        /// <summary>
        /// Builds the connection string for the project's database; the folder must exist,
        /// otherwise FileNotFoundException is thrown before any connection is attempted.
        /// </summary>
        private static string GetDatabaseFilename(string obdenixID)
        {
            var obdenixFolder = FolderHelper.GetObdenixFolder(obdenixID).FullName;
            if (!Directory.Exists(obdenixFolder))
            {
                throw new FileNotFoundException("Obdenix Project with ID " + obdenixID + " could not be found on the Obdenix Box.");
            }

            // The path is joined with a backslash, giving for example "Filename=<folder>\abc.db"
            // for the ID "abc".
            return $@"Filename={obdenixFolder}\{obdenixID}.db";
        }
    }
}
