/*
 * Carries one log entry: id, creation time, numeric level with its name, message, error text and
 * source name.
 */
namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    public class HubFlowLogItemResponse
    {
        public int Id { get; set; }
        public DateTime Created { get; set; }
        public int Level { get; set; }
        public string LevelName { get; set; }
        public string Message { get; set; }
        public string Error { get; set; }
        public string SourceName { get; set; }
    }
}
