namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists
{
    /// <summary>
    /// This response contains information on a shared variable list folder
    /// </summary>
    public class SharedVariableListGroupResponse
    {
        /// <summary>
        /// The ID of the shared variable folder
        /// </summary>
        public int SharedVariableListGroupId { get; set; }

        /// <summary>
        /// The ID of the user group this shared variable list folder belongs to
        /// </summary>
        public int UserGroupId { get; set; }

        /// <summary>
        /// The name of this shared variable list folder
        /// </summary>
        public string Name { get; set; }
    }
}
