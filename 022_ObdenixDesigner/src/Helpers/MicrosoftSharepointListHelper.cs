/*
 * Reads Microsoft Graph list item JSON in three ways: it maps a column definition to a CLR type by
 * the facet it carries, filters out system field names, and resolves four document library path
 * and folder columns for an item. GetLibraryFolderValue first settles a full file reference from
 * the fields, from the drive item's web URL, or from FileDirRef plus FileLeafRef. It then derives
 * the requested column from the fields, falling back to that reference, while IsFolderItem
 * supplies the IsFolder value. The private helpers turn empty strings into null so the ?? chains
 * fall through to the next source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Helpers for detecting Microsoft SharePoint list item column types in
    /// Microsoft Graph list item JSON, recognising the Sharepoint system fields,
    /// and detecting document library folder items.
    /// </summary>
    public static class MicrosoftSharepointListHelper
    {
        /// <summary>
        /// The first facet found decides: a "text" member means string, "boolean" means bool, and
        /// any of "number", "currency" or "decimal" means Double. Every other column falls back to
        /// string.
        /// </summary>
        public static System.Type GetColumnType(JToken column)
        {
            if (column["text"] != null)
                return typeof(string);
            if (column["boolean"] != null)
                return typeof(bool);
            if (column["number"] != null || column["currency"] != null || column["decimal"] != null)
                return typeof(Double);
            return typeof(string);
        }

        public static bool IsSystemField(JToken token)
        {
            // The set is rebuilt on every call. The name comes from a JProperty's own name or else
            // from the token's "name" member. Any name starting with "_" counts as a system field
            // even when unlisted, and matching is case-sensitive.
            var systemFields = new HashSet<string>()
            {
                "ID", "Created", "Created By", "Modified", "Modified By", "Author", "Editor", "Version",
                "Attachments", "ContentType", "LinkTitle", "LinkTitleNoMenu", "DocIcon", "UniqueId",
                "ItemChildCount", "FolderChildCount",
                "_ComplianceFlags", "_ComplianceTag", "_ComplianceTagWrittenTime", "_ComplianceTagUserId",
                "_IsRecord", "ComplianceAssetId", "Edit", "EditLink", "ContentTypeId", "DocumentID",
                "AppAuthor", "AppEditor", "AuthorLookupId", "EditorLookupId",
                "AppAuthorLookupId", "AppEditorLookupId",
                FileLeafRefColumn, FileDirRefColumn, "FileSize", "FileType", "File", "FolderChildCount",
                "ParentLeafName", "ParentVersionString", "ParentUniqueId"
            };

            string name = null;
            if (token is JProperty prop)
                name = prop.Name;
            else if (token["name"] != null)
                name = token["name"]?.ToString();

            return name != null && (name.StartsWith("_") || systemFields.Contains(name));
        }

        /// <summary>
        /// Columns of document library items that give access to the
        /// file path and folder information of the underlying item.
        /// </summary>
        public const string FileDirRefColumn = "FileDirRef";
        public const string FileLeafRefColumn = "FileLeafRef";
        public const string FileRefColumn = "FileRef";
        public const string IsFolderColumn = "IsFolder";

        public static readonly IReadOnlyList<KeyValuePair<string, System.Type>> LibraryFolderColumns = new List<KeyValuePair<string, System.Type>>()
        {
            new KeyValuePair<string, System.Type>(FileDirRefColumn, typeof(string)),
            new KeyValuePair<string, System.Type>(FileLeafRefColumn, typeof(string)),
            new KeyValuePair<string, System.Type>(FileRefColumn, typeof(string)),
            new KeyValuePair<string, System.Type>(IsFolderColumn, typeof(bool)),
        };

        public static bool IsLibraryFolderColumn(string columnName)
        {
            // Uses an exact, case-sensitive match against the four names, so "isfolder" gives
            // false; null also gives false.
            if (columnName == null)
                return false;
            return LibraryFolderColumns.Any(c => c.Key.Equals(columnName, StringComparison.Ordinal));
        }

        public static object GetLibraryFolderValue(JToken item, string columnName)
        {
            // Returns a string for the three path columns and a bool for IsFolder, and an empty
            // string for any other column name. For a fileRef of "/sites/a/Docs/x.pdf" with no
            // FileDirRef or FileLeafRef fields, FileDirRef yields "/sites/a/Docs" and FileLeafRef
            // yields "x.pdf".
            var fields = item?["fields"];

            // FileRef from the fields is used first.
            var fileRef = NullIfEmpty(fields?[FileRefColumn]?.ToString());
            if (fileRef == null)
            {
                // Fall back to the drive item's webUrl (decoded) and finally to FileDirRef + FileLeafRef.
                fileRef = GetServerRelativePath((item?["driveItem"] as JObject)?["webUrl"]?.ToString())
                          ?? Combine(fields?[FileDirRefColumn]?.ToString(), fields?[FileLeafRefColumn]?.ToString());
            }

            switch (columnName)
            {
                case FileDirRefColumn:
                    return NullIfEmpty(fields?[FileDirRefColumn]?.ToString())
                           ?? GetDirectoryPart(fileRef) ?? string.Empty;

                case FileLeafRefColumn:
                    // When neither the field nor the file reference supplies a leaf, the drive
                    // item's name is used.
                    return NullIfEmpty(fields?[FileLeafRefColumn]?.ToString())
                           ?? GetLeafPart(fileRef) ?? NullIfEmpty((item?["driveItem"] as JObject)?["name"]?.ToString())
                           ?? string.Empty;

                case FileRefColumn:
                    return fileRef ?? string.Empty;

                case IsFolderColumn:
                    return IsFolderItem(item);
            }

            return string.Empty;
        }

        private static string GetServerRelativePath(string webUrl)
        {
            if (string.IsNullOrEmpty(webUrl) || !Uri.TryCreate(webUrl, UriKind.Absolute, out var uri))
                return null;
            return NullIfEmpty(Uri.UnescapeDataString(uri.AbsolutePath));
        }

        /// <summary>
        /// Detects whether a Microsoft Graph list item refers to a Document library folder.
        /// Checks the item's drive item classification, its FSObjType system field,
        /// its content type name and finally the folder content type id prefix.
        /// </summary>
        public static bool IsFolderItem(JToken item)
        {
            var fields = item?["fields"];
            var driveItem = item?["driveItem"];

            // A drive item with a folder facet is a folder, and one with a file facet is not. With
            // neither facet, or a JSON null drive item, the list fields are checked next.
            if (driveItem != null && driveItem.Type != JTokenType.Null)
            {
                if (driveItem["folder"] != null)
                    return true;
                if (driveItem["file"] != null)
                    return false;
            }

            var fsObjType = fields?["FSObjType"]?.ToString();
            // Any non-empty FSObjType settles the answer, and only "1" means folder.
            if (!string.IsNullOrEmpty(fsObjType))
                return fsObjType.Equals("1", StringComparison.Ordinal);

            var contentTypeName = item?["contentType"]?["name"]?.ToString();
            if (!string.IsNullOrEmpty(contentTypeName))
                return contentTypeName.Equals("Folder", StringComparison.OrdinalIgnoreCase);

            var contentTypeId = item?["contentType"]?["id"]?.ToString() ?? fields?["ContentTypeId"]?.ToString();
            return !string.IsNullOrEmpty(contentTypeId) && contentTypeId.StartsWith("0x0120", StringComparison.OrdinalIgnoreCase);
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static string GetDirectoryPart(string fileRef)
        {
            // Gives null when there is no slash or the only slash is at position 0, so neither
            // "x.pdf" nor "/x.pdf" has a directory part.
            if (string.IsNullOrEmpty(fileRef))
                return null;
            var index = fileRef.LastIndexOf('/');
            return index > 0 ? fileRef.Substring(0, index) : null;
        }

        private static string GetLeafPart(string fileRef)
        {
            // Without a slash the whole reference is the leaf; a trailing slash gives null.
            if (string.IsNullOrEmpty(fileRef))
                return null;
            var index = fileRef.LastIndexOf('/');
            return index < 0 ? fileRef : NullIfEmpty(fileRef.Substring(index + 1));
        }

        private static string Combine(string directory, string leaf)
        {
            // Both parts are required. Trailing slashes on the directory are trimmed, so "/a/b/"
            // and "c" give "/a/b/c".
            if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(leaf))
                return null;
            return directory.TrimEnd('/') + "/" + leaf;
        }
    }
}
