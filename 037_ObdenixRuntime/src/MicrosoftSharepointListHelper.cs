/*
 * Maps Microsoft Graph SharePoint list JSON into typed column values. GetColumnType picks a CLR
 * type from a column definition's facet, IsSystemField filters out built-in fields, and the
 * library folder helpers expose path and folder columns for document library items.
 * GetLibraryFolderValue derives one server-relative path from the item's fields or its driveItem
 * and splits it into directory and leaf with the private path helpers. IsFolderItem decides the
 * folder flag from several independent sources. All members are static and keep no state between
 * calls.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Runtime
{
    public static class MicrosoftSharepointListHelper
    {
        /// <summary>
        /// The first facet found decides, so a column carrying both "text" and "number" maps to
        /// string. A column with none of these facets, such as a date or lookup column, also maps
        /// to string.
        /// </summary>
        public static Type GetColumnType(JToken column)
        {
            if (column["text"] != null)
            {
                return typeof(string);
            }
            else if (column["boolean"] != null)
            {
                return typeof(bool);
            }
            else if (column["number"] != null || column["currency"] != null || column["decimal"] != null)
            {
                return typeof(double);
            }
            return typeof(string);
        }

        /// <summary>
        /// The name comes from a JProperty's own name or else from a "name" child, so both a fields
        /// property and a column definition can be passed. Any name starting with an underscore
        /// counts even when it is not in the set.
        /// </summary>
        public static bool IsSystemField(JToken token)
        {
            HashSet<string> systemFields = new HashSet<string>
            {
                "ID", "Created", "Created By", "Modified", "Modified By", "Author", "Editor", "Version", "Attachments",
                "ContentType", "LinkTitle", "LinkTitleNoMenu", "DocIcon", "UniqueId", "ItemChildCount", "FolderChildCount",
                "_ComplianceFlags", "_ComplianceTag", "_ComplianceTagWrittenTime", "_ComplianceTagUserId", "_IsRecord",
                "ComplianceAssetId", "Edit", "EditLink", "ContentTypeId", "DocumentID",
                "AppAuthor", "AppEditor", "AuthorLookupId", "EditorLookupId", "AppAuthorLookupId", "AppEditorLookupId",
                FileLeafRefColumn, FileDirRefColumn, "FileSize", "FileType", "File",
                "FolderChildCount", "ParentLeafName", "ParentVersionString", "ParentUniqueId"
            };

            string name = null;
            if (token is JProperty prop)
            {
                name = prop.Name;
            }
            else if (token["name"] != null)
            {
                name = token["name"]?.ToString();
            }

            // A token with neither a property name nor a "name" child gives a null name and is
            // reported as not a system field.
            return name != null && (name.StartsWith("_") || systemFields.Contains(name));
        }

        public const string FileDirRefColumn = "FileDirRef";
        public const string FileLeafRefColumn = "FileLeafRef";
        public const string FileRefColumn = "FileRef";
        public const string IsFolderColumn = "IsFolder";

        /// <summary>
        /// Pairs each column synthesized for library items with the CLR type that
        /// GetLibraryFolderValue returns for it.
        /// </summary>
        public static readonly IReadOnlyList<KeyValuePair<string, Type>> LibraryFolderColumns = new List<KeyValuePair<string, Type>>
        {
            new KeyValuePair<string, Type>(FileDirRefColumn, typeof(string)),
            new KeyValuePair<string, Type>(FileLeafRefColumn, typeof(string)),
            new KeyValuePair<string, Type>(FileRefColumn, typeof(string)),
            new KeyValuePair<string, Type>(IsFolderColumn, typeof(bool))
        };

        public static bool IsLibraryFolderColumn(string columnName)
        {
            // Matching is ordinal and case-sensitive, so "fileref" is not a library folder column.
            return columnName != null && LibraryFolderColumns.Any(c => c.Key.Equals(columnName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Returns a string for the path columns, a bool for IsFolder and an empty string for any
        /// other name. A null item or missing fields yields empty strings instead of throwing.
        /// </summary>
        public static object GetLibraryFolderValue(JToken item, string columnName)
        {
            JToken fields = item?["fields"];

            // Derive server-relative path of the item. Prefer the FileRef column if it's present,
            // otherwise fall back to driveItem.webUrl (Graph API item webUrl is the full absolute URL).
            string fileRef = NullIfEmpty(fields?["FileRef"]?.ToString())
                          ?? GetServerRelativePath((item?["driveItem"] as JObject)?["webUrl"]?.ToString())
                          ?? Combine(fields?["FileDirRef"]?.ToString(), fields?["FileLeafRef"]?.ToString());

            switch (columnName)
            {
                case FileDirRefColumn:
                    // An explicit FileDirRef wins; otherwise the derived path is cut at its last
                    // slash, e.g. "/sites/team/Docs/a.docx" gives "/sites/team/Docs".
                    return NullIfEmpty(fields?["FileDirRef"]?.ToString())
                           ?? GetDirectoryPart(fileRef)
                           ?? string.Empty;

                case FileLeafRefColumn:
                    // Falls back from the FileLeafRef field to the last segment of the derived
                    // path and then to driveItem.name, so a leaf is still found when only the
                    // driveItem is present.
                    return NullIfEmpty(fields?["FileLeafRef"]?.ToString())
                           ?? GetLeafPart(fileRef)
                           ?? NullIfEmpty((item?["driveItem"] as JObject)?["name"]?.ToString())
                           ?? string.Empty;

                case FileRefColumn:
                    return fileRef ?? string.Empty;

                case IsFolderColumn:
                    return IsFolderItem(item);

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Converts a (possibly URL-encoded) absolute web URL into a server-relative path,
        /// e.g. "https://tenant.sharepoint.com/sites/team/Shared%20Documents/Text.docx"
        /// -> "/sites/team/Shared Documents/Text.docx".
        /// </summary>
        private static string GetServerRelativePath(string webUrl)
        {
            if (string.IsNullOrEmpty(webUrl) || !Uri.TryCreate(webUrl, UriKind.Absolute, out Uri uri))
            {
                return null;
            }
            // AbsolutePath drops the scheme, host, query and fragment, and unescaping turns "%20"
            // back into a space so the result has the same form as a FileRef value.
            return NullIfEmpty(Uri.UnescapeDataString(uri.AbsolutePath));
        }

        /// <summary>
        /// Determines whether the given list item represents a folder, independent of any
        /// specific IsFolder information sent by Microsoft Graph.
        ///
        /// Detection order (most reliable first):
        ///  1. The DriveItem facet: <c>driveItem.folder</c> is present when the item is a folder,
        ///     <c>driveItem.file</c> is present when it is a file.
        ///  2. The list field <c>FSObjType</c> (1 = folder, 0 = file).
        ///  3. The content type name (e.g. "Folder" or "Document").
        ///  4. The content type ID (folders start with 0x0120).
        /// </summary>
        public static bool IsFolderItem(JToken item)
        {
            JToken fields = item?["fields"];
            JToken driveItem = item?["driveItem"];

            // An explicit JSON null for driveItem is skipped here. A driveItem with neither a
            // folder nor a file facet also falls through to the list fields.
            if (driveItem != null && driveItem.Type != JTokenType.Null)
            {
                if (driveItem["folder"] != null)
                {
                    return true;
                }
                if (driveItem["file"] != null)
                {
                    return false;
                }
            }

            string fsObjType = fields?["FSObjType"]?.ToString();
            if (!string.IsNullOrEmpty(fsObjType))
            {
                // Any non-empty value other than "1", such as "0", means not a folder.
                return fsObjType.Equals("1", StringComparison.Ordinal);
            }

            string contentType = item?["contentType"]?["name"]?.ToString();
            if (!string.IsNullOrEmpty(contentType))
            {
                // A present content type name settles the answer on its own, e.g. "Document"
                // returns false without the content type ID being checked.
                return contentType.Equals("Folder", StringComparison.OrdinalIgnoreCase);
            }

            // The item-level content type ID is preferred over the ContentTypeId field; with
            // neither, the item is treated as not a folder.
            string contentTypeId = item?["contentType"]?["id"]?.ToString() ?? fields?["ContentTypeId"]?.ToString();
            return !string.IsNullOrEmpty(contentTypeId) && contentTypeId.StartsWith("0x0120", StringComparison.OrdinalIgnoreCase);
        }

        private static string NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;

        /// <summary>
        /// Returns null when there is no slash or the only slash is the first character, so
        /// "a.docx" and "/a.docx" both give null and GetLibraryFolderValue falls back to an empty
        /// string.
        /// </summary>
        private static string GetDirectoryPart(string fileRef)
        {
            if (string.IsNullOrEmpty(fileRef))
            {
                return null;
            }
            int index = fileRef.LastIndexOf('/');
            if (index <= 0)
            {
                return null;
            }
            return fileRef.Substring(0, index);
        }

        /// <summary>
        /// A path without slashes is its own leaf, and a path ending in a slash, such as
        /// "/sites/team/", yields null.
        /// </summary>
        private static string GetLeafPart(string fileRef)
        {
            if (string.IsNullOrEmpty(fileRef))
            {
                return null;
            }
            int index = fileRef.LastIndexOf('/');
            if (index < 0)
            {
                return fileRef;
            }
            return NullIfEmpty(fileRef.Substring(index + 1));
        }

        /// <summary>
        /// Both parts are required. A trailing slash on the directory is trimmed, so "/sites/team/"
        /// and "a.docx" give "/sites/team/a.docx".
        /// </summary>
        private static string Combine(string directory, string leaf)
        {
            if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(leaf))
            {
                return null;
            }
            return directory.TrimEnd('/') + "/" + leaf;
        }
    }

}
