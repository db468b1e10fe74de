/*
 * Writes the current state of each pooled box to the database through the stored-procedure
 * executor, as a map from pool key to state text. Any exception is logged and swallowed, so
 * callers are never told that the update failed.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.Data;
using Serilog;

namespace Obdenix.HUB.BLL.Services
{
    public class BoxStatesService : IBoxStatesService
    {
        private readonly StoredProcedureExecutor _storedProcedureExecutor;

        public BoxStatesService(StoredProcedureExecutor storedProcedureExecutor)
        {
            _storedProcedureExecutor = storedProcedureExecutor;
        }

        public async Task UpdateBoxStates()
        {
            try
            {
                await _storedProcedureExecutor.UpdateBoxStates(
                    ObdenixBoxesPool.Boxes.ToDictionary(b => b.Key, b => b.Value.State.ToString()));
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                
            }
        }
    }
}
