/*
 * Declares one parameterless call that completes as a Task with no result.
 */
namespace Obdenix.HUB.BLL.Abstractions.Services
{
    public interface IBoxStatesService
    {
        Task UpdateBoxStates();
    }
}
