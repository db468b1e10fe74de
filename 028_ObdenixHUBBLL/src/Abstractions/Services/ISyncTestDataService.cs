/*
 * Contract with a single parameterless call that syncs test data.
 */
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface ISyncTestDataService
{
    Task<ResponseResult> SyncTestDataServiceAsync();
}
