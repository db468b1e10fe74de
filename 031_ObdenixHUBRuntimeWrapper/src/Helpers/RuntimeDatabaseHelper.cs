/*
 * Keeps per-project SQLite databases that hold named variables with read/write permission flags,
 * plus a mapping of data source titles to edge devices. Every query goes through ExecuteCommand or
 * ExecuteCommandAsync. Each call opens a fresh connection to the project's database file, switches
 * it to WAL journaling and runs the schema migration in UpdateDatabase before handing a command to
 * the caller's delegate. The migration compares the version stored in a Metadata table with fixed
 * thresholds, creates whatever tables or columns are older than that, and then stamps the running
 * version. The static Closing flag stops the synchronous path from opening connections at all.
 */
using Microsoft.Data.Sqlite;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Helpers;
using Obdenix.HUB.RuntimeWrapper.Core;
using Obdenix.Runtime;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.HUB.RuntimeWrapper.Helpers
{
    public static class RuntimeDatabaseHelper
    {
        /// <summary>
        /// Name of the key/value table that the migration creates for databases last stamped below
        /// version 3.4.0.18.0.
        /// </summary>
        private static readonly string _applicationPropertiesTableName = "RuntimeApplicationProperties";

        /// <summary>
        /// While true, ExecuteCommand returns default without opening a connection, so the variable
        /// reads below yield null or the cast of 0.
        /// </summary>
        public static bool Closing { get; set; } = false;

        /// <summary>
        /// Combines two booleans into flags. For example, canRead true with canWrite false gives
        /// Read alone, and both true give Read combined with Write.
        /// </summary>
        public static DatabaseAccessibility ParseAccessibility(bool canRead, bool canWrite)
        {
            var flags = canRead ? DatabaseAccessibility.Read : DatabaseAccessibility.None;

            flags |= canWrite ? DatabaseAccessibility.Write : DatabaseAccessibility.None;
            return flags;
        }

        /// <summary>
        /// Returns the stored text of a variable. It returns null when the name is empty, no row
        /// matches, Closing is set, or the database call failed and was logged.
        /// </summary>
        public static string ReadVariableValue(string obdenixID, string name, bool directExternalAccess = false)
        {
            // External callers need the Read flag stored in the variable's own Accessibility
            // column. This check runs before the empty-name test below, so it also applies to an
            // empty name.
            if (directExternalAccess)
            {
                var accessibility = ReadVariableAccessibility(obdenixID, name);
                if (!accessibility.HasFlag(DatabaseAccessibility.Read))
                {
                    throw new System.UnauthorizedAccessException($"Reading variable {name} not allowed.");
                }
            }
            if (!name.IsNullOrEmpty())
            {
                return ExecuteCommand(obdenixID, command =>
                {

                    command.CommandText = "SELECT Value FROM Variables WHERE Name=@Name;";

                    command.Parameters.AddWithValue("@Name", name);
                    using (var reader = command.ExecuteReader())
                    {
                        // HasRows guards an empty result, and Name is the primary key, so at most
                        // one row comes back.
                        return (reader.HasRows && reader.Read()) ? reader.GetString(0) : null;
                    }
                });
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the stored flags as an integer. A missing row casts 0 to the enum, and an empty
        /// name returns None without touching the database.
        /// </summary>
        public static DatabaseAccessibility ReadVariableAccessibility(string obdenixID, string name)
        {
            if (!name.IsNullOrEmpty())
            {
                return ExecuteCommand(obdenixID, command =>
                {
                    command.CommandText = "SELECT Accessibility FROM Variables WHERE Name=@Name;";

                    command.Parameters.AddWithValue("@Name", name);
                    using (var reader = command.ExecuteReader())
                    {
                        return (DatabaseAccessibility)((reader.HasRows && reader.Read()) ? reader.GetInt32(0) : 0);
                    }
                });
            }
            else
            {
                return DatabaseAccessibility.None;
            }
        }

        /// <summary>
        /// Stores value.ToString() under name, with null stored as an empty string, and returns
        /// true. It returns false when the name is empty or when a database error was logged
        /// instead of thrown.
        /// </summary>
        public static async Task<bool> SaveVariableValueToDatabaseAsync(string obdenixId, string name, object value,
            DatabaseAccessibility? externalAccessibility, bool directExternalAccess = false)
        {
            // Same permission rule as ReadVariableValue, but it requires the Write flag already
            // stored for the variable.
            if (directExternalAccess)
            {
                var accessibility = ReadVariableAccessibility(obdenixId, name);
                if (!accessibility.HasFlag(DatabaseAccessibility.Write))
                {
                    throw new System.UnauthorizedAccessException($"Writing variable {name} not allowed.");
                }
            }

            return await ExecuteCommandAsync(obdenixId, async command =>
            {
                if (!name.IsNullOrEmpty())
                {
                    // The single statement runs inside a transaction that is committed only after
                    // it succeeds; disposing an uncommitted transaction rolls it back.
                    using (var transaction = command.Connection.BeginTransaction())
                    {
                        command.Transaction = transaction;

                        // When no accessibility is given, REPLACE deletes any existing row and
                        // reinserts it with the Accessibility read from that row, or 0 for a new
                        // variable, so earlier permissions are kept.
                        if (externalAccessibility != null)
                        {
                            // With an explicit accessibility, the row's permissions are
                            // overwritten together with its value.
                            command.CommandText = "INSERT OR REPLACE INTO Variables (Name, Value, Accessibility) VALUES (@Name, @Value, @Accessibility);";

                            command.Parameters.AddWithValue("@Name", name);
                            command.Parameters.AddWithValue("@Value", value?.ToString() ?? string.Empty);
                            command.Parameters.AddWithValue("@Accessibility", (int)externalAccessibility);
                        }
                        else
                        {
                            command.CommandText = "REPLACE INTO Variables (Name, Value, Accessibility) VALUES (@Name, @Value, COALESCE((SELECT Accessibility FROM Variables WHERE Name=@Name), 0));";

                            command.Parameters.AddWithValue("@Name", name);
                            command.Parameters.AddWithValue("@Value", value?.ToString() ?? string.Empty);
                        }

                        await command.ExecuteNonQueryAsync();
                        transaction.Commit();

                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns edge devices grouped by data source name, each paired with its mapping title,
        /// optionally filtered by a title list and a data source. Errors propagate to the caller
        /// because throws is passed as true.
        /// </summary>
        public static async Task<Dictionary<string, ObdenixEdgeMappingObjectCollection>> GetEdgeDevicesAsync(string obdenixId, string datasourceName = null, List<string> titles = null, bool exportCredentials = false)
        {
            if (string.IsNullOrEmpty(obdenixId))
            {
                throw new ArgumentNullException("obdenixId");
            }

            // A null or empty title list means no title filter.
            var hasTitles = titles != null && titles.Any();

            // The inner join returns only mappings whose Edge matches an ObdenixEdge row, so a
            // mapping with a NULL Edge is left out.
            var result = await ExecuteCommandAsync(obdenixId, async command =>
            {
                //Build SQL SELECT command
                command.CommandText = "SELECT Rowid, EdgeType, EdgeId, Hostname, IpAddress, Username, Password, UseIpAddress, Port, Title, DatasourceName FROM ObdenixEdgeMapping INNER JOIN ObdenixEdge ON ObdenixEdgeMapping.Edge=ObdenixEdge.Rowid";
                // Each title gets its own parameter. For example, titles ["A","B"] with datasource
                // "X" yield "... WHERE ObdenixEdgeMapping.Title IN (@Title0, @Title1) AND
                // ObdenixEdgeMapping.DatasourceName=@DatasourceName;".
                if (hasTitles)
                {
                    var titleParameters = new List<string>();
                    for (int i = 0; i < titles.Count; i++)
                    {
                        var parameterName = $"@Title{i}";
                        titleParameters.Add(parameterName);
                        command.Parameters.AddWithValue(parameterName, (object)titles[i] ?? DBNull.Value);
                    }
                    command.CommandText += " WHERE ObdenixEdgeMapping.Title IN (" + string.Join(", ", titleParameters) + ")";
                }
                if (!string.IsNullOrEmpty(datasourceName))
                {
                    // AND or WHERE is chosen by whether the title clause was already appended.
                    command.CommandText += (hasTitles ? " AND" : " WHERE") + " ObdenixEdgeMapping.DatasourceName=@DatasourceName";
                    command.Parameters.AddWithValue("@DatasourceName", datasourceName);
                }
                command.CommandText += ";";

                var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
                using (reader)
                {
                    var devices = new Dictionary<string, ObdenixEdgeMappingObjectCollection>();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Ordinals follow the SELECT list, and Rowid at ordinal 0 is not read.
                            // Nullable columns map to null, and credentials start as empty
                            // strings.
                            var edgeDevice = new ObdenixEdgeDevice
                            {
                                EdgeType = (ObdenixEdgeType)reader.GetInt32(1),
                                EdgeId = reader.GetString(2),
                                Hostname = reader.GetValue(3) == DBNull.Value ? null : reader.GetString(3),
                                IPAddress = reader.GetValue(4) == DBNull.Value ? null : reader.GetString(4),
                                Username = string.Empty,
                                Password = string.Empty,
                                UseIpAddress = reader.GetValue(7) != DBNull.Value ? reader.GetBoolean(7) : (bool?)null,
                                Port = reader.GetValue(8) != DBNull.Value ? reader.GetInt32(8) : (int?)null,
                            };

                            // Username and the decrypted password are filled in only when
                            // exportCredentials is set.
                            if (exportCredentials)
                            {
                                edgeDevice.Username = reader.GetString(5);
                                edgeDevice.Password = Obdenix.Common.CryptoBase.DecryptText(reader.GetString(6));
                            }

                            // Rows are grouped by DatasourceName, and the collection for a name is
                            // created the first time that name appears.
                            var datasource = reader.GetString(10);
                            if (!devices.ContainsKey(datasource))
                            {
                                devices.Add(datasource, new ObdenixEdgeMappingObjectCollection());
                            }

                            devices[datasource].Add(new ObdenixEdgeMappingObject { Name = reader.GetString(9), Device = edgeDevice });
                        }
                    }

                    return devices;
                }
            }, true);

            return result;
        }

        /// <summary>
        /// Runs one synchronous operation on a fresh connection and returns its result. It returns
        /// default when Closing is set, operation is null, or a failure was logged rather than
        /// rethrown.
        /// </summary>
        public static T ExecuteCommand<T>(string obdenixID, Func<SqliteCommand, T> operation, bool throws = false)
        {
            // This check sits outside the try blocks, so the throws flag does not govern it.
            obdenixID.ThrowIfNullOrWhiteSpace("obdenixID");

            if (!RuntimeDatabaseHelper.Closing && operation != null)
            {
                try
                {
                    using (var db = new SqliteConnection(GetDatabaseFilename(obdenixID)))
                    {
                        db.Open();

                        try
                        {
                            using (var command = db.CreateCommand())
                            {
                                // WAL journaling lets readers work alongside a writer on the same
                                // file, and NORMAL synchronous mode reduces disk syncs under WAL.
                                command.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;";
                                command.ExecuteNonQuery();

                                // The migration runs before the operation so the delegate can rely
                                // on the tables existing. For a project other than the runtime's
                                // own, it repeats on every connection.
                                UpdateDatabase(obdenixID, db);

                                try
                                {
                                    return operation(command);
                                }
                                catch (Exception ex)
                                {
                                    // With throws set, the exception reaches the outer catch,
                                    // which rethrows it again.
                                    if (throws)
                                        throw;

                                    Serilog.Log.Error(ex, "Application database command failed");
                                }
                            }
                        }
                        finally
                        {
                            db.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (throws)
                        throw;

                    Serilog.Log.Error(ex, "Application database command failed");
                }
            }

            return default;
        }

        /// <summary>
        /// Async counterpart of ExecuteCommand with the same return and error rules, except that it
        /// proceeds regardless of Closing.
        /// </summary>
        public static async Task<T> ExecuteCommandAsync<T>(string obdenixID, Func<SqliteCommand, Task<T>> operation, bool throws = false)
        {
            obdenixID.ThrowIfNullOrWhiteSpace("obdenixID");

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
                                    throw;

                                Serilog.Log.Error(ex, "Application database command failed");
                            }
                            finally
                            {
                                // Close runs after the operation whether it succeeded, was logged
                                // or rethrew.
                                db.Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (throws)
                        throw;

                    Serilog.Log.Error(ex, "Application database command failed");
                }
            }

            return default;
        }

        /// <summary>
        /// For the running application's own project, or an empty ID, the migration runs only until
        /// RuntimeApplicationData.DatabaseAvailable is set and is skipped after that. Any other
        /// project ID migrates on every connection.
        /// </summary>
        private static void UpdateDatabase(string obdenixID, SqliteConnection db)
        {
            bool isRuntime = string.IsNullOrEmpty(obdenixID)
                || obdenixID.Equals(RuntimeApplicationData.ObdenixId);

            if (!isRuntime || !RuntimeApplicationData.DatabaseAvailable)
            {
                // A failed migration surfaces as InvalidOperationException, which the caller's
                // outer catch logs or rethrows.
                if (!UpdateTables(db))
                    throw new InvalidOperationException("Unable to create database tables for Obdenix.");

                if (isRuntime)
                {
                    RuntimeApplicationData.DatabaseAvailable = true;
                }
            }
        }

        /// <summary>
        /// Brings the schema up to date step by step. If any step throws, it logs the error and
        /// returns false.
        /// </summary>
        private static bool UpdateTables(SqliteConnection db)
        {
            try
            {
                using (var command = db.CreateCommand())
                {
                    command.CommandText = "CREATE TABLE IF NOT EXISTS Variables (Name NVARCHAR(200) PRIMARY KEY, Value NVARCHAR(8192) NULL, Accessibility INTEGER DEFAULT 0);";
                    command.ExecuteNonQuery();
                }

                // Null when the Metadata table does not exist yet or cannot be read, so every
                // migration block below runs.
                var version = RuntimeDatabaseHelper.ReadMetadata(db);

                // Example: an unstamped database, or one stamped 2.18.0.0.0 or older, gets the
                // Accessibility column and both edge tables. One stamped 3.0.0.0.0 skips this
                // block but still runs the next.
                if (version == null || version <= new Obdenix.Common.Core.Versioning.ProductVersion(2, 18, 0, 0, 0))
                {
                    // Probes for the column. SQLite error code 1, the generic SQL error raised for
                    // example by a missing column, means an older Variables table lacks
                    // Accessibility, so the column is added with default 0.
                    try
                    {
                        using var command = db.CreateCommand();
                        command.CommandText = "SELECT Accessibility FROM Variables;";
                        command.ExecuteReader().Dispose();
                    }
                    catch (SqliteException ex) when (ex.SqliteErrorCode == 1)
                    {
                        using var command = db.CreateCommand();
                        command.CommandText = "ALTER TABLE Variables ADD COLUMN Accessibility INTEGER NOT NULL DEFAULT 0;";
                        command.ExecuteNonQuery();
                    }

                    using (var command = db.CreateCommand())
                    {
                        command.CommandText = "CREATE TABLE IF NOT EXISTS ObdenixEdge (Rowid INTEGER PRIMARY KEY, EdgeType INTEGER NOT NULL, EdgeId NVARCHAR(200) NOT NULL, Hostname NVARCHAR(200) NULL, IpAddress NVARCHAR(200) NULL, Username NVARCHAR(200) NOT NULL, Password NVARCHAR(200) NOT NULL, UseIpAddress BOOLEAN NULL, Port INTEGER NULL, CHECK (Hostname IS NOT NULL OR IPAddress IS NOT NULL));";
                        command.ExecuteNonQuery();
                    }
                    using (var command = db.CreateCommand())
                    {
                        command.CommandText = "CREATE TABLE IF NOT EXISTS ObdenixEdgeMapping (DatasourceName STRING NOT NULL, Title STRING NOT NULL, Edge INTEGER NULL, PRIMARY KEY(DatasourceName, Title), FOREIGN KEY (Edge) REFERENCES ObdenixEdge (Rowid) ON DELETE SET NULL );";
                        command.ExecuteNonQuery();
                    }
                }

                // Databases stamped below 3.4.0.18.0, or unstamped ones, get the application
                // properties table.
                if (version == null || version < new Obdenix.Common.Core.Versioning.ProductVersion(3, 4, 0, 18, 0))
                {
                    using (var command = db.CreateCommand())
                    {
                        command.CommandText = $"CREATE TABLE IF NOT EXISTS {_applicationPropertiesTableName} (Key NVARCHAR(200) PRIMARY KEY, Value NVARCHAR(200) NOT NULL);";
                        command.ExecuteNonQuery();
                    }
                }
                // Stamps the running version so later connections skip blocks already applied.
                // WriteMetadata logs its own failures, so this method still returns true when
                // stamping fails.
                RuntimeDatabaseHelper.WriteMetadata(db, VersionHelper.GetCurrentVersion());
                return true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Application database updating tables failed");
                return false;
            }
        }

        /// <summary>
        /// Returns the stored LastAccessedVersion, or null if the query throws, for example when
        /// Metadata does not exist yet.
        /// </summary>
        private static Obdenix.Common.Core.Versioning.ProductVersion ReadMetadata(SqliteConnection db)
        {
            try
            {
                using var command = db.CreateCommand();
                command.CommandText = "SELECT Key, Value FROM Metadata WHERE Key='LastAccessedVersion';";
                using var reader = command.ExecuteReader();
                return new ProductVersion(reader.HasRows && reader.Read() ? reader.GetString(1) : null);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Creates Metadata on first use and upserts LastAccessedVersion as the version's string
        /// form. Null arguments throw before the try, so they are not logged.
        /// </summary>
        private static void WriteMetadata(SqliteConnection db, Obdenix.Common.Core.Versioning.ProductVersion accessedVersion)
        {
            if (db == null) {
                throw new ArgumentNullException(nameof(db));
            }
            if (accessedVersion == null) {
                throw new ArgumentNullException(nameof(accessedVersion));
            }

            try
            {
                using (var command = db.CreateCommand())
                {
                    command.CommandText = "CREATE TABLE IF NOT EXISTS Metadata (Key NVARCHAR(200) PRIMARY KEY, Value NVARCHAR(8192) NOT NULL);";
                    command.ExecuteNonQuery();
                }

                using (var command = db.CreateCommand())
                {
                    command.CommandText = "INSERT OR REPLACE INTO Metadata (Key, Value) VALUES (\"LastAccessedVersion\", @Version);";
                    command.Parameters.AddWithValue("@Version", accessedVersion.ToString());
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Application database write metadata failed");
            }
        }

        /// <summary>
        /// Builds a connection string, not a bare path. For example, folder C:\F and ID "abc" give
        /// "Filename=C:\F\abc.db". The folder must already exist, and SQLite creates the file on
        /// first open.
        /// </summary>
        private static string GetDatabaseFilename(string obdenixID)
        {
            var obdenixFlowsFolder = FolderHelper.GetObdenixFlowsFolder(obdenixID).FullName;
            if (!Directory.Exists(obdenixFlowsFolder))
            {
                throw new FileNotFoundException($"Obdenix Project with ID {obdenixID} could not be found on the Obdenix Box.");
            }

            return $"Filename={obdenixFlowsFolder}\\{obdenixID}.db";

        }
    }
}
