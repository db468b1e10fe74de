/*
 * Wraps the hub's HTTP API for the designer and keeps the hub's local connection and login state
 * on disk. Most request methods append an API path to the hub base address after trimming trailing
 * slashes, add the UserGroupKey header, and send through
 * HttpClientSingleton.Instance.SendProxyAwareAsync. They turn 401 into
 * UnauthorizedRequestException and 404 into a MessageException with a localized text, then read a
 * JSON envelope whose first Errors entry is thrown. Hub connection info and user authentication
 * info are stored as files under RootFolderPath, and the token refresh methods read and rewrite
 * those files. The box token refresh first renews the user token, because the box refresh request
 * carries the user access token. Box lists fetched from the hub are merged into the saved device
 * collection by SynchronizeDevices, which calls ApplyBoxGroup to place devices into groups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.ObdenixHUB;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.RestClient;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Static helper with no per-instance state. The only shared mutable value is RootFolderPath,
    /// which every file read, write and delete below resolves against.
    /// </summary>
    internal static class ObdenixHUBHelper
    {
        /// <summary>
        /// Base folder for the stored HUBInfo and HUBAuthenticationInfo files. Because it is a
        /// public non-readonly field, reassigning it redirects every later file operation in this
        /// class. Path.Combine returns the second argument unchanged when that argument is rooted,
        /// so an absolute filePath passed to the file methods bypasses this folder.
        /// </summary>
        public static string RootFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obdenix", "Designer");

        /// <summary>
        /// SupportsBoxGroupsAsync requires a hub version strictly greater than this one. A hub
        /// reporting exactly this version is handled like an older hub.
        /// </summary>
        private static readonly ProductVersion LastHubVersionWithoutBoxGroups = new ProductVersion(2, 2, 5, 0, 0);

        /// <summary>
        /// Replaces each of the nine listed characters with an underscore and leaves every other
        /// character as it is. For example, "a:b/c?.pbmx" becomes "a_b_c_.pbmx". A null or empty
        /// name is returned unchanged.
        /// </summary>
        private static string SanitizeFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            foreach (char invalidChar in new[] { '"', '*', ':', '<', '>', '?', '/', '\\', '|' })
            {
                fileName = fileName.Replace(invalidChar, '_');
            }

            return fileName;
        }

        /// <summary>
        /// Unlike the other request methods, url is used exactly as given and no API path is
        /// appended, so the caller passes the full endpoint address. Returns the envelope's Data
        /// list as deserialized.
        /// </summary>
        internal static async Task<List<ObdenixHUBConnectionInfo>> GetConnectionsAsync(string url,
            string userGroupKey,
            CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    // Only 401 and 404 are mapped here. Any other status, including other errors,
                    // falls through and its body is parsed as an envelope.
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingConnectionsFromHub"));
                    }
                    // The anonymous object only supplies the shape for DeserializeAnonymousType;
                    // its initial values are not kept. Json.NET falls back to case-insensitive
                    // name matching, so "errors" and "data" in the body also bind.
                    var jsonDefinition = new
                    {
                        Errors = new List<string>(),
                        Data = new List<ObdenixHUBConnectionInfo>()
                    };

                    var anonymousData = JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync().ConfigureAwait(false),
                        jsonDefinition);
                    // Only the first error text is surfaced, even when the hub returns several.
                    if (anonymousData.Errors != null && anonymousData.Errors.Count > 0)
                    {
                        throw new MessageException(anonymousData.Errors[0]);
                    }

                    return anonymousData.Data;
                }
            }
        }

        /// <summary>
        /// Downloads the thumbnail of a file stored on the hub and returns it as a frozen WPF
        /// bitmap. pbmxPath is appended to the query string as given.
        /// </summary>
        internal static async Task<BitmapImage> GetPbmxThumb(string url,
            string userGroupKey,
            string pbmxPath,
            CancellationToken cancellationToken)
        {
            url = url.TrimEnd('/') + "/api/FileManager/Thumbnail?path=" + pbmxPath;
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingObdenixHubLists"));
                    }

                    // This is the response content stream, not a copy. It is read while the
                    // response is still inside its using block.
                    var memoryStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

                    var bitmap = new BitmapImage();

                    bitmap.BeginInit();
                    // OnLoad makes EndInit read the whole stream immediately. The image then no
                    // longer depends on the stream, which is disposed together with the response
                    // when the using block ends.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = memoryStream;
                    bitmap.EndInit();
                    // A frozen bitmap is read-only and can be used on any thread. After
                    // ConfigureAwait(false), this code may run off the UI thread that later
                    // displays the image.
                    bitmap.Freeze();

                    return bitmap;
                }
            }
        }

        /// <summary>
        /// Uploads a local file to a hub folder as multipart form data, sending the fields "file",
        /// "path" and, optionally, "username".
        /// </summary>
        internal static async Task SaveFile(string url,
            string userGroupKey,
            string pbmxPath,
            string folder,
            string fileName,
            string username,
            CancellationToken cancellationToken)
        {
            url = url.TrimEnd('/') + "/api/FileManager/Upload";

            // The name under which the hub stores the file is sanitized. The local pbmxPath is not
            // changed.
            fileName = SanitizeFileName(fileName);

            // A null, empty or whitespace folder means the hub root, so "" and "  " are both sent
            // as "/".
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = "/";
            }

            using (var multipartContent = new MultipartFormDataContent())
            {
                byte[] fileBytes;
                // The whole file is loaded into memory before the request is built, so the file
                // handle is closed before any network traffic starts.
                using (var fs = System.IO.File.OpenRead(pbmxPath))
                {
                    fileBytes = new byte[fs.Length];
                    await fs.ReadAsync(fileBytes, 0, fileBytes.Length, cancellationToken);
                }

                var fileContent = new ByteArrayContent(fileBytes);
                fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                // The third argument is the file name sent in the part's Content-Disposition, and
                // that is the sanitized name.
                multipartContent.Add(fileContent, "file", fileName); // file
                multipartContent.Add(new StringContent(folder), "path");

                // A blank username leaves the field out entirely instead of sending an empty
                // value.
                if (!string.IsNullOrWhiteSpace(username))
                {
                    multipartContent.Add(new StringContent(username), "username");
                }

                // The multipart content is disposed by the outer using block, after the request
                // and response are done with it.
                using (var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = multipartContent })
                {
                    request.Headers.Add("UserGroupKey", userGroupKey);
                    using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        switch (response.StatusCode)
                        {
                            case HttpStatusCode.Unauthorized:
                                throw new UnauthorizedRequestException();

                            case HttpStatusCode.NotFound:
                                throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingObdenixHubLists"));
                        }

                        // Any status other than success, 401 and 404 throws, with the raw response
                        // body as the message.
                        if (!response.IsSuccessStatusCode)
                        {
                            var errorMessage = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new MessageException(errorMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Creates a list (ObdenixHUBListDataSource) on the destination hub: creates the variable list
        ///     and (optionally) fills it with all Items from the ObjectElementInfo.
        ///     Ids are not transferred — columns named "Id" are skipped.
        /// </summary>
        internal static async Task CreateHubListOnHubAsync(string url,
            string userGroupKey,
            ObdenixHUBDsListElementInfo hubListElement,
            string listName,
            ObdenixHUBDataSourceColumn[] columns,
            bool includeData,
            CancellationToken cancellationToken)
        {
            // Items are passed only when includeData is set, so the callee's own includeData check
            // and its null check agree. Columns named "Id" are removed inside the callee.
            await CreateAndPopulateVariableListAsync(url,
                userGroupKey,
                listName,
                columns,
                includeData ? hubListElement.Items : null,
                includeData,
                cancellationToken).ConfigureAwait(false);

            // Point the data source to the name of the list created on the hub.
            if (!string.Equals(listName, hubListElement.DataSource.Name, StringComparison.OrdinalIgnoreCase))
            {
                // The local data source is renamed only when the names differ beyond letter case.
                // For example, "Sensors" and "sensors" count as equal, and the local name stays as
                // it was.
                hubListElement.DataSource.Name = listName;
            }
        }

        /// <summary>
        ///     Creates a variable list on the destination hub and fills it with the given data.
        ///     Columns named "Id" are automatically skipped.
        /// </summary>
        internal static async Task CreateAndPopulateVariableListAsync(string url,
            string userGroupKey,
            string listName,
            ObdenixHUBDataSourceColumn[] columns,
            ObjectElementInfoCollection items,
            bool includeData,
            CancellationToken cancellationToken)
        {
            // The filter ignores case, so "Id", "ID" and "id" are all dropped. Because
            // SaveVariableListDataAsync keeps only properties whose names appear in the column
            // set, the Id values are left out of the uploaded rows as well.
            columns = columns.Where(c => !c.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)).ToArray();

            // The list must exist before data is appended to it. If creation throws, no data
            // request is sent.
            await CreateVariableListAsync(url, userGroupKey, listName, columns, cancellationToken).ConfigureAwait(false);

            // A null or empty item collection, or includeData false, creates an empty list and
            // sends no second request.
            if (includeData && items != null && items.Count > 0)
            {
                await SaveVariableListDataAsync(url, userGroupKey, listName, columns, items, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Creates a variable list (no source required), analogous to
        ///     POST /api/VariableListManager/CreateVariableList. Column sources are omitted
        ///     (null) — data is filled with a separate SaveVariableListData call.
        /// </summary>
        internal static async Task CreateVariableListAsync(string url,
            string userGroupKey,
            string listName,
            ObdenixHUBDataSourceColumn[] columns,
            CancellationToken cancellationToken)
        {
            // Sends a single JSON POST describing the new list. Every column has its source fields
            // set to null, so the list carries no binding.
            url = url.TrimEnd('/') + "/api/VariableListManager/CreateVariableList";
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                // Description is sent as an empty string. Each column's Type is sent as the text
                // produced by its ToString, and Json.NET writes the null members as explicit JSON
                // nulls.
                var payload = new
                {
                    Name = listName,
                    Description = string.Empty,
                    Columns = columns.Select(c => new
                    {
                        c.Name,
                        Source = (string)null,
                        Type = c.Type.ToString(),
                        SourceTypeName = (string)null,
                        SourceVariableName = (string)null,
                    }).ToArray()
                };
                request.Content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_HubTooOld"));
                    }

                    // Data and Authenticated are part of the expected shape but are never read.
                    // Only Errors decides the outcome.
                    var jsonDefinition = new { Errors = new List<string>(), Data = false, Authenticated = false };
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var anonymousData = JsonConvert.DeserializeAnonymousType(content, jsonDefinition);
                    // Errors are checked before the status code, so a hub error text is preferred
                    // over the raw body when both are present.
                    if (anonymousData.Errors != null && anonymousData.Errors.Count > 0)
                    {
                        throw new MessageException(anonymousData.Errors[0]);
                    }

                    // A non-success status without any error entries still throws, with the raw
                    // body as the message.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new MessageException(content);
                    }
                }
            }
        }

        /// <summary>
        ///     Creates an MQTT variable analogous to
        ///     POST /api/MqttVariablesManager/MqttVariables. Folder/ListId are not sent.
        /// </summary>
        internal static async Task CreateMqttVariableAsync(string url,
            string userGroupKey,
            string topic,
            string dataType,
            CancellationToken cancellationToken)
        {
            // Creates one MQTT variable for the given topic. dataType is sent as a string exactly
            // as the caller passed it.
            url = url.TrimEnd('/') + "/api/MqttVariablesManager/MqttVariables";
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                // Folder and ListId are written as explicit JSON nulls, so the request always
                // contains all four keys.
                var payload = new
                {
                    Topic = topic,
                    DataType = dataType,
                    Folder = (object)null,
                    ListId = (string)null
                };
                request.Content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_HubTooOld"));
                    }

                    // Same envelope handling as CreateVariableListAsync: the first error entry
                    // wins, and otherwise a failure status throws the raw body.
                    var jsonDefinition = new { Errors = new List<string>(), Data = false, Authenticated = false };
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var anonymousData = JsonConvert.DeserializeAnonymousType(content, jsonDefinition);
                    if (anonymousData.Errors != null && anonymousData.Errors.Count > 0)
                    {
                        throw new MessageException(anonymousData.Errors[0]);
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new MessageException(content);
                    }
                }
            }
        }

        /// <summary>
        ///     Fills an existing target variable list with batch data (analogous to
        ///     POST /api/VariableListManager/SaveVariableListData). Only the values of the
        ///     selected columns are sent.
        /// </summary>
        internal static async Task SaveVariableListDataAsync(string url,
            string userGroupKey,
            string listName,
            ObdenixHUBDataSourceColumn[] selectedColumns,
            ObjectElementInfoCollection items,
            CancellationToken cancellationToken)
        {
            // Builds one Append instruction per item and posts them all together in a single
            // request.
            url = url.TrimEnd('/') + "/api/VariableListManager/SaveVariableListData";

            // HashSet uses the default ordinal, case-sensitive comparer here. A property named
            // "name" does not match a column named "Name" and is dropped, unlike the
            // case-insensitive Id filter in CreateAndPopulateVariableListAsync.
            var sourceColumnNames = new HashSet<string>(selectedColumns.Select(c => c.Name));
            var instructionSet = new ObdenixHUBDataInstructionSet();
            // Every item yields an instruction, even one with none of the selected properties,
            // which then carries an empty Data dictionary.
            foreach (var item in items)
            {
                var data = new Dictionary<string, object>();
                foreach (var property in item.Properties)
                {
                    if (sourceColumnNames.Contains(property.Name))
                    {
                        // Assigning through the indexer means that if an item repeats a property
                        // name, the last value wins instead of throwing.
                        data[property.Name] = property.Value;
                    }
                }
                // Each row is appended with LineNumber 0, so row order on the hub follows the
                // order of items in the collection.
                var listInstruction = new ObdenixHUBDataListInstruction(listName)
                {
                    OpCode = ObdenixHUBDataListInstructionType.Append,
                    LineNumber = 0,
                    Data = data
                };

                instructionSet.ListInstructions.Add(listInstruction);
            }

            // Because every item produces an instruction, this is reached only when items is
            // empty. In that case no request is sent.
            if (instructionSet.ListInstructions.Count == 0)
            {
                return;
            }

            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                // The whole instruction set goes into one JSON body, so large item collections
                // produce a single large request.
                request.Content = new StringContent(JsonConvert.SerializeObject(instructionSet), Encoding.UTF8, "application/json");
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_HubTooOld"));
                    }

                    // Failure here is decided by the status code alone. The body is not parsed as
                    // an envelope, and its raw text becomes the message.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new MessageException(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the hub's variable lists in the order the hub sent them. Unlike the flow lists,
        /// they are not sorted here.
        /// </summary>
        internal static async Task<List<ObdenixHUBDataSource>> GetVariableListsAsync(string url,
            string userGroupKey,
            CancellationToken cancellationToken)
        {
            url = url.TrimEnd('/') + "/api/VariableListManager/GetVariableLists";
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_HubTooOld"));
                    }

                    var jsonDefinition = new
                    {
                        Errors = new List<string>(),
                        Data = new List<ObdenixHUBDataSource>()
                    };

                    var anonymousData = JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync().ConfigureAwait(false), jsonDefinition);
                    if (anonymousData.Errors != null && anonymousData.Errors.Count > 0)
                    {
                        throw new MessageException(anonymousData.Errors[0]);
                    }

                    return anonymousData.Data;
                }
            }
        }

        /// <summary>
        /// Gets the list on hub flow.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="userGroupKey">The user group key.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        internal static async Task<List<ObdenixHUBDataSource>> GetFlowVariableListsAsync(string url,
            string userGroupKey,
            CancellationToken cancellationToken)
        {
            // The try covers the whole exchange. Unauthorized, not found, cancellation, network
            // failures and malformed JSON all produce an empty list instead of an exception.
            try
            {
                url = url.TrimEnd('/') + "/api/flowmanager/getflowlists";

                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    request.Headers.Add("UserGroupKey", userGroupKey);

                    using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        switch (response.StatusCode)
                        {
                            case HttpStatusCode.Unauthorized:
                                throw new UnauthorizedRequestException();

                            case HttpStatusCode.NotFound:
                                throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingObdenixHubLists"));
                        }

                        var jsonDefinition = new
                        {
                            Errors = new List<string>(),
                            Data = new List<ObdenixHUBDataSource>()
                        };

                        string jsonData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        // The list names come from walking the raw JSON tree, not from the
                        // envelope's Data. A parse failure here is caught below.
                        var names = GetHubFlowOutputListNamesAndIds(jsonData);

                        // The envelope is deserialized only to inspect Errors. Its Data is
                        // discarded in favour of the names parsed above.
                        var anonymousData = JsonConvert.DeserializeAnonymousType(jsonData, jsonDefinition);

                        if (anonymousData.Errors != null && anonymousData.Errors.Count > 0)
                        {
                            throw new MessageException(anonymousData.Errors[0]);
                        }

                        // Sorted by Name with the default string comparer, so the result does not
                        // depend on the hub's order.
                        return names.OrderBy(l => l.Name).ToList();

                    }
                }
            }
            catch
            {
                return new List<ObdenixHUBDataSource>();
            }
        }

        /// <summary>
        /// Walks exactly three levels: data, then child, then child. It collects nodes whose
        /// typeName is "hubFlowOutputList" into data sources that carry a dotted name and a flow
        /// list ID.
        /// </summary>
        public static List<ObdenixHUBDataSource> GetHubFlowOutputListNamesAndIds(string json)
        {
            var result = new List<ObdenixHUBDataSource>();

            var root = JObject.Parse(json);
            // JObject's string indexer is case-sensitive, so the key must be lower-case "data".
            // The envelope deserialization above, by contrast, binds "Data" regardless of case.
            var packages = root["data"] as JArray;

            foreach (var pkg in packages)
            {
                string pkgName = pkg["name"]?.ToString();

                // Packages without a child array are skipped instead of failing.
                var layerOnePackages = pkg["child"] as JArray;
                if (layerOnePackages == null)
                {
                    continue;
                }

                foreach (var layerOnePackage in layerOnePackages)
                {
                    string layerOnePackageName = layerOnePackage["name"]?.ToString();

                    var nodes = layerOnePackage["child"] as JArray;
                    if (nodes == null)
                    {
                        continue;
                    }

                    foreach (var node in nodes)
                    {
                        // Only nodes at the third level are checked, so output lists nested any
                        // deeper are not found.
                        if (node["typeName"]?.ToString() == "hubFlowOutputList")
                        {
                            string nodeName = node["name"]?.ToString();
                            // A missing ID yields 0. GetVariableListColumnsAsync and
                            // GetObdenixHUBListDataSourceContentAsync treat any set FlowListID,
                            // including 0, as a flow list.
                            int listId = node["hubFlowOutputListId"]?.ToObject<int>() ?? 0;

                            // Replace removes every ".pbfx" in the package name, not only a
                            // trailing one. For example, package "Line1.pbfx", inner package
                            // "Sorting" and node "Out" give "Line1.Sorting.Out".
                            result.Add(new ObdenixHUBDataSource
                            {
                                Name = $"{pkgName.Replace(".pbfx", string.Empty)}.{layerOnePackageName}.{nodeName}",
                                FlowListID = listId
                            });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Asks for at most one row (MaxRows=1) just to learn the list's columns, then returns the
        /// Columns of the returned list data.
        /// </summary>
        internal static async Task<List<ObdenixHUBDataSourceColumn>> GetVariableListColumnsAsync(string url,
            ObdenixHUBDataSource variableList,
            string userGroupKey,
            CancellationToken cancellationToken)
        {

            // A null FlowListID selects a variable list addressed by name. A set value selects a
            // flow list addressed by ID. Both requests are plain GETs.
            if (!variableList.FlowListID.HasValue)
            {
                url = url.TrimEnd('/') + "/api/VariableListManager/GetVariableListData?Name=" + variableList.Name + "&MaxRows=1";
            }
            else
            {
                url = $"{url.TrimEnd('/')}/api/flowmanager/getflowlistdata?ID={variableList.FlowListID}&MaxRows=1";
            }

            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("_General_ErrorOnGettingObdenixHubListData"));

                    }

                    var jsonDefinition = new
                    {
                        Errors = new List<string>(),
                        Data = new ObdenixHUBListDataSource(),
                    };

                    var anonymousData = JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync().ConfigureAwait(false), jsonDefinition);

                    var responseObject = new ObdenixHUBDataReadResponse();

                    // Unlike most methods here, all errors are joined and thrown as a plain
                    // Exception rather than a MessageException. For example, ["a", "b"] gives "a,
                    // b", and Trim(',') strips commas only at the two ends.
                    if (anonymousData.Errors.Count > 0)
                    {
                        throw new Exception(string.Join(", ", anonymousData.Errors).Trim(','));
                    }

                    // The single list is wrapped in ObdenixHUBDataReadResponse, in the same way
                    // GetObdenixHUBListDataSourceContentAsync wraps it before calling ToDataTable.
                    responseObject.ListData = new ObdenixHUBListDataSource[1];
                    responseObject.ListData[0] = anonymousData.Data;

                    return responseObject.ListData[0].Columns.ToList();
                }
            }
        }

        /// <summary>
        /// Fetches list content as a DataTable. Paging and order travel in the query string, while
        /// the column selection, sort column, filter and SQL script travel in a JSON body.
        /// </summary>
        internal static async Task<DataTable> GetObdenixHUBListDataSourceContentAsync(string url,
            string userGroupKey,
            ObdenixHUBDataSource variableList,
            bool isAscendingOrder,
            int maxRows,
            List<ObdenixHUBDataSourceColumn> selectedColumns,
            string dataFilter,
            string sortColumnName,
            string sqlScript,
            CancellationToken cancellationToken)
        {
            // maxRows is sent as given and is also passed to ToDataTable below.
            string parameters = $"&MaxRows={maxRows}";

            if (!variableList.FlowListID.HasValue)
            {
                // The name or ID goes into the query string unescaped. isAscendingOrder is written
                // using bool's ToString.
                url = $"{url.TrimEnd('/')}/api/VariableListManager/GetVariableListData?Name={variableList.Name}&IsAscendingOrder={isAscendingOrder}{parameters}";
            }
            else
            {
                url = $"{url.TrimEnd('/')}/api/flowmanager/getflowlistdata?ID={variableList.FlowListID}&IsAscendingOrder={isAscendingOrder}{parameters}";
            }

            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                dynamic jsonRequest = new ExpandoObject();
                // A null selectedColumns makes Columns a JSON null. An empty list sends an empty
                // array.
                jsonRequest.Columns = selectedColumns?.Select(p => p.Name).ToList();
                jsonRequest.SortColumnName = sortColumnName;
                jsonRequest.DataFilter = dataFilter;

                // The script is sent as evaluated by ScriptHelper.EvalText, not as the raw text
                // the caller passed.
                string computedScript = ScriptHelper.EvalText(sqlScript);
                jsonRequest.SqlScript = computedScript;
                var payloadObj = JsonConvert.SerializeObject(jsonRequest);
                request.Content = new StringContent(payloadObj);

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("_General_ErrorOnGettingObdenixHubListData"));

                    }

                    var jsonDefinition = new
                    {
                        Errors = new List<string>(),
                        Data = new ObdenixHUBListDataSource(),
                    };

                    var anonymousData = JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync().ConfigureAwait(false), jsonDefinition);
                    var responseObject = new ObdenixHUBDataReadResponse();
                    if (anonymousData.Errors.Count > 0)
                    {
                        throw new Exception(string.Join(", ", anonymousData.Errors).Trim(','));
                    }

                    responseObject.ListData = new ObdenixHUBListDataSource[1];
                    responseObject.ListData[0] = anonymousData.Data;

                    // Converts the single returned list into a DataTable, passing maxRows along.
                    return responseObject.ToDataTable(maxRows);
                }
            }
        }

        /// <summary>
        /// Deletes a stored file under RootFolderPath. A missing file is a no-op.
        /// </summary>
        internal static void ClearHubInfo(string filePath)
        {
            string absolutePath = Path.Combine(RootFolderPath, filePath);
            if (File.Exists(absolutePath))
            {
                File.Delete(absolutePath);
            }
        }

        /// <summary>
        /// Refreshes the ObdenixHub authentication token if it has expired.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        public static async Task RefreshObdenixHubAuthenticationTokenAsync(CancellationToken cancellationToken)
        {
            // Renews the stored user token when it is expired. The new tokens are written back to
            // the authentication file.
            ObdenixHubAuthenticationInfo authInfo = ReadObdenixHubAuthenticationInfo();
            // With no stored file, unreadable content or no user name there is nothing to refresh,
            // and the method returns silently.
            if (authInfo?.UserName == null)
            {
                return;
            }

            // Refreshes only when ValidUntil is at least a minute in the past. For example, with
            // ValidUntil at 10:00 UTC, nothing happens at 10:00:30, and a refresh occurs from
            // 10:01 on. A null ValidUntil never triggers a refresh.
            if (authInfo.ValidUntil != null && authInfo.ValidUntil <= DateTime.UtcNow.AddMinutes(-1.0))
            {
                // ReadObdenixHUBInfo never returns null, but a missing or invalid file yields a
                // default object whose HubUrl may be unset.
                ObdenixHubInfo obdenixHUBInfo = ObdenixHUBHelper.ReadObdenixHUBInfo("HUBInfo.pbcx");

                ObdenixHubAuthenticationResponse newTokenInfo;
                // The refresh token is used only while it stays valid for more than a minute.
                // Otherwise the method logs in again with the stored user name and password.
                if (authInfo.RefreshTokenValidUntil != null && authInfo.RefreshTokenValidUntil > DateTime.UtcNow.AddMinutes(1.0))
                {
                    newTokenInfo = await RefreshAuthenticationTokenAsync(authInfo.RefreshToken, obdenixHUBInfo.HubUrl, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    newTokenInfo = await AuthenticateWithHubAsync(authInfo.UserName, authInfo.Password, obdenixHUBInfo.HubUrl, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }

                // The user and organization fields are carried over unchanged. Only the four token
                // fields take the new values.
                SaveObdenixHubAuthenticationInfo(new ObdenixHubAuthenticationInfo()
                {
                    UserName = authInfo.UserName,
                    Password = authInfo.Password,
                    OrganizationName = authInfo.OrganizationName,
                    OrganizationId = authInfo.OrganizationId,
                    AccessToken = newTokenInfo.Authentication.AccessToken,
                    ValidUntil = newTokenInfo.Authentication.ValidUntil,
                    RefreshToken = newTokenInfo.Authentication.RefreshToken,
                    RefreshTokenValidUntil = newTokenInfo.Authentication.RefreshTokenValidUntil
                });
            }
        }

        /// <summary>
        /// Refreshes the box authentication token if it has expired.
        /// </summary>
        /// <param name="obdenixDevice">The target device.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public static async Task<ObdenixHubBaseAuthenticationInfo> RefreshObdenixHubBoxAuthenticationTokenAsync(ObdenixDevice obdenixDevice, CancellationToken cancellationToken)
        {
            // A device without an access token gets no token at all, and nothing is refreshed.
            if (string.IsNullOrWhiteSpace(obdenixDevice.AccessToken))
            {
                return null;
            }

            // The passed device's tokens are returned as they are until a full minute after
            // ValidUntil. A null ValidUntil makes this comparison false, so the method goes on to
            // check the saved copy.
            if (obdenixDevice.ValidUntil > DateTime.UtcNow.AddMinutes(-1.0))
            {
                return new ObdenixHubBaseAuthenticationInfo()
                {
                    AccessToken = obdenixDevice?.AccessToken,
                    ValidUntil = obdenixDevice?.ValidUntil,
                    RefreshToken = obdenixDevice?.RefreshToken,
                    RefreshTokenValidUntil = obdenixDevice?.RefreshTokenValidUntil
                };
            }

            // Ensure the user token used to authenticate against the box endpoint is not expired.
            await RefreshObdenixHubAuthenticationTokenAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            // Re-read after the refresh so that the bearer token used below is the renewed user
            // token.
            ObdenixHubAuthenticationInfo authInfo = ReadObdenixHubAuthenticationInfo();
            if (authInfo?.UserName == null)
            {
                return null;
            }

            // Reloads the saved devices and matches by BoxId using ordinal ==. The saved copy, not
            // the passed object, is updated and persisted later.
            ObdenixDeviceCollection devices = ObdenixDeviceCollection.CreateFromUserData();
            ObdenixDevice device = devices.FirstOrDefault(d => d.BoxId == obdenixDevice.BoxId);
            if (device == null)
            {
                return null;
            }

            // If the saved copy has no token, the passed device's tokens are returned unchanged.
            if (string.IsNullOrWhiteSpace(device.AccessToken))
            {
                return new ObdenixHubBaseAuthenticationInfo()
                {
                    AccessToken = obdenixDevice?.AccessToken,
                    ValidUntil = obdenixDevice?.ValidUntil,
                    RefreshToken = obdenixDevice?.RefreshToken,
                    RefreshTokenValidUntil = obdenixDevice?.RefreshTokenValidUntil
                };
            }

            // Same one-minute rule, applied to the saved copy. A null ValidUntil skips the refresh
            // and falls through to return the saved tokens.
            if (device.ValidUntil <= DateTime.UtcNow.AddMinutes(-1.0))
            {
                ObdenixHubInfo obdenixHUBInfo = ObdenixHUBHelper.ReadObdenixHUBInfo("HUBInfo.pbcx");

                // Refresh the box access token if the refresh token is still valid.
                ObdenixHubBoxAuthenticationResponse newTokenInfo;
                // The box refresh token must stay valid for more than a minute. Otherwise null is
                // returned instead of an expired token.
                if (device.RefreshTokenValidUntil > DateTime.UtcNow.AddMinutes(1.0))
                {
                    newTokenInfo = await RefreshBoxAuthenticationTokenAsync(authInfo.AccessToken, device.RefreshToken, obdenixHUBInfo.HubUrl, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    return null;
                }

                // When the hub answers without an Authentication part, the saved tokens are
                // returned and nothing is written.
                if (newTokenInfo?.Authentication == null)
                {
                    return new ObdenixHubBaseAuthenticationInfo()
                    {
                        AccessToken = device?.AccessToken,
                        ValidUntil = device?.ValidUntil,
                        RefreshToken = device?.RefreshToken,
                        RefreshTokenValidUntil = device?.RefreshTokenValidUntil
                    };
                }

                var refreshedInfo = new ObdenixHubBaseAuthenticationInfo()
                {
                    AccessToken = newTokenInfo.Authentication.AccessToken,
                    ValidUntil = newTokenInfo.Authentication.ValidUntil,
                    RefreshToken = newTokenInfo.Authentication.RefreshToken,
                    RefreshTokenValidUntil = newTokenInfo.Authentication.RefreshTokenValidUntil
                };
                // The new tokens are copied onto the saved device and the whole collection is
                // saved, so later reads through CreateFromUserData see them.
                device.AccessToken = refreshedInfo.AccessToken;
                device.ValidUntil = refreshedInfo.ValidUntil;
                device.RefreshToken = refreshedInfo.RefreshToken;
                device.RefreshTokenValidUntil = refreshedInfo.RefreshTokenValidUntil;

                devices.Save();

                return refreshedInfo;
            }

            // The saved copy may hold newer tokens than the passed device, so its values are
            // returned.
            return new ObdenixHubBaseAuthenticationInfo()
            {
                AccessToken = device.AccessToken,
                ValidUntil = device.ValidUntil,
                RefreshToken = device.RefreshToken,
                RefreshTokenValidUntil = device.RefreshTokenValidUntil
            };
        }

        /// <summary>
        /// Serializes to JSON and writes the UTF-8 bytes through
        /// CryptoHelper.UserEncryptDataToStream into HUBAuthenticationInfo.pbcx. FileMode.Create
        /// replaces any existing file, and File.Open does not create a missing RootFolderPath
        /// directory. Exceptions propagate here, unlike in the read method.
        /// </summary>
        public static bool SaveObdenixHubAuthenticationInfo(ObdenixHubAuthenticationInfo authInfo)
        {
            string absolutePath = Path.Combine(RootFolderPath, "HUBAuthenticationInfo.pbcx");
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(authInfo));
            using (FileStream stream = File.Open(absolutePath, FileMode.Create))
            {
                return CryptoHelper.UserEncryptDataToStream(bytes, stream);
            }
        }

        /// <summary>
        /// Returns null for a missing file, empty decrypted content or any exception. Exceptions
        /// are logged, so callers only need to check for null.
        /// </summary>
        public static ObdenixHubAuthenticationInfo ReadObdenixHubAuthenticationInfo()
        {
            try
            {
                string absolutePath = Path.Combine(RootFolderPath, "HUBAuthenticationInfo.pbcx");
                if (!File.Exists(absolutePath))
                {
                    return null;
                }

                using (FileStream fileStream = File.OpenRead(absolutePath))
                {
                    // The file length is cast to int and passed as the number of bytes to decrypt.
                    byte[] bytes = CryptoHelper.UserDecryptDataFromStream(fileStream, (int)fileStream.Length);
                    if (bytes == null || bytes.Length == 0)
                    {
                        return null;
                    }

                    string decryptedJson = Encoding.UTF8.GetString(bytes);
                    return JsonConvert.DeserializeObject<ObdenixHubAuthenticationInfo>(decryptedJson);
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Writes hub connection info with CryptoHelper.EncryptAndSignTextToFile. Failures are
        /// logged and swallowed, so the caller cannot tell whether the save succeeded.
        /// </summary>
        internal static void SaveObdenixHUBInfo(ObdenixHubInfo hubInfo, string filePath)
        {
            try
            {
                string absolutePath = Path.Combine(RootFolderPath, filePath);

                CryptoHelper.EncryptAndSignTextToFile(JsonConvert.SerializeObject(hubInfo), absolutePath);
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        /// <summary>
        /// Never returns null: a missing file, failed validation or empty content gives a new
        /// default ObdenixHubInfo.
        /// </summary>
        public static ObdenixHubInfo ReadObdenixHUBInfo(string filePath)
        {
            string absolutePath = Path.Combine(RootFolderPath, filePath);


            // File.Exists is checked first so that DecryptAndValidateFromFile runs only on a file
            // that exists. If validation fails, the default object below is returned.
            if (File.Exists(absolutePath) && CryptoHelper.DecryptAndValidateFromFile(absolutePath, string.Empty, out string serializedHUBInfo))
            {
                if (!String.IsNullOrEmpty(serializedHUBInfo))
                {
                    return JsonConvert.DeserializeObject<ObdenixHubInfo>(serializedHUBInfo);
                }
            }
            return new ObdenixHubInfo();
        }

        /// <summary>
        /// Posts to the version endpoint and returns the envelope's Data text without checking
        /// Errors. SupportsBoxGroupsAsync parses this text.
        /// </summary>
        internal static async Task<string> GetHubVersionAsync(string url,
            string userGroupKey,
            CancellationToken cancellationToken)
        {
            url = url.TrimEnd('/') + "/api/Auth/GetHubVersion";
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnConnectingToObdenixHub"));
                    }

                    var jsonDefinition = new { Errors = new List<string>(), Data = string.Empty };

                    var anonymousData = JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync().ConfigureAwait(false), jsonDefinition);

                    return anonymousData.Data;
                }
            }
        }

        /// <summary>
        /// Reads hub details from the connection manager endpoint and returns the Data object after
        /// the usual error checks.
        /// </summary>
        internal static async Task<ObdenixHubInfoResponse> GetHubInfoAsync(string url,
            string userGroupKey,
            CancellationToken cancellationToken)
        {
            url = url.TrimEnd('/') + "/api/HubConnectionManager/GetHubInfo";
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnConnectingToObdenixHub"));
                    }

                    var jsonDefinition = new
                    {
                        Errors = new List<string>(),
                        Data = new ObdenixHubInfoResponse()
                    };

                    var anonymousData = JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync().ConfigureAwait(false), jsonDefinition);
                    if (anonymousData.Errors != null && anonymousData.Errors.Count > 0)
                    {
                        throw new MessageException(anonymousData.Errors[0]);
                    }

                    return anonymousData.Data;
                }
            }
        }

        /// <summary>
        /// Probes the token endpoint with an empty POST and no headers. Any status other than 404,
        /// such as 400 or 401, counts as the endpoint existing. Network failures propagate.
        /// </summary>
        internal static async Task<bool> IsHubAuthenticateEndpointExistsAsync(string url, CancellationToken cancellationToken)
        {
            url = url.TrimEnd('/') + "/api/external/Auth/token";
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    return response.StatusCode != HttpStatusCode.NotFound;
                }
            }
        }

        /// <summary>
        /// Logs in with user name and password. No UserGroupKey header is sent. The body keys are
        /// "userName" and "UserPassword", exactly as written.
        /// </summary>
        internal static async Task<ObdenixHubAuthenticationResponse> AuthenticateWithHubAsync(string username,
            string password,
            string url,
            CancellationToken cancellationToken)
        {
            url = url.TrimEnd('/') + "/api/external/Auth/token";
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(new
                {
                    userName = username,
                    UserPassword = password
                }), Encoding.UTF8, "application/json");

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingBoxesFromTheHub_"));
                    }

                    // The response is deserialized directly, without an Errors check, and statuses
                    // other than 401 and 404 are not treated as failures here.
                    string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<ObdenixHubAuthenticationResponse>(json);
                }

            }
        }

        /// <summary>
        /// Exchanges a user refresh token for new tokens. Errors are checked first, and the same
        /// JSON text is then deserialized into the full response type.
        /// </summary>
        internal static async Task<ObdenixHubAuthenticationResponse> RefreshAuthenticationTokenAsync(
            string refreshToken,
            string url,
            CancellationToken cancellationToken)
        {
            url = url?.TrimEnd('/') + "/api/external/Auth/refresh-token";
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(new
                {
                    refreshToken = refreshToken,
                }), Encoding.UTF8, "application/json");

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingBoxesFromTheHub_"));
                    }

                    var jsonDefinition = new { Errors = new List<string>() };

                    string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var anonymousData = JsonConvert.DeserializeAnonymousType(json, jsonDefinition);
                    if (anonymousData.Errors?.Count > 0)
                    {
                        throw new MessageException(anonymousData.Errors[0]);
                    }

                    return JsonConvert.DeserializeObject<ObdenixHubAuthenticationResponse>(json);
                }
            }
        }

        /// <summary>
        /// Exchanges a box refresh token for new box tokens. The user's access token is sent as a
        /// Bearer authorization, so it must be current.
        /// </summary>
        internal static async Task<ObdenixHubBoxAuthenticationResponse> RefreshBoxAuthenticationTokenAsync(
            string hubUserToken,
            string refreshToken,
            string url,
            CancellationToken cancellationToken)
        {
            url = url?.TrimEnd('/') + "/api/external/BoxAuth/refresh-token";
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", hubUserToken);
                request.Content = new StringContent(JsonConvert.SerializeObject(new
                {
                    refreshToken = refreshToken,
                }), Encoding.UTF8, "application/json");
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingBoxesFromTheHub_"));
                    }

                    var jsonDefinition = new { Errors = new List<string>() };

                    string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var anonymousData = JsonConvert.DeserializeAnonymousType(json, jsonDefinition);
                    if (anonymousData.Errors?.Count > 0)
                    {
                        throw new MessageException(anonymousData.Errors[0]);
                    }

                    return JsonConvert.DeserializeObject<ObdenixHubBoxAuthenticationResponse>(json);
                }
            }
        }

        /// <summary>
        /// Loads the hub's boxes. When the hub version allows it, the method first asks for auth
        /// tokens. If that attempt returns an error, it retries once without them. Returns null
        /// when the hub lists no boxes.
        /// </summary>
        internal static async Task<List<ObdenixDevice>> GetObdenixHUBBoxesByGroupKeyAsync(string url, string userGroupKey, bool isCloudHub, CancellationToken cancellationToken)
        {
            bool useAuthToken = await SupportsBoxGroupsAsync(url, userGroupKey, cancellationToken).ConfigureAwait(false);
            (List<ObdenixDevice> hubDevices, string hubError) = await GetObdenixHUBBoxesAsync(url, userGroupKey, useAuthToken, cancellationToken).ConfigureAwait(false);
            // An empty error text means success, whether the list is populated or null.
            if (hubError.IsNullOrWhiteSpace())
            {
                return hubDevices;
            }

            // When auth tokens were not requested there is nothing to fall back to, so the first
            // error is thrown.
            if (!useAuthToken)
            {
                throw new MessageException(hubError);
            }

            (List<ObdenixDevice> devices, string fallbackError) = await GetObdenixHUBBoxesAsync(url, userGroupKey, false, cancellationToken).ConfigureAwait(false);
            // When the fallback also fails, the error from the first attempt is thrown, not the
            // fallback's own text.
            if (fallbackError.IsNotNullOrWhiteSpace())
            {
                throw new MessageException(hubError);
            }

            return devices;
        }

        /// <summary>
        /// Returns true only for a hub version that parses and compares greater than
        /// LastHubVersionWithoutBoxGroups. 401 is rethrown, and every other failure, including a
        /// missing or unparsable version, counts as no support.
        /// </summary>
        private static async Task<bool> SupportsBoxGroupsAsync(string url, string userGroupKey, CancellationToken cancellationToken)
        {
            try
            {
                string hubVersionValue = await GetHubVersionAsync(url, userGroupKey, cancellationToken).ConfigureAwait(false);
                return ProductVersion.TryParse(hubVersionValue, out ProductVersion hubVersion) && hubVersion > LastHubVersionWithoutBoxGroups;
            }
            catch (UnauthorizedRequestException)
            {
                throw;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns hub-reported errors as a tuple so the caller can retry. 401 and 404 still throw.
        /// </summary>
        private static async Task<(List<ObdenixDevice> boxes, string error)> GetObdenixHUBBoxesAsync(
            string url,
            string userGroupKey,
            bool useAuthToken,
            CancellationToken cancellationToken)
        {
            url = url.TrimEnd('/') + "/api/BoxManager/GetBoxes";
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                if (useAuthToken)
                {
                    // The header is added only when useAuthToken is set. The BoxToken fields
                    // mapped below are read from whatever the response contains.
                    request.Headers.Add("AuthTokenEnabled", "True");
                }

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingBoxesFromTheHub_"));
                    }

                    var jsonDefinition = new
                    {
                        Errors = new List<string>(),
                        Data = new List<ObdenixDeviceResponse>()
                    };

                    var anonymousData = JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync().ConfigureAwait(false), jsonDefinition);
                    // Error entries are reported before the status code is checked, so the hub's
                    // own message is preferred over the generic text.
                    if (anonymousData.Errors != null && anonymousData.Errors.Count > 0)
                    {
                        return (null, anonymousData.Errors[0]);
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        return (null, ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingBoxesFromTheHub_"));
                    }

                    // An absent or empty Data array yields a null list, not an empty one.
                    List<ObdenixDevice> target = null;
                    if (anonymousData.Data?.Count > 0)
                    {
                        target = new List<ObdenixDevice>();
                        foreach (var pbd in anonymousData.Data)
                        {
                            var obdenixDevice = new ObdenixDevice(pbd.BoxID)
                            {
                                Name = pbd.Name,
                                Username = pbd.Username,
                                IPAddress = pbd.IPAddress,
                                RuntimeVersion = pbd.RuntimeVersion,
                                CloudId = pbd.CloudId,
                                HubDbId = pbd.BoxDbId,
                                HubBoxGroup = pbd.BoxGroup,
                                IsHubAuthTrusted = pbd.IsHubAuthTrusted,
                                AccessToken = pbd.BoxToken?.AccessToken,
                                ValidUntil = pbd.BoxToken?.ValidUntil,
                                RefreshToken = pbd.BoxToken?.RefreshToken,
                                RefreshTokenValidUntil = pbd.BoxToken?.RefreshTokenValidUntil
                            };

                            // The hub sends the password as Base64 of UTF-8 text, which is decoded
                            // here. A value that is not valid Base64 makes
                            // Convert.FromBase64String throw a FormatException, which aborts the
                            // whole list.
                            if (pbd.Password.IsNotNullOrWhiteSpace())
                            {
                                var base64EncodedBytes = Convert.FromBase64String(pbd.Password);
                                var password = Encoding.UTF8.GetString(base64EncodedBytes);
                                obdenixDevice.Password = password;
                            }

                            target.Add(obdenixDevice);
                        }
                    }

                    return (target, null);
                }
            }
        }

        /// <summary>
        /// Merges hub boxes into the saved collection. It numbers groups, overwrites boxes whose
        /// username differs, drops hub-synchronized boxes that the hub no longer lists, adds or
        /// updates the hub's boxes, and applies hub box groups. Returns whether anything was marked
        /// as changed. hubDevices itself is modified.
        /// </summary>
        public static async Task<bool> SynchronizeDevices(List<ObdenixDevice> hubDevices, ObdenixDeviceCollection savedDevices, bool overwrite)
        {
            bool changed = false;

            // A copy taken before hubDevices is modified below, so the final box-group pass still
            // sees every box the hub reported.
            var hubDevicesNames = hubDevices?.ToList();

            // If any device lacks a GroupOrder, every device is renumbered by group name in sorted
            // order. For example, groups "B", "A", "A" give both "A" devices "0" and the "B"
            // device "1".
            if (savedDevices.Any(a => a.GroupOrder.IsNullOrEmpty()))
            {
                var groups = savedDevices.GroupBy(a => a.Group)
                    .OrderBy(a => a.Key);

                int i = 0;
                foreach (var devices in groups)
                {
                    foreach (var device in devices)
                    {
                        device.GroupOrder = Convert.ToString(i, CultureInfo.InvariantCulture);
                    }
                    i++;
                }
            }

            // Hub boxes whose BoxId matches a saved device with a different Username, ignoring
            // case in both comparisons.
            var readOnlyDevices = hubDevices == null
                ? new List<ObdenixDevice>()
                : hubDevices.Where(device => savedDevices.Any(newDevice => newDevice.BoxId.Equals(device.BoxId, StringComparison.InvariantCultureIgnoreCase) && (newDevice.Username.Equals(device.Username, StringComparison.InvariantCultureIgnoreCase) == false)))
                    .ToList();

            // Those saved devices take over the hub's credentials, identifiers and tokens, and
            // become hub-synchronized.
            if (readOnlyDevices != null && readOnlyDevices.Any())
            {
                changed = true;
                foreach (var overwriteDevice in readOnlyDevices)
                {
                    var device = savedDevices.FirstOrDefault(d => d.BoxId.Equals(overwriteDevice.BoxId, StringComparison.InvariantCultureIgnoreCase));
                    if (device != null)
                    {
                        device.IsHubSynchronized = true;
                        device.Username = overwriteDevice.Username;
                        device.Password = overwriteDevice.Password;
                        device.CloudId = overwriteDevice.CloudId;
                        device.HubDbId = overwriteDevice.HubDbId;
                        device.IsHubAuthTrusted = overwriteDevice.IsHubAuthTrusted;
                        device.AccessToken = overwriteDevice.AccessToken;
                        device.ValidUntil = overwriteDevice.ValidUntil;
                        device.RefreshToken = overwriteDevice.RefreshToken;
                        device.RefreshTokenValidUntil = overwriteDevice.RefreshTokenValidUntil;
                    }
                }
            }

            // Iterates over a ToList snapshot so that removing from savedDevices is allowed. When
            // hubDevices is null, every hub-synchronized device is removed.
            foreach (var synchronizedDevice in savedDevices.Where(d => d.IsHubSynchronized).ToList())
            {
                if (hubDevices?.Any(d => d.BoxId.Equals(synchronizedDevice.BoxId, StringComparison.InvariantCultureIgnoreCase)) != true)
                {
                    changed = true;
                    savedDevices.Remove(synchronizedDevice);
                }
            }

            // changed is set whenever the hub returned any box, even if no saved value actually
            // differs.
            if (hubDevices?.Any() == true)
            {
                // Boxes already handled above are removed from the caller's list so the merge loop
                // below does not process them again.
                if (readOnlyDevices != null && readOnlyDevices.Any())
                {
                    foreach (var device in readOnlyDevices)
                    {
                        hubDevices.Remove(device);
                    }
                }

                changed = true;
                // New boxes join the first device grouped as "default", ignoring case. Otherwise
                // they join the device with the smallest GroupOrder, compared as strings, so "10"
                // sorts before "2".
                var defaultDevice = savedDevices.Where(a =>
                    string.Equals(a.Group, "default", StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault();

                if (defaultDevice == null)
                {
                    defaultDevice = savedDevices.OrderBy(a => a.GroupOrder).FirstOrDefault();
                }

                var defaultGroup = defaultDevice;

                string defaultGroupOrder = null;

                // With no saved devices at all, new boxes get group null and order "0".
                if (defaultGroup == null)
                {
                    defaultGroupOrder = "0";
                }
                else
                {
                    defaultGroupOrder = defaultGroup.GroupOrder;
                }

                // Existing devices receive only the listed fields, so the saved Name and IP
                // address stay as they were. New boxes are added as the hub's own objects.
                foreach (var device in hubDevices)
                {
                    var savedDevice = savedDevices.FirstOrDefault(d => d.BoxId.Equals(device.BoxId, StringComparison.InvariantCultureIgnoreCase));
                    if (savedDevice != null)
                    {
                        savedDevice.IsHubSynchronized = true;
                        savedDevice.Username = device.Username;
                        savedDevice.Password = device.Password;
                        savedDevice.CloudId = device.CloudId;
                        savedDevice.HubDbId = device.HubDbId;
                        savedDevice.IsHubAuthTrusted = device.IsHubAuthTrusted;
                        savedDevice.AccessToken = device.AccessToken;
                        savedDevice.ValidUntil = device.ValidUntil;
                        savedDevice.RefreshToken = device.RefreshToken;
                        savedDevice.RefreshTokenValidUntil = device.RefreshTokenValidUntil;
                    }
                    else
                    {
                        device.IsHubSynchronized = true;
                        device.Group = defaultGroup?.Group;
                        device.GroupOrder = defaultGroupOrder;
                        savedDevices.Add(device);
                    }
                }
            }

            // The box-group pass runs only when at least one hub box has a group. Devices whose
            // saved group differs, ignoring case, are moved.
            if (hubDevicesNames != null && hubDevicesNames.Any(d => d.HubBoxGroup.IsNotNullOrWhiteSpace()))
            {
                foreach (var hubDevice in hubDevicesNames)
                {
                    if (hubDevice.HubBoxGroup.IsNullOrWhiteSpace())
                    {
                        continue;
                    }

                    var savedDevice = savedDevices.FirstOrDefault(d =>
                        d.BoxId.Equals(hubDevice.BoxId, StringComparison.InvariantCultureIgnoreCase));
                    if (savedDevice != null && !string.Equals(savedDevice.Group, hubDevice.HubBoxGroup, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ApplyBoxGroup(savedDevice, hubDevice.HubBoxGroup, savedDevices);
                        changed = true;
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Puts a device into a named group. If another device already uses that group, ignoring
        /// case, it adopts that device's spelling and order. Otherwise it gets the next free order.
        /// A null device or a blank name changes nothing.
        /// </summary>
        internal static void ApplyBoxGroup(ObdenixDevice device, string groupName, IEnumerable<ObdenixDevice> allDevices)
        {
            if (device == null || groupName.IsNullOrWhiteSpace())
            {
                return;
            }

            // The device itself is excluded by reference, so its own old group and order cannot
            // count as the target.
            var otherDevices = allDevices.Where(d => !ReferenceEquals(d, device)).ToList();
            var existingGroupDevice = otherDevices.FirstOrDefault(d => string.Equals(d.Group, groupName, StringComparison.InvariantCultureIgnoreCase));

            string groupOrder;
            if (existingGroupDevice != null)
            {
                groupName = existingGroupDevice.Group;
                groupOrder = existingGroupDevice.GroupOrder;
            }
            else
            {
                // Orders that do not parse count as 0, and with no other devices the default of -1
                // gives order "0". For example, other orders "0", "3" and "x" give 3 + 1 = "4".
                int max = otherDevices.Select(d => int.TryParse(d.GroupOrder, out var parsedOrder) ? parsedOrder : 0).DefaultIfEmpty(-1).Max();
                groupOrder = Convert.ToString(max + 1, CultureInfo.InvariantCulture);
            }

            device.Group = groupName;
            device.GroupOrder = groupOrder;
        }

        /// <summary>
        /// Asks the hub whether a deployed flow is running, passing packageID unescaped as the
        /// flowid query value, and returns the Data object.
        /// </summary>
        public static async Task<ObdenixHUBFlowStatus> GetHubflowStatusAsync(string url,
            string userGroupKey,
            string packageID,
            CancellationToken cancellationToken)
        {
            url = url.TrimEnd('/') + "/api/flowmanager/isrunning?flowid=" + packageID;

            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingHubflowStatusFromTheHub"));
                    }

                    string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var jsonDefinition = new { Errors = new List<string>(), Data = new ObdenixHUBFlowStatus() };
                    var anonymousData = JsonConvert.DeserializeAnonymousType(json, jsonDefinition);
                    if (anonymousData.Errors?.Count > 0)
                    {
                        throw new MessageException(anonymousData.Errors[0]);
                    }

                    return anonymousData.Data;
                }
            }
        }

        /// <summary>
        /// Uploads a flow package as multipart data with two parts: the package bytes and a small
        /// JSON file that holds the DeleteDatabase flag.
        /// </summary>
        public static async Task DeployHubflowAsync(string url,
            string userGroupKey,
            string packageName,
            byte[] packageFileData,
            bool deleteDatabase,
            CancellationToken cancellationToken)
        {
            url = url.TrimEnd('/') + "/api/flowmanager/uploadflow";

            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Headers.Add("UserGroupKey", userGroupKey);
                // The multipart boundary is "Upload----" followed by the current local time
                // formatted with the invariant culture.
                request.Content = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString(CultureInfo.InvariantCulture))
                {
                    { new StreamContent(new MemoryStream(packageFileData)), "Obdenix.pbfx", packageName + ".pbfx" },

                    {
                        new StreamContent(new MemoryStream(Encoding.UTF8.GetBytes(
                            "{\"DeleteDatabase\":" + deleteDatabase.ToString().ToLower() + "}"))), "DeleteDatabase",
                        "DeleteDatabase.json"
                    }
                };

                using (var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            throw new UnauthorizedRequestException();

                        case HttpStatusCode.NotFound:
                            throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingHubflowDeploymentFromTheHub"));
                    }

                    // Success is judged only by the absence of error entries. The Data text is not
                    // used.
                    string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var jsonDefinition = new { Errors = new List<string>(), Data = string.Empty };
                    var anonymousData = JsonConvert.DeserializeAnonymousType(json, jsonDefinition);
                    if (anonymousData.Errors?.Count > 0)
                    {
                        throw new MessageException(anonymousData.Errors[0]);
                    }
                }
            }

        }
    }
}
