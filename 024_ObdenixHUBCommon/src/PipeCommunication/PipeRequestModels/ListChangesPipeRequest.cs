/*
 * Pipe request payload with an instruction set and inserted record IDs as JSON strings for one
 * organization, plus a list name and record ID pair.
 */
namespace Obdenix.HUB.Common.PipeCommunication.PipeRequestModels
{
    public class ListChangesPipeRequest
    {
        public string InstructionSetJson { get; set; }
        public string InsertedRecordIdsJson { get; set; } 
        public int OrganizationId { get; set; }
    }

    public class InsertedRecordDto
    {
        public string ListName { get; set; }
        public int InsertedRecordId { get; set; }
    }
}
