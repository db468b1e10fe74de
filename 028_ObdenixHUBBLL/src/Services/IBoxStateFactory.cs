/*
 * Resolves a state for each box paired with its group link, returning them keyed by int.
 */
namespace Obdenix.HUB.BLL.Services;

public interface IBoxStateFactory
{
    Task<IReadOnlyDictionary<int, BoxStateResult>> GetStatesAsync(List<(Obdenix.HUB.Data.Models.Box box, Obdenix.HUB.Data.Models.UserGroupBox groupBox)> boxIds);
}
