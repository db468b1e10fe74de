/*
 * Reports whether a paste met existing files and names them.
 */
namespace Obdenix.HUB.BLL.DTO.Response.FileManagement
{
    public class FileManagementPasteResponse
    {
        /// <summary>
        /// Starts with no conflicts and an empty list, so callers can add names without a null
        /// check.
        /// </summary>
        public FileManagementPasteResponse()
        {
            this.hasConflictingFiles = false;
            conflictingFiles = new List<string>();
        }
        public bool hasConflictingFiles { get; set; }

        public List<string> conflictingFiles { get; set; }
    }
}
