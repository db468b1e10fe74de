/*
 * Runs flow steps that the Hub handles. The only kind handled writes a list data element to the
 * Hub database output table for the flow and step. After the step succeeds the flow is resumed; on
 * any failure the flow is cancelled with the exception and the error is logged. Output table names
 * are looked up in the database once per flow and step, then read from an in-memory cache.
 */
using System;
using System.Threading.Tasks;
using Obdenix.HUB.RuntimeWrapper.Helpers;
using Obdenix.Runtime;
using Serilog;
using System.Collections.Concurrent;

namespace Obdenix.HUB.RuntimeWrapper.Core;

internal class HubFlowStepManager : IHubFlowStepManager
{
    private readonly ConcurrentDictionary<string, string> _outputTableNameCache = new();
    
    public async Task RunAsync(HubFlowStep step, Guid flowID, string flowName)
    {
        try
        {
            switch (step)
            {
                case OutputToListFlowStep outputToListFlowStep:
                    await RunOutputToListFlowStepAsync(flowID, outputToListFlowStep).ConfigureAwait(false);
                    break;

                default:
                    // Any other step type fails here, which cancels the flow instead of resuming
                    // it.
                    throw new Exception("HubFlowStep unknown.");
            }

            FlowManager.Current.ContinueFlow(flowID, (MoonSharp.Interpreter.DynValue)null);
        }
        catch (Exception ex)
        {
            // A failure while cancelling is logged separately, so the original error is still
            // logged below.
            try
            {
                FlowManager.Current.CancelFlow(flowID, ex);
            }
            catch (Exception cancelEx)
            {
                Log.Error(cancelEx, $"Unable to cancel flow with ID '{flowID}'");
            }
            
            Log.Error(ex, "Could not write output for flow " + (string.IsNullOrEmpty(flowName) ? flowID.ToString() : flowName) + " to database. " + ex.Message);
        }
    }

    private async Task RunOutputToListFlowStepAsync(Guid flowID, OutputToListFlowStep outputToListFlowStep)
    {
        // Get the output table name from cache or database
        string cacheKey = flowID.ToString() + outputToListFlowStep.Name;
        _outputTableNameCache.TryGetValue(cacheKey, out var outputTableName);

        if (string.IsNullOrEmpty(outputTableName))
        {
            outputTableName = await HubDatabaseHelper.GetOutputDbTableNameAsync(RuntimeApplicationData.HubDatabaseConnectionString,
                                                                                RuntimeApplicationData.ObdenixId,
                                                                                flowID.ToString(),
                                                                                outputToListFlowStep.Name).ConfigureAwait(false);

            // An empty lookup result is not cached, so the database is queried again on the next
            // run.
            if (string.IsNullOrEmpty(outputTableName))
            {
                throw new Exception("Output table " + outputToListFlowStep.Name + " could not be found in database.");
            }

            _outputTableNameCache[cacheKey] = outputTableName;
        }

        // The data element must have the step's name and be a ListElement. A missing element or
        // another element type cancels the flow.
        if (RuntimeApplication.Current.Data.Elements[outputToListFlowStep.Name] is ListElement outputListElement)
        {
            await HubDatabaseHelper.WriteListElementToOutputListAsync(RuntimeApplicationData.HubDatabaseConnectionString,
                                                                      outputTableName,
                                                                      outputListElement,
                                                                      outputToListFlowStep.Action).ConfigureAwait(false);
        }
        else
        {
            throw new Exception("No data found for data element.");
        }
    }
}
