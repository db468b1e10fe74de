/*
 * Carries an exported HUB flow project as a file name plus its raw byte content.
 */
namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    public class ExportHubFlowProjectResponse
    {
        public string FileName { get; set; }

        public byte[] Content { get; set; }
    }
}
