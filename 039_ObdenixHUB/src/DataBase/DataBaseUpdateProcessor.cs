/*
 * Upgrades the Hub's SQL Server database at startup by running SQL files from
 * DataBase/UpdateScripts under the working directory. Run first executes VersionsUpdate.sql, then
 * takes every file whose name parses as a DataBaseVersion and sorts them ascending. For each one
 * it opens a fresh connection and compares the script with [dbo].[Version].[CurrentVersion], so
 * only newer scripts run. Scripts are split into batches on lines holding only GO, and two
 * versions get special handling. settings.sql runs last, whatever happened before it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Obdenix.HUB.Common;
using Obdenix.HUB.Data.Common.Helpers;
using Serilog;

namespace Obdenix.HUB.DataBase;

/// <summary>
/// Holds only static members; all state it works with lives in the database and the script folder.
/// </summary>
public class DataBaseUpdateProcessor
{
    // The scripts' folder below the working directory, with the separator of the system the Hub runs on.
    private static readonly string UpdateScriptsFolder = "\\DataBase\\UpdateScripts\\".Replace('\\', Path.DirectorySeparatorChar);

    /// <summary>
    /// Brings the Hub database up to the version the Hub code expects by applying,
    /// in order, every update script whose version is above the current one.
    ///
    /// Returns the version the database had before the first script was applied,
    /// or <c>null</c> if no script had to be applied. A script that fails is only
    /// logged.
    ///
    /// Throws when the connection to the database fails while update scripts are
    /// still pending.
    /// </summary>
    public static DataBaseVersion Run(string connectionString)
    {
        // Set by the first script that has to run and never changed afterwards: with the database
        // at 1.20 and scripts 1.21 and 1.22 pending, Run returns 1.20.
        DataBaseVersion firstScript = null;

        // Runs before any version is read, so the loop sees the Version table as this script
        // leaves it; a failure here is only logged.
        VersionsUpdate(connectionString);

        // A missing scripts folder makes GetFiles throw, and that exception is not caught in Run.
        List<string> files = Directory.GetFiles(Directory.GetCurrentDirectory() + UpdateScriptsFolder).ToList();
        List<DataBaseVersion> versions = [];
        foreach (string file in files)
        {
            string fileName = Path.GetFileNameWithoutExtension(file);
            try
            {
                // Only ArgumentException from the constructor is caught; any other exception ends
                // Run.
                versions.Add(new DataBaseVersion(fileName));
            }
            catch (ArgumentException)
            {
                // Files whose name is no version are skipped
            }
        }

        // Uses DataBaseVersion's own ordering, so scripts run oldest first whatever order the file
        // system returned them in.
        versions = versions.OrderBy(v => v).ToList();

        // Declared outside the loop so the exception filter can see the last version that was
        // read; it stays null if no read has succeeded yet.
        DataBaseVersion lastKnownDataBaseVersion = null;

        foreach (DataBaseVersion dataBaseVersion in versions)
        {
            SqlConnectionStringBuilder scsb = new(connectionString);
            using SqlConnection conn = new(scsb.ConnectionString);
            try
            {
                conn.Open();
                using SqlCommand sqlCmd = new($"SELECT [CurrentVersion] FROM [dbo].[Version]", conn);
                // Re-read for every file, because this method writes CurrentVersion itself only
                // for 1.15. Other scripts see whatever the previous script left in the table.
                lastKnownDataBaseVersion = new DataBaseVersion(sqlCmd.ExecuteScalar().ToString());
                // With CurrentVersion 1.22, file 1.23 runs and file 1.20 is skipped.
                if (lastKnownDataBaseVersion.SmallerThan(dataBaseVersion))
                {
                    firstScript ??= lastKnownDataBaseVersion;

                    // The special cases below compare this name as an exact string, so they depend
                    // on DataBaseVersion.ToString producing all four parts.
                    var ddb = $"{dataBaseVersion}.sql";

                    // A database that already contains the tables of 1.23 only
                    // gets the fix script instead of the 1.23 update script.
                    if (ddb == "1.23.0.0.sql")
                    {
                        using SqlCommand checkCmd = new("SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = 'MqttVariableRegexConstraints'", conn);
                        using SqlDataReader reader = checkCmd.ExecuteReader();
                        // When the table already exists, the fix script runs and the continue
                        // skips the regular 1.23 script; moving CurrentVersion past 1.23 is then
                        // up to the fix script.
                        if (reader.HasRows)
                        {
                            // Closed first because a connection cannot run other commands while a
                            // reader on it is still open.
                            reader.Close();

                            string setupScript = File.ReadAllText(Directory.GetCurrentDirectory() + UpdateScriptsFolder + "1.23.0.0_fresh_install_fix.sql");
                            // With Multiline, ^ and $ match at line breaks, so "GO" or " go "
                            // alone on a line splits the script, while "GOTO" or "GO -- end" does
                            // not.
                            IEnumerable<string> batches = Regex.Split(setupScript, @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                            foreach (string b in batches)
                            {
                                // Skips empty pieces, such as the text after a final GO.
                                if (b.Trim() != "")
                                {
                                    using SqlCommand batchCmd = new(b, conn);
                                    _ = batchCmd.ExecuteNonQuery();
                                }
                            }

                            continue;
                        }
                    }

                    // Version 1.15 is applied by code instead of by a script file.
                    if (ddb == "1.15.0.0.sql")
                    {
                        // This update script can only be used once
                        UpdateTo115Version(conn);
                    }
                    else
                    {
                        string setupScript = File.ReadAllText(Directory.GetCurrentDirectory() + UpdateScriptsFolder + ddb);
                        IEnumerable<string> batches = Regex.Split(setupScript, @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        foreach (string b in batches)
                        {
                            if (b.Trim() != "")
                            {
                                using SqlCommand batchCmd = new(b, conn);
                                // The batches are not wrapped in a transaction: if one throws, the
                                // earlier ones stay applied and the exception goes to the handlers
                                // below.
                                _ = batchCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex.IsConnectionFailure() && HasPendingUpdates(lastKnownDataBaseVersion, versions))
            {
                // Reached only when the filter holds; the message names the newest script version,
                // the version the database was expected to reach.
                throw new DatabaseUnavailableAtStartupException(
                    "The connection to the Hub database failed while its update scripts were being " +
                    $"applied, and the database has not reached version {versions[versions.Count - 1]} yet. " +
                    "Starting against a schema that is behind the code would fail in ways that no " +
                    "longer point at the database, so the Hub stops here.",
                    ex);
            }
            catch (Exception ex)
            {
                // Any other failure is logged and the loop goes on to the next version.
                Log.Error(ex, ex.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        SqlConnectionStringBuilder settingsConnectionBuilder = new(connectionString);
        using SqlConnection settingsConnection = new(settingsConnectionBuilder.ConnectionString);
        try
        {
            settingsConnection.Open();
            // Runs on every start, whether or not any update script was applied.
            string setupScript = File.ReadAllText(Directory.GetCurrentDirectory() + UpdateScriptsFolder + "settings.sql");
            IEnumerable<string> batches = Regex.Split(setupScript, @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            foreach (string b in batches)
            {
                if (b.Trim() != "")
                {
                    using (SqlCommand sqlCmd = new(b, settingsConnection))
                    {
                        _ = sqlCmd.ExecuteNonQuery();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
        }
        finally
        {
            settingsConnection.Close();
        }

        return firstScript;
    }

    private static void UpdateTo115Version(SqlConnection conn)
    {
        string ConvertToBase64(string password)
        {
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(password);
            string base64Password = Convert.ToBase64String(plainTextBytes);
            return base64Password;
        }

        List<Tuple<int, string>> boxPasswords = [];

        // All rows are read into a list before any update is made, because the connection cannot
        // run the UPDATE commands while the reader is open.
        using (SqlCommand command = new("SELECT BoxID, Password FROM Boxes", conn))
        using (SqlDataReader reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                // The SqlDataReader indexer falls back to a case-insensitive column match, so
                // "boxId" finds BoxID. A NULL password fails the string cast and ends the update.
                int boxId = (int)reader["boxId"];
                string selectPassword = (string)reader["Password"];

                string base64Password = ConvertToBase64(selectPassword);

                boxPasswords.Add(new Tuple<int, string>(boxId, base64Password));
            }

            reader.Close();
        }

        conn.Close();
        conn.Open();

        foreach (Tuple<int, string> t in boxPasswords)
        {
            using SqlCommand command = new("UPDATE Boxes SET Password = @Password WHERE BoxId = @BoxId", conn);
            _ = command.Parameters.AddWithValue("@Password", t.Item2);
            _ = command.Parameters.AddWithValue("@BoxId", t.Item1);
            _ = command.ExecuteNonQuery();
        }

        conn.Close();
        conn.Open();

        List<Tuple<int, string>> userGroupBoxPasswords = [];

        using (SqlCommand command = new("SELECT UserGroupBoxID, Password FROM UserGroupBoxes", conn))
        using (SqlDataReader reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                int boxId = (int)reader["UserGroupBoxID"];
                string selectPassword = (string)reader["Password"];

                string base64Password = ConvertToBase64(selectPassword);

                userGroupBoxPasswords.Add(new Tuple<int, string>(boxId, base64Password));
            }

            reader.Close();
        }

        conn.Close();
        conn.Open();

        foreach (Tuple<int, string> t in userGroupBoxPasswords)
        {
            using SqlCommand command = new("UPDATE UserGroupBoxes SET Password = @Password WHERE UserGroupBoxID = @UserGroupBoxID", conn);
            _ = command.Parameters.AddWithValue("@Password", t.Item2);
            _ = command.Parameters.AddWithValue("@UserGroupBoxID", t.Item1);
            _ = command.ExecuteNonQuery();
        }

        conn.Close();
        conn.Open();

        using SqlCommand versionCommand = new("UPDATE [dbo].[Version] SET [CurrentVersion] = '1.15.0.0'; INSERT INTO [dbo].[VersionHistory] ([ScriptFileName]) VALUES ('1.15.0.0.sql')", conn);
        // This is the only place in Run's flow where the code itself writes CurrentVersion.
        _ = versionCommand.ExecuteNonQuery();
    }

    /// <summary>
    /// True when the database is behind an update script the Hub knows about -
    /// the condition under which running against it would be wrong, and so the
    /// only one in which a connection failure is worth ending the Hub for.
    /// </summary>
    private static bool HasPendingUpdates(DataBaseVersion lastKnownDataBaseVersion, List<DataBaseVersion> versions)
    {
        // Null means no version was read, for example because the first Open failed, and that
        // counts as pending.
        if (lastKnownDataBaseVersion == null)
        {
            return true;
        }

        // With the database at 1.22 and the newest script 1.23 this is true; at 1.23 it is false,
        // so a connection failure is only logged.
        return versions.Count > 0 && lastKnownDataBaseVersion.SmallerThan(versions[versions.Count - 1]);
    }

    /// <summary>
    /// Executes VersionsUpdate.sql in GO-separated batches; a missing file or any failure is logged
    /// and startup continues.
    /// </summary>
    private static void VersionsUpdate(string connectionString)
    {
        SqlConnectionStringBuilder scsb = new(connectionString);
        using SqlConnection conn = new(scsb.ConnectionString);
        try
        {
            conn.Open();
            string setupScript = File.ReadAllText(Directory.GetCurrentDirectory() + UpdateScriptsFolder + "VersionsUpdate.sql");
            IEnumerable<string> batches = Regex.Split(setupScript, @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            foreach (string b in batches)
            {
                if (b.Trim() != "")
                {
                    using SqlCommand sqlCmd = new(b, conn);
                    _ = sqlCmd.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
        }
        finally
        {
            conn.Close();
        }
    }
}
