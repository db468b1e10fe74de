/*
 * Handles the background box runtime update download. It awaits the processor's download for the
 * requested branch, then returns the processor's available-version display string as the payload.
 * Any exception from the download propagates, and the background service turns it into a Failed
 * operation.
 */
using MediatR;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.BackgroundOperations.Handlers
{
    internal sealed class DownloadBoxRuntimeUpdateHandler
        : IRequestHandler<DownloadBoxRuntimeUpdateRequest, ResponseResult>
    {
        private BoxUpdateProcessor _boxUpdateProcessor;

        public DownloadBoxRuntimeUpdateHandler(BoxUpdateProcessor boxUpdateProcessor)
        {
            _boxUpdateProcessor = boxUpdateProcessor;
        }

        public async Task<ResponseResult> Handle(DownloadBoxRuntimeUpdateRequest request, CancellationToken cancellationToken)
        {
            await _boxUpdateProcessor.DownloadUpdateFileAsync(request.Branch);
            return new ResponseResult<string>(null, null, _boxUpdateProcessor.AvailableBoxVersionDisplayString);
        }
    }
}
