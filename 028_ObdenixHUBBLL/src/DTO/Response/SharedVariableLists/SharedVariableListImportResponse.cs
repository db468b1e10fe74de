namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists
{
    /// <summary>
    /// This response contains the id of the shared variable list created by the import and a list of issues
    /// </summary>
    public class SharedVariableListImportResponse
    {
        /// <summary>
        /// The ID of the shared variable list
        /// </summary>
        public int SharedVariableListId { get; set; }

        /// <summary>
        /// the list of issues
        /// </summary>
        public List<int> Issues { get; set; } = [];
    }
}
