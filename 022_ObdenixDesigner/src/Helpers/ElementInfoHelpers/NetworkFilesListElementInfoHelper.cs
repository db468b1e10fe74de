/*
 * Builds a preview table of the files, and optionally folders, found under a UNC folder, capped at
 * a row limit. GetPreviewDataAsync sets up the columns and works out the limit. When both a user
 * name and a password are configured, it opens a network connection with those credentials for the
 * duration of the scan. AddFolderContent then walks the tree depth-first, sharing one row counter
 * by reference with AddRow so the limit holds across all recursion levels. The finished table
 * becomes LastPreviewData and the preview is refreshed.
 */
using NetworkConnection = Obdenix.Runtime.NetworkConnection;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    internal class NetworkFilesListElementInfoHelper : ElementInfoHelper<NetworkFilesListElementInfo>
    {
        /// <summary>
        /// A fixed, culture-invariant, month-first format keeps the LastModified text independent
        /// of the machine's regional settings; the value written is the local last-write time.
        /// </summary>
        private const string LastModifiedFormat = "MM/dd/yyyy HH:mm:ss";

        public NetworkShareFileDirectResourceConnectionInfo Connection { get; set; }

        internal NetworkFilesListElementInfoHelper(NetworkFilesListElementInfo elementInfo, NetworkShareFileDirectResourceConnectionInfo connection) : base(elementInfo)
        {
            Connection = connection;
        }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            var element = ElementInfo;

            var dataTable = new DataTable("RESULT");
            try
            {
                dataTable.Columns.Add("Path", typeof(string));
                dataTable.Columns.Add("Name", typeof(string));
                dataTable.Columns.Add("LastModified", typeof(string));
                // IsFolder exists only when folders are listed, and AddRow checks the same flag
                // before writing it.
                if (element.IncludeFolders)
                {
                    dataTable.Columns.Add("IsFolder", typeof(bool));
                }

                // Trailing slashes are removed so Path.GetFileName returns the folder's own name:
                // a path ending in docs\ gives docs instead of an empty string.
                var folder = element.UNCFolder?.TrimEnd('/', '\\');
                if (string.IsNullOrEmpty(folder))
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_PleaseEnterAValidFilePath_UNC_"));
                }

                // The preview setting is an upper bound. With a setting of 100, MaxItems "50"
                // gives 50 and "500" gives 100. An empty, non-numeric or non-positive MaxItems
                // falls back to 100.
                var maxRows = int.TryParse(element.MaxItems, out var maxItems) && maxItems > 0
                    ? Math.Min(maxItems, SettingsHelper.ReadPreviewDataCount())
                    : SettingsHelper.ReadPreviewDataCount();

                var userName = Connection?.UserName ?? string.Empty;
                var password = Connection?.Password ?? string.Empty;

                var counter = 0;
                // Without a complete user name and password pair, the folder is read directly with
                // the process's own access rights.
                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                {
                    AddFolderContent(dataTable, element, folder, maxRows, ref counter);
                }
                else
                {
                    UserHelper.TryGetUserNameAndDomain(userName, out var trimmedUserName, out var domain);
                    var networkCredential = new NetworkCredential(trimmedUserName, password, domain);
                    using (var connection = new NetworkConnection(folder, networkCredential))
                    {
                        await connection.InitializeNetworkNameAsync().ConfigureAwait(false);
                        // The scan uses the connection's resolved network name when there is one,
                        // trimmed of trailing separators; otherwise it uses the trimmed folder
                        // path.
                        var networkName = connection.NetworkName?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) ?? folder;
                        AddFolderContent(dataTable, element, networkName, maxRows, ref counter);
                    }
                }
            }
            catch
            {
                // A partly filled table is disposed before the exception propagates, since it
                // never reaches LastPreviewData.
                dataTable.Dispose();
                throw;
            }

            LastPreviewData = new ElementInfoPreviewData { DataTable = dataTable };

            UpdatePreviewData(true);
        }

        /// <summary>
        /// Within a folder the order is: the folder's own row when folders are included, then each
        /// subfolder's complete content when CheckSubfolders is set, then the files. The counter is
        /// checked before each step. With a limit of 3, folders and subfolders on, and a root
        /// holding one subfolder of five files, the rows are the root, the subfolder and one of its
        /// files.
        /// </summary>
        private static void AddFolderContent(DataTable dataTable, NetworkFilesListElementInfo element, string folderPath, int maxRows, ref int counter)
        {
            if (counter >= maxRows)
            {
                return;
            }

            if (element.IncludeFolders)
            {
                AddRow(dataTable, element, folderPath, Path.GetFileName(folderPath), string.Empty, isFolder: true, ref counter);
            }

            if (element.CheckSubfolders)
            {
                foreach (var subfolder in Directory.GetDirectories(folderPath, "*", SearchOption.TopDirectoryOnly))
                {
                    if (counter >= maxRows)
                    {
                        return;
                    }
                    AddFolderContent(dataTable, element, subfolder, maxRows, ref counter);
                }
            }

            foreach (var filepath in Directory.GetFiles(folderPath, "*", SearchOption.TopDirectoryOnly))
            {
                if (counter >= maxRows)
                {
                    return;
                }
                var lastModified = File.GetLastWriteTime(filepath).ToString(LastModifiedFormat, CultureInfo.InvariantCulture);
                AddRow(dataTable, element, filepath, Path.GetFileName(filepath), lastModified, isFolder: false, ref counter);
            }
        }

        private static void AddRow(DataTable dataTable, NetworkFilesListElementInfo element, string path, string name, string lastModified, bool isFolder, ref int counter)
        {
            var row = dataTable.NewRow();
            row["Path"] = path;
            row["Name"] = name;
            row["LastModified"] = lastModified;
            if (element.IncludeFolders)
            {
                row["IsFolder"] = isFolder;
            }

            dataTable.Rows.Add(row);

            counter++;
        }
    }
}
