using System.Dynamic;
using Newtonsoft.Json;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.FileManagement
{
    /// <summary>
    /// A file entry together with every stored version, in the order the head keeps them.
    /// </summary>
    public class FileManagementFileWithVersionsResponse : FileManagementFileResponse
    {
        public FileManagementFileWithVersionsResponse(FileManagementBlobHead head) : base(head, "yyyy-MM-ddTHH:mm:ssZ")
        {
            // Throws if the head was loaded without its Versions collection.
            versions = head.Versions.Select(v => new FileManagementVersion(v)).ToList();
        }

        public List<FileManagementVersion> versions { get; set; }
    }

    public class FileManagementVersion
    {
        /// <summary>
        /// The version date uses a readable, culture-dependent format, e.g. "March 03, 2024 14:05",
        /// unlike the ISO-style dates on file entries.
        /// </summary>
        public FileManagementVersion(FileManagementBlob blob)
        {
            id = blob.FileManagementBlobId;
            size = blob.Size;
            version = blob.Version.ToString("MMMM dd, yyyy HH:mm");
            isActive = blob.IsActive;
            user = blob.User;
            // diff stays null when the blob has no stored differences, so callers must allow for a
            // missing diff.
            if(blob.Differences != null)
            {
                // The stored text must be JSON matching FileManagementVersionDiffResponse;
                // malformed text throws here.
                diff = JsonConvert.DeserializeObject<FileManagementVersionDiffResponse>(blob.Differences);
            }
        }
        /// <summary>
        /// Blob key
        /// </summary>
        public long id { get; set; }

        /// <summary>
        /// Size of version file in bytes
        /// </summary>
        public int size { get; set; }
        
        /// <summary>
        /// Version as formatted string
        /// </summary>
        public string version { get; set; }
        
        /// <summary>
        /// Flag if this is the active version
        /// </summary>
        public bool isActive { get; set; }
        
        /// <summary>
        /// User who created this version
        /// </summary>
        public string user { get; set; }
        
        /// <summary>
        /// Contains the difference between this and an older version.
        /// </summary>
        public FileManagementVersionDiffResponse diff { get; set; }
    }
}
