/*
 * Plain result of a file download: bytes, content type and file name, or an error flag with a
 * message.
 */
namespace Obdenix.HUB.Common.Models
{
    public class FileManagementDownloadResult
    {
        public byte[] bytes { get; set; }
        public string contentType { get; set; }
        public string filename { get; set; }
        public bool hasErrors { get; set; }
        public string error { get; set; }
    }
}
