/*
 * Base for pipe request payloads, carrying the user group key.
 */
namespace Obdenix.HUB.Common.PipeCommunication.PipeRequestModels
{
    public class BasePipeRequest
    {
        public string UserGroupKey { get; set; }
    }
}
