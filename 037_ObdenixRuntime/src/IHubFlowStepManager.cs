/*
 * Runs one hub flow step asynchronously within a flow identified by its ID and name.
 */
using System;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    public interface IHubFlowStepManager
    {
        Task RunAsync(HubFlowStep step, Guid flowID, string flowName);
    }
}
