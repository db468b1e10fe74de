/*
 * Reports a completed test-data sync without doing any work, returning the default ResponseResult.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Web.Common.DTO;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services.FakeServices;

public class FakeSyncTestDataService : ISyncTestDataService
{
    public Task<ResponseResult> SyncTestDataServiceAsync()
    {
        return Task.FromResult(default(ResponseResult));
    }
}
