namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists
{
    /// <summary>
    /// This response contains information for a shared variable list
    /// </summary>
    public class SharedVariableListInfoResponse
    {
        /// <summary>
        /// The ID of the shared variable list
        /// </summary>
        public int SharedVariableListID { get; set; }

        /// <summary>
        /// The name of the shared variable list
        /// </summary>
        public string Name { get; set; }
    }
}
