/*
 * Finds, filters and stores connection definitions for the designer. It merges the current
 * package's connections with two encrypted global connection files kept under a per-user folder.
 * It reports which package data elements and resources refer to a connection ID, and it pulls
 * connection IDs out of script calls. Global files go through ReadDesignerGlobalConnections, which
 * decrypts them with the view model's global key and caches the decrypted JSON per file name,
 * checked against a SHA-256 hash of the file. When IDs collide, the package wins over
 * LocalCon.pbcx, which wins over HUBLocalCon.pbcx.
 */
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.SyntaxEditor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obdenix.Designer.Helpers
{
    static class ConnectionManagerHelper
    {
        /// <summary>
        /// Base folder for every global connection file and for the key file. Every file name
        /// passed to the methods below is combined with it; the folder sits in the user's local
        /// application data.
        /// </summary>
        public static string CredentialsFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obdenix", "Designer");

        /// <summary>
        /// Builds an ID by hashing the base text, the current Windows user name and a millisecond
        /// timestamp joined together. A null base is treated as empty.
        /// </summary>
        public static string CreateUniqueIdFromString(string baseId)
        {
            if (string.IsNullOrEmpty(baseId))
            {
                baseId = string.Empty;
            }
            string user = string.Empty;
            string timeStamp = string.Empty;

            // Both parts stay empty if reading the identity throws, because the timestamp is
            // assigned after the user. The hash then depends on the base alone.
            try
            {
                user = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                // The invariant 17-digit format runs from year to milliseconds, so the hash input
                // is the same under any culture. The same base, user and millisecond give the same
                // ID.
                timeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            return CryptoHelper.Sha1Hash(baseId + user + timeStamp);
        }

        /// <summary>
        /// Appends the current date in yyyy-MM-dd form, in parentheses. If formatting fails it
        /// appends a dash instead, so "Db" becomes "Db (-)". A null name yields only the bracketed
        /// part.
        /// </summary>
        public static string CreateNameFromString(string name)
        {
            string ts;
            try
            {
                ts = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch
            {
                ts = "-";
            }
            return name + " (" + ts + ")";
        }

        /// <summary>
        /// Collects the names of package data elements bound to the given connection, either
        /// directly as a connection list or through a reloadable list whose resource is a
        /// connection resource. It then appends the file names of connection resources from
        /// GetResourceReferences. IDs are compared case-sensitively with invariant culture, and the
        /// list is not deduplicated.
        /// </summary>
        public static List<string> GetDatasourceReferences(string credentialsId)
        {
            List<string> datasourcesReferences = new List<string>();
            foreach (DataElementInfo element in MainWindow.Current.ViewModel.Package.Data.Elements)
            {
                if (element is ConnectionListElementInfo cInfo && cInfo.ConnectionId.Equals(credentialsId, StringComparison.InvariantCulture))
                {
                    datasourcesReferences.Add(element.Name);
                }
                else
                {
                    if (element is ResourceBasedReloadableListElementInfo rInfo)
                    {
                        ConnectionResourceInfo connResource = rInfo.Resource as ConnectionResourceInfo;
                        // A resource that is not a ConnectionResourceInfo makes the
                        // null-conditional chain fall back to false, so the element is skipped.
                        if (connResource?.ConnectionId.Equals(credentialsId, StringComparison.InvariantCulture) ?? false)
                        {
                            datasourcesReferences.Add(element.Name);
                        }
                    }
                }
            }

            datasourcesReferences.AddRange(GetResourceReferences(credentialsId));

            return datasourcesReferences;
        }

        /// <summary>
        /// Returns the file names of package resources that are connection resources with exactly
        /// this connection ID, or an empty list when none match.
        /// </summary>
        public static List<string> GetResourceReferences(string connectionId)
        {
            List<string> resourcesReferences = new List<string>();
            foreach (var resourceInfo in MainWindow.Current.ViewModel.Package.Resources)
            {
                if (resourceInfo is ConnectionResourceInfo rInfo && rInfo.ConnectionId.Equals(connectionId, StringComparison.InvariantCulture))
                {
                    resourcesReferences.Add(resourceInfo.FileName);
                }
            }

            return resourcesReferences;
        }

        /// <summary>
        /// Every connection of any type that the designer can see, with the precedence rules of
        /// GetAllOfType.
        /// </summary>
        public static ConnectionInfoCollection GetAll()
        {
            return GetAllOfType(typeof(ConnectionInfo));
        }

        /// <summary>
        /// Filters GetAll through IsScriptConnectionType into a new collection. Adding to or
        /// removing from the result does not touch the source collections.
        /// </summary>
        public static ConnectionInfoCollection GetAllScriptable()
        {
            ConnectionInfoCollection scriptableConnections = new ConnectionInfoCollection();
            scriptableConnections.AddRange(GetAll().Where(IsScriptConnectionType));
            return scriptableConnections;
        }


        /// <summary>
        /// Maps each file name to the SHA-256 hex of the encrypted file and the decrypted JSON it
        /// produced. All reads share it, so an unchanged file skips decryption. Because it stores
        /// text, callers cannot change the cached data through the collections they get back.
        /// </summary>
        private static Dictionary<string, (string, string)> connectionFileCache = new Dictionary<string, (string, string)>();

        /// <summary>
        /// Builds the visible connections of a type in precedence order: first the given package's
        /// connections (or the current package's when package is null), then the two global files.
        /// A global connection is added only when no connection already in the result has its ID.
        /// Any exception is logged, and whatever was collected so far is returned.
        /// </summary>
        public static ConnectionInfoCollection GetAllOfType(Type type, PackageInfo package = null)
        {
            ConnectionInfoCollection all = new ConnectionInfoCollection();
            try
            {
                var localConnections = package == null ? MainWindow.Current?.ViewModel?.Package?.Connections : package.Connections;
                if (localConnections != null)
                {
                    all.AddRange(localConnections.GetAllOfType(type));
                }

                var model = MainWindow.Current?.ViewModel;
                // Without a global key the global files cannot be decrypted, so only package
                // connections are returned. The key always comes from the current window, even
                // when a package is passed in.
                if (model?.GlobalCredentialKey == null) return all;

                ConnectionInfoCollection localCon = ReadDesignerGlobalConnections(model.GlobalCredentialKey, "LocalCon.pbcx");
                ConnectionInfoCollection hubLocalCon = ReadDesignerGlobalConnections(model.GlobalCredentialKey, "HUBLocalCon.pbcx");

                ConnectionInfoCollection globalConnections;
                if (localCon != null)
                {
                    if (hubLocalCon != null)
                    {
                        // Hub entries are appended after the local ones, so LocalCon.pbcx entries
                        // reach the loop below first and win duplicate IDs.
                        localCon.AddRange(hubLocalCon);
                    }
                    globalConnections = localCon;
                }
                else
                {
                    globalConnections = hubLocalCon;
                }

                if (globalConnections != null)
                {
                    foreach (var credSet in globalConnections.GetAllOfType(type))
                    {
                        // Searches the result as it grows, so an ID that appears in both global
                        // files is taken from the one reached first.
                        List<ConnectionInfo> duplicateConnections = all.Where(c => c.Id == credSet.Id).ToList();

                        if (duplicateConnections == null || duplicateConnections.Count <= 0)
                        {
                            all.Add(credSet);
                        }
                        else
                        {
                            foreach (var dupCredSet in duplicateConnections)
                            {
                                // A duplicate with equal content is dropped silently; one with
                                // different content is dropped and logged.
                                if (!credSet.Equals(dupCredSet))
                                {
                                    LogHelper.Error("Multiple occuring connection ID. Only the most local one is shown. For further information refer to help.example");
                                }
                            }
                        }
                    }
                }
                return all;

            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return all;
            }
        }

        /// <summary>
        /// Convenience overload that supplies a new LuaSyntaxLanguageEdited instance.
        /// </summary>
        public static List<string> ParseConnectionIdsFromScript(string script)
        {
            LuaSyntaxLanguageEdited language = new LuaSyntaxLanguageEdited();
            return ParseConnectionIdsFromScript(script, language);
        }

        /// <summary>
        /// Scans the script with one case-insensitive regex that combines four call shapes. Each
        /// captured connection name is returned once, in first-seen order. When IsNotNullOrEmpty is
        /// false the list is empty.
        /// </summary>
        public static List<string> ParseConnectionIdsFromScript(string script, LuaSyntaxLanguageEdited language)
        {
            List<string> connections = new List<string>();

            if (script.IsNotNullOrEmpty())
            {
                // Captures an optional opening quote, so the backreference in conParam forces a
                // matching closing quote. With no quote, the bare text up to the closing
                // parenthesis is captured.
                string constart = @"(?<constart>(\""|\'|'|"")?)";
                string con = @"(?<con>[^)]+?)";
                // These patterns use [^)], so no matched argument may contain a closing
                // parenthesis. secondOrThirdParam needs at least one comma (two arguments) and
                // frthParam at least two commas (three arguments).
                string secondOrThirdParam = @"\s*[^)]*,[^)]*\s*";
                string frthParam = @"[^)]*,[^)]*,[^)]*\s*";
                // The con group is lazy, so getFromId("Db1") stops at the first matching quote and
                // captures Db1.
                string conParam = @"(" + constart + con + @"\k<constart>)[\s]*";

                //regular expression for connections.getFromId(""connection"")
                string regexConnectionsGetFromId = $@"connections\.getFromId\({conParam}\)";

                //regular expression for mail.send("connection", ... )
                string regexMailSend = $@"mail\.send(?:withscreenshot)?\({conParam}," + frthParam + @"\)";

                //regular expression for http.get/delete(... , "connection", ...)
                string regexHttpGetDel = $@"http\.(get|delete)\({secondOrThirdParam},\s*{conParam}\)";

                //regular expression for http.post/put(..., ..., "connection")
                string regexHttpPostPut = $@"http\.(post|put)\({frthParam},\s*{conParam}\)";

                //combine all regexes with | and ignore case
                string regex = $@"(?:{regexConnectionsGetFromId}|{regexMailSend}|{regexHttpGetDel}|{regexHttpPostPut})";

                // Traces: mail.send("Mail1", to, subject, body) captures Mail1, because frthParam
                // takes the three later arguments. http.get(url, headers, "Api") captures Api as
                // the last argument. http.post needs at least three arguments before the
                // connection.
                Regex conNames = new Regex(regex, RegexOptions.IgnoreCase);

                foreach (Match match in conNames.Matches(script))
                {
                    // List.Contains compares case-sensitively, so names that differ only in case
                    // are both kept even though the regex ignores case.
                    if (!connections.Contains(match.Groups["con"].Value))
                    {
                        connections.Add(match.Groups["con"].Value);
                    }
                }
            }

            return connections;
        }

        /// <summary>
        /// True for twelve exact connection types and for any type whose GetBaseTypes contains
        /// EthernetIpConnectionInfo. The twelve checks compare the runtime type with Equals, so
        /// subclasses of those types return false.
        /// </summary>
        public static bool IsScriptConnectionType(ConnectionInfo connection)
        {
            Type connectionType = connection.GetType();

            if (connectionType.Equals(typeof(OracleConnectionInfo)) ||
                connectionType.Equals(typeof(GenericOdbcConnectionInfo)) ||
                connectionType.Equals(typeof(SqlServerConnectionInfo)) ||
                connectionType.Equals(typeof(SapDirectRfcConnectionInfo)) ||
                connectionType.Equals(typeof(MqttConnectionInfo)) ||
                connectionType.Equals(typeof(OpcUaConnectionInfo)) ||
                connectionType.Equals(typeof(S7ConnectionInfo)) ||
                connectionType.Equals(typeof(ModbusConnectionInfo)) ||
                connectionType.Equals(typeof(MailConnectionInfo)) ||
                connectionType.Equals(typeof(UrlResourceConnectionInfo)) ||
                connectionType.Equals(typeof(BeckhoffConnectionInfo)) ||
                connectionType.Equals(typeof(MicrosoftGraphConnectionInfo)) ||
                connectionType.GetBaseTypes().Contains(typeof(EthernetIpConnectionInfo)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With no path, returns true if either default global file exists. Otherwise only the
        /// given name is checked, combined with CredentialsFolderPath; an absolute path replaces
        /// the folder, as Path.Combine does.
        /// </summary>
        public static bool GlobalConnectionsFilesExists(string path = null)
        {
            List<string> connectionFiles = new List<string>();
            if (path == null)
            {
                connectionFiles.Add("LocalCon.pbcx");
                connectionFiles.Add("HUBLocalCon.pbcx");
            }
            else
            {
                connectionFiles.Add(path);
            }

            foreach (string connectionFile in connectionFiles)
            {
                if (File.Exists(Path.Combine(CredentialsFolderPath, connectionFile)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks only that LocalCon.key is present; its content is not checked.
        /// </summary>
        public static bool GlobalConnectionsKeyFileExists()
        {
            string fileName = Path.Combine(CredentialsFolderPath, "LocalCon.key");


            if (File.Exists(fileName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing when the key file is missing. The global connection files are left in
        /// place.
        /// </summary>
        public static void DeleteGlobalConnectionsKeyFile()
        {
            var keyFileName = Path.Combine(CredentialsFolderPath, "LocalCon.key");
            if (File.Exists(keyFileName))
            {
                File.Delete(keyFileName);
            }
        }

        /// <summary>
        /// FileMode.Create overwrites an existing key file, and the return value is the encryption
        /// helper's result. Exceptions from opening the file, such as a missing folder, reach the
        /// caller.
        /// </summary>
        public static bool SaveGlobalConnectionsKeyToFile(byte[] key)
        {
            string fileName = Path.Combine(CredentialsFolderPath, "LocalCon.key");

            using (var fs = File.Open(fileName, FileMode.Create))
            {
                return CryptoHelper.UserEncryptDataToStream(key, fs);
            }
        }

        /// <summary>
        /// Reads the whole key file and decrypts it. A missing file or any other failure is logged
        /// and yields null.
        /// </summary>
        public static byte[] ReadGlobalConnectionsKeyFromFile()
        {
            try
            {
                string fileName = Path.Combine(CredentialsFolderPath, "LocalCon.key");

                // FileInfo.Length throws when the file is missing, and the catch below turns that
                // into null.
                int length = (int)new FileInfo(fileName).Length;

                using (var fs = File.OpenRead(fileName))
                {
                    return CryptoHelper.UserDecryptDataFromStream(fs, length);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the connections stored in a global file. It returns null when the file is
        /// missing, when decryption or validation fails, or when the decrypted text is empty. A
        /// null password throws before any file access.
        /// </summary>
        public static ConnectionInfoCollection ReadDesignerGlobalConnections(byte[] password, string filePath)
        {
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            string credFile = Path.Combine(CredentialsFolderPath, filePath);


            if (File.Exists(credFile))
            {
                // The file is hashed on every call, so a change is detected from its content
                // alone.
                string fileHash = ComputeFileHash(credFile);

                // Return cached deserialized connections if file hasn't changed
                if (connectionFileCache.ContainsKey(filePath) && connectionFileCache[filePath].Item1 == fileHash)
                {
                    return JsonHelper.DeserializeConnections(connectionFileCache[filePath].Item2);
                }

                // File changed or not cached, decrypt and validate serialized content
                if (CryptoHelper.DecryptAndValidateFromFile(credFile, password, out string decryptedJson))
                {
                    if (!string.IsNullOrEmpty(decryptedJson))
                    {
                        // The cache is updated only after a successful decrypt, so a failed read
                        // leaves any older entry in place.
                        connectionFileCache[filePath] = (fileHash, decryptedJson);
                        return JsonHelper.DeserializeConnections(decryptedJson);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Lets each certificate-carrying connection prepare its certificates, then serializes the
        /// collection to JSON and writes it encrypted and signed. Errors are logged and not
        /// rethrown, so the caller gets no failure signal. The cache is left alone; the next read
        /// sees a new file hash and decrypts again.
        /// </summary>
        public static void SaveDesignerGlobalConnections(ConnectionInfoCollection connections, byte[] password, string filePath)
        {
            try
            {
                foreach (ConnectionInfo connection in connections)
                {
                    if (connection is ICopyPasteCertificates certificateConnection)
                    {
                        certificateConnection.PrepareCopyCertificates();
                    }
                }

                // serialize and save
                string credFile = Path.Combine(CredentialsFolderPath, filePath);
                string serializedConnections = JsonHelper.SerializeConnections(connections);

                CryptoHelper.EncryptAndSignTextToFile(serializedConnections, credFile, password);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Removes both default global files if present. The key file and the cached JSON stay, but
        /// a read then returns null because existence is checked before the cache.
        /// </summary>
        public static void DeleteDesignerGlobalConnectionsFiles()
        {
            List<string> connectionFiles = new List<string>();
            connectionFiles.Add("LocalCon.pbcx");
            connectionFiles.Add("HUBLocalCon.pbcx");

            foreach (string connectionFile in connectionFiles)
            {
                string fileName = Path.Combine(CredentialsFolderPath, connectionFile);

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
        }

        /// <summary>Computes the SHA256 hash of the file, used to detect changes to it.</summary>
        private static string ComputeFileHash(string filePath)
        {
            using (var fs = File.OpenRead(filePath))
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] hashBytes = sha.ComputeHash(fs);
                // BitConverter gives uppercase pairs separated by dashes. Removing the dashes and
                // lowering the case yields 64 lowercase hex characters, the form compared against
                // the cache.
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
            }
        }
    }
}
