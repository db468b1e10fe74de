/*
 * Copies a blob head's identity, size, timestamps, directory flag, type and path into a response,
 * formatting both timestamps as strings with a format that callers can override.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.FileManagement
{
    public class FileManagementFileResponse
    {

        /// <summary>
        /// In this custom format T and Z are not specifiers and are copied as literal characters;
        /// the timestamps themselves are formatted as stored, with no UTC conversion.
        /// </summary>
        public FileManagementFileResponse(FileManagementBlobHead head, string dateFormat = "yyyy-MM-ddTHH:mm:ssZ")
        {
            headId = head.FileManagementBlobHeadId;
            name = head.Filename;
            size = head.Size;
            dateModified = head.LastModifiedTime.ToString(dateFormat);
            dateCreated = head.CreatedTime.ToString(dateFormat);
            isDirectory = head.IsDirectory;
            type = head.FileType;
            path = head.Path;
        }

        public long headId { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Copied from head.Size.
        /// </summary>
        public int size { get; set; }
        public string dateModified { get; set; }
        public string dateCreated { get; set; }
        public bool isDirectory { get; set; }
        public string type { get; set; }
        public string path { get; set; }
    }
}
