/*
 * Lists one file's versions alongside its name, path, type and combined size.
 */
namespace Obdenix.HUB.BLL.DTO.Response.FileManagement
{
    public class FileManagementVersionListResponse
    {
        public string filename { get; set; }
        public string path { get; set; }

        /// <summary>
        /// Declared as int.
        /// </summary>
        public int cumulativeSize { get; set; }
        public string fileType { get; set; }

        public List<FileManagementVersion> versions { get; set; }
    }
}
